/*
 * Manages the fitout scenes from one window: adding a scene, moving to the next or a chosen one,
 * removing, and renaming. Switching scenes first calls SaveQuestion, then changes the manager's
 * current scene, and Reset rebuilds the list and the name state from it. A rename is only held in
 * sceneNewName until ApplyChanges moves the scene's voice file and renames the scene.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

public class FitoutSceneEditAction : BaseAction
{
    private FitoutEditSceneController controller;

    /// <summary>
    /// Id of the current scene as loaded; sceneNewName holds the pending rename, and the two differ
    /// only while a rename is unsaved.
    /// </summary>
    private string sceneName;
    private string sceneNewName;

    public override bool MouseOver { get => controller.MouseOver; }

    protected void Start()
    {
        base.Start();

        controller = UIManager.GetWindowController<FitoutEditSceneController>();
        InitWindowController(controller.WindowController);

        controller.OnAddSceneBtn += OnAddScene;
        controller.OnSceneChanged += OnSelectScene;
        controller.OnNextSceneBtn += OnNextScene;
        controller.OnRemoveSceneBtn += OnRemoveScene;
        controller.OnNameChanged += OnChangeSceneName;

        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += ApplyChanges;
    }

    public void Open(string id)
    {
        Open();
        // Sets the dropdown text to id without notifying, so the current scene itself is not
        // changed.
        controller.SelectSceneDrop.SetValueWithoutNotify(id);
    }

    public override void Open()
    {
        Reset();
        UIManager.ShowWindow<FitoutEditSceneController>();
    }

    protected override void Reset()
    {
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        sceneName = sceneNewName = scene.id;
        saveMsg = "Vuoi salvare le modifiche effettuate della Scena " + sceneName + "?";

        controller.SelectSceneDrop.choices.Clear();
        foreach (var s in IVE_Main.manager.Scenes)
            controller.SelectSceneDrop.choices.Add(s.id);

        controller.SelectSceneDrop.SetValueWithoutNotify(scene.id);
        controller.Initialize();
    }

    private void OnAddScene()
    {
        SaveQuestion();

        // The id comes from the current local time to the second and also names the scene's voice
        // XML file.
        string id = DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
        IVE_Settings.Scene scene = IVE_Main.manager.AddScene(id);
        scene.Go.transform.SetParent(IVE_Main.IVE_ROOT.transform);

        string path = Path.Combine(IVE_Main.manager.voiceDir, id + ".xml");
        scene.CreateVoiceFile(path);

        IVE_Main.manager.Save();
        // After saving, the last scene in the list is made current and its first view's id is
        // registered as a voice command.
        IVE_Main.manager.SetScene(IVE_Main.manager.Scenes.Count - 1);

        IVE_Main.manager.AddVoiceCommand("NomeVista", scene.viewList[0].id);
        IVE_Main.manager.SaveVoiceCommandFile();
        Reset();
    }

    private void OnNextScene()
    {
        SaveQuestion();
        IVE_Main.manager.NextScene();
        Reset();
    }

    private void OnSelectScene(string sceneName)
    {
        SaveQuestion();
        IVE_Main.manager.SetScene(sceneName);
        Reset();
    }

    private void OnChangeSceneName(string sceneName)
    {
        // Characters not allowed in file names are replaced, since the name becomes a voice file
        // name; "a/b" becomes "a_b".
        var invalidFileNameChars = new System.Text.RegularExpressions.Regex("[\\\\/:*?\"<>|]");
        sceneNewName = invalidFileNameChars.Replace(sceneName, "_");
    }

    private void OnRemoveScene()
    {
        // The last remaining scene cannot be removed; otherwise removal waits for confirmation.
        if (IVE_Main.manager.Scenes.Count <= 1)
        {
            Engine.Message("Non posso rimuovere l'unica scena presente nell'ambiente");
            return;
        }

        Engine.window.AttivaMessaggio(WindowType.Richiesta, RemoveCallback, "Sicuro di voler rimuovere tutta la scena " + sceneName + "?");
    }

    private void RemoveCallback(WindowButton button, int key, string value)
    {
        if (button == WindowButton.No) return;

        IVE_Main.manager.RemoveScene(sceneName);
        IVE_Main.manager.Save();
        Reset();
    }

    protected override void ApplyChanges()
    {
        if (sceneNewName != sceneName)
        {
            // The file <name>.xml in the voice folder is moved before the scene is renamed, so the
            // file follows the new id.
            string oldPath = Path.Combine(IVE_Main.manager.voiceDir, sceneName + ".xml");
            string newPath = Path.Combine(IVE_Main.manager.voiceDir, sceneNewName + ".xml");
            File.Move(oldPath, newPath);

            IVE_Main.manager.SetSceneName(sceneName, sceneNewName);
            IVE_Main.manager.Save();
            Reset();
            Engine.Message("Salvata la scena " + sceneNewName);
        }
    }

    private void SetTitle()
    {
        string title = "Scene: " + sceneName;

        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);
    }

    protected override bool Changes()
    {
        return sceneNewName != sceneName;
    }

    private void LateUpdate()
    {
        if (!CanUpdate) return;

        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        // If the current scene changes elsewhere, Reset reloads it, which also drops a pending
        // rename.
        if (scene != null && scene.id != sceneName)
            Reset();

        SetTitle();
    }
}
