/*
 * Edits the chroma-key presets held by IVE_Main.manager in the FitoutChromaKeyController window.
 * Reset loads the current preset as OriginalSettings along with an editable copy. Each slider
 * change replaces the copy with the window's values and applies it at once through
 * Performer.SetChromaKey. Saving goes through confirmation dialogs whose callbacks overwrite the
 * preset or add a new one, and removal is refused for the first two presets. LateUpdate keeps the
 * dropdown in step with the manager's current preset and marks the title while edits are unsaved.
 */
using BelneTec;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class ChromaKeyAction : BaseAction
{
    private FitoutChromaKeyController controller;

    public override bool MouseOver => controller.MouseOver;

    IVE_Settings.ChromaSetting EditedSettings;
    IVE_Settings.ChromaSetting OriginalSettings;

    /// <summary>
    /// Presets are numbered from 1 in the window, so currentChroma 0 shows as '1'.
    /// </summary>
    private string currentChromaIndex => (IVE_Main.manager.currentChroma + 1).ToString();

    private void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<FitoutChromaKeyController>();
        InitWindowController(controller.WindowController);

        controller.OnSelectChromaChanged += (value) =>
        {
            // Any unsaved edits are offered for saving before another preset is loaded. The
            // preset comes from the chosen value, since a save resets the dropdown to the saved one.
            SaveQuestion();
            // Dropdown labels are '1' to 'N' in order, so a label's position is the preset index:
            // '3' selects preset 2.
            IVE_Main.manager.SetChromaKey(controller.SelectChromaDrop.choices.IndexOf(value));
            Reset();
        };

        controller.OnNextChromaBtn += () =>
        {
            SaveQuestion();
            IVE_Main.manager.SwitchChromaKey();
            Reset();
        };

        controller.OnTopChanged += OnValueChanged;
        controller.OnBottomChanged += OnValueChanged;
        controller.OnLeftChanged += OnValueChanged;
        controller.OnRightChanged += OnValueChanged;
        controller.OnDChromaSider += OnValueChanged;
        controller.OnDChromaTChanged += OnValueChanged;
        controller.OnDLumaChanged += OnValueChanged;
        controller.OnDLumaTChanged += OnValueChanged;
        controller.OnBlurXChanged += OnValueChanged;
        controller.OnBlurYChanged += OnValueChanged;
        controller.OnBlurIteractionsChanged += (value) => OnValueChanged(value);
        controller.OnAlphaEdgeChanged += OnValueChanged;
        controller.OnAlphaPowChanged += OnValueChanged;
        controller.OnHueChanged += (value) => OnValueChanged(value);
        controller.OnSaturationChanged += OnValueChanged;
        controller.OnBrightnessChanged += OnValueChanged;
        controller.OnContrastChanged += OnValueChanged;

        controller.OnApplyBtn += ApplyChanges;

        controller.OnResetBtn += Reset;

        controller.OnRemoveBtn += Remove;
    }

    public override void Open()
    {
        InitChromaList();

        Reset();

        UIManager.ShowWindow<FitoutChromaKeyController>(false);
    }

    protected override void Reset()
    {
        controller.SelectChromaDrop.SetValueWithoutNotify(currentChromaIndex);
        saveMsg = $"Vuoi salvare le modifiche del Chroma Key {currentChromaIndex}?";

        OriginalSettings = IVE_Main.manager.GetChromaKey();
        EditedSettings = new IVE_Settings.ChromaSetting();
        EditedSettings.CopyFrom(OriginalSettings);

        controller.Initialize(EditedSettings);
    }

    private void InitChromaList()
    {
        controller.SelectChromaDrop.choices.Clear();
        for (int i = 0; i < IVE_Main.manager.chromakey.Count; i++)
        {
            controller.SelectChromaDrop.choices.Add((i + 1).ToString());
        }
    }

    /// <summary>
    /// Each control change rereads all settings from the window and applies them live; they are
    /// stored only through ApplyChanges.
    /// </summary>
    private void OnValueChanged(float value)
    {
        EditedSettings = controller.Get();
        Performer.SetChromaKey(EditedSettings);
    }

    private void SetTitle()
    {
        string name = $"Chroma Key: {currentChromaIndex}";

        if (Changes())
            name = $"(*){name}";

        controller.WindowController.SetTitleWindow(name);
    }

    /// <summary>
    /// Opens the save dialogs directly, and only when there are changes.
    /// </summary>
    protected void SaveQuestion()
    {
        if (Changes())
            ApplyChanges();
    }

    /// <summary>
    /// Preset 0 is never overwritten; for it the only save offered is adding a new preset.
    /// </summary>
    protected override void ApplyChanges()
    {
        if (IVE_Main.manager.currentChroma > 0)
        {
            Engine.window.AttivaMessaggio(WindowType.Richiesta, SaveCallback1, $"Vuoi sovrascrivere il Chroma Key corrente (SI) o salvarlo con altro nome (NO) ?");
        }
        else
        {
            Engine.window.AttivaMessaggio(WindowType.Richiesta, SaveCallback2, $"Il Chroma Key corrente non puo' essere sovrascritto.{System.Environment.NewLine}Vuoi aggiungere un nuovo Chroma Key?");
        }
    }

    /// <summary>
    /// Any button other than No overwrites the current preset; No saves a new preset, after which
    /// the dropdown list is rebuilt.
    /// </summary>
    private void SaveCallback1(WindowButton button, int key, string value)
    {
        bool overwrite = button != WindowButton.No;

        IVE_Main.manager.SaveChromaKey(controller.Get(), overwrite, true);
        Engine.Message($"Salvate le impostazioni del Chroma Key {currentChromaIndex}");

        if (!overwrite)
            InitChromaList();

        Reset();
    }
    /// <summary>
    /// Yes here means adding a new preset, so it is passed on as No to SaveCallback1.
    /// </summary>
    private void SaveCallback2(WindowButton button, int key, string value)
    {
        if (button == WindowButton.Si)
            SaveCallback1(WindowButton.No, key, value);
    }

    private void Remove()
    {
        // Presets 0 and 1 cannot be removed.
        if (IVE_Main.manager.currentChroma < 2)
        {
            Engine.Message($"Non e' possibile rimuovere il primo o il secondo ChromaKey");
            return;
        }

        Engine.window.AttivaMessaggio(WindowType.Richiesta, RemoveCallback, $"Sicuro di voler rimuovere il Chroma Key {currentChromaIndex} ?");
    }
    private void RemoveCallback(WindowButton button, int key, string value)
    {
        if (button == WindowButton.Si)
        {
            IVE_Main.manager.RemoveChromaKey();
            Engine.Message($"Rimosso il Chroma Key {currentChromaIndex}");
            InitChromaList();
            Reset();
        }
    }

    /// <summary>
    /// False until Reset has loaded both settings.
    /// </summary>
    protected override bool Changes()
    {
        if (EditedSettings == null || OriginalSettings == null)
            return false;

        return !OriginalSettings.Equals(EditedSettings);
    }

    private void LateUpdate()
    {
        if (!CanUpdate)
            return;

        // The manager's current preset can change outside this window; a mismatch offers to save
        // the edits and reloads the controls.
        if (controller.SelectChromaDrop.index != IVE_Main.manager.currentChroma)
        {
            SaveQuestion();
            Reset();
        }

        SetTitle();
    }
}
