/*
 * Drives the top menu bar. It finds the MenuBarController beside this object and waits in a
 * coroutine until the controller, IVE_Main and ActionManager have started. Then it fills the
 * Environment/Recent list and the Chart/Show entries and shows the bar. Checkbox clicks arrive as
 * slash-separated paths and are routed by prefix and segment count to chart, UI style, UI size,
 * frame rate and tool settings. A chart choice runs SetCluster, which unchecks every Chart/Show
 * entry, waits for the chart fade and reload, checks the new label, and closes or refreshes the
 * chart and carousel windows to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuBarAction : MonoBehaviour
{
    private ToolbarController toolbarController;

    /// <summary>
    /// Resolves to "Chart/Show/". Entry paths are built by appending a label, e.g.
    /// "Chart/Show/None".
    /// </summary>
    private readonly string showPath = "Chart" + pathSeparator + "Show" + pathSeparator + "";

    public MenuBarController controller { get; protected set; }

    private const char pathSeparator = '/';

    private void Start()
    {
        // The controller is searched among the parent's children, so it must sit under the same
        // parent as this object.
        controller = transform.parent.GetComponentInChildren<MenuBarController>();
        if (controller == null)
        {
            Engine.ShowError ("Could not find MenuBarController component in UI GameObject");
        }

        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        // Subscribing and collapsing wait for Started so the controller has built its menu first.
        // The bar stays hidden until OnMenuStarted fills it.
        yield return new WaitUntil(() => controller.Started);

        controller.Visible = false;
        controller.Collapse(true);

        controller.OnSubMenuRowCheckClicked += OnSubMenuRowCheckClicked ;

        yield return new WaitUntil(() => IVE_Main.Initialized);
        yield return new WaitUntil(() => ActionManager.Instance.Started);

        OnMenuStarted();
    }

    private void OnMenuStarted()
    {
        BaseMenu.Init();

        // Recent scenes are read from the text of each combo box entry of the
        // RecentIveSceneManager setting. Without that setting the Recent submenu is left
        // untouched.
        SettingManager.settingBase setting = Engine.setting.getSettingBaseFromId("RecentIveSceneManager");
        if (setting != null)
        {
            SettingManager.settingSelection comboBox = (SettingManager.settingSelection)setting.o;

            List<string> recents = new List<string>();
            foreach (GUIContent e in comboBox.comboBoxControl.listContent)
                recents.Add(e.text);

            UpdateEnvironmentRecent(recents);
        }

        UpdateChartShowOption();
        controller.Collapse(false);


        // imposto la frame rate a PAL HD 50
        controller.EnableIsChecked("Settings" + pathSeparator + "Frame Rate" + pathSeparator + "PAL HD: 50");

        controller.Visible = true;

        if (IVE_Main.manager.Scenes.Count == 0)
            BaseMenu.DisableNoSceneVoice();
    }

    public void UpdateEnvironmentRecent(List<string> list)
    {
        List<string> path = new List<string>() { "Environment", "Recent" };
        controller.Replace(path, list);

        // aggiorna il recent nell BuildConvert
        BaseMenu.UpdateEnvironmentRecent(list);
    }

    private void OnSubMenuRowCheckClicked(bool arg1, string arg2)
    {
        // arg2 is the clicked row's path and arg1 its new checked state. A branch is picked by
        // prefix and segment count, so a label that itself contains '/' splits into more segments
        // and matches no branch.
        string[] paths = arg2.Split (pathSeparator);
        if (arg2.StartsWith ("Chart" + pathSeparator + "Show") && paths.Length == 3) {
            StartCoroutine (SetCluster (paths[2]));
        } else if (arg2.StartsWith("Settings" + pathSeparator + "User Interface" + pathSeparator + "Style") && paths.Length == 4) {
            // the control for the UI style changes has been fired. Let's use its state as the
            // standard for it
            string styleName = paths [3].ToLower ();

            // Dark and Light act as a pair: checking one unchecks the other. The segment is
            // lowercased first, so "Dark" and "DARK" both match.
            if (styleName == "dark") {
                controller.EnableIsChecked("Settings" + pathSeparator + "User Interface" + pathSeparator +"Style" + pathSeparator + "Dark");
                controller.DisableIsChecked("Settings" + pathSeparator + "User Interface" + pathSeparator +"Style" + pathSeparator + "Light");

            } else if (styleName == "light") {
                controller.EnableIsChecked("Settings" + pathSeparator + "User Interface" + pathSeparator +"Style" + pathSeparator + "Light");
                controller.DisableIsChecked("Settings" + pathSeparator + "User Interface" + pathSeparator +"Style" + pathSeparator + "Dark");
            }

        } else if (arg2.StartsWith("Settings" + pathSeparator + "User Interface" + pathSeparator + "Size") && paths.Length == 4) {
            // Sizes 1 to 5 are unchecked before the chosen one is checked. For example,
            // "Settings/User Interface/Size/3" checks size 3 and calls PanelResolution(3). A
            // non-numeric segment is still checked but changes no resolution.
            for (int i = 1; i <= 5; i++)
                controller.DisableIsChecked("Settings" + pathSeparator + "User Interface" + pathSeparator + "Size" + pathSeparator + i);

            controller.EnableIsChecked("Settings" + pathSeparator + "User Interface" + pathSeparator + "Size" + pathSeparator + paths[3]);

            int panelResolution;
            if (int.TryParse (paths [3], out panelResolution)) {
                UIManager.PanelResolution (panelResolution);
            }
        } else if (arg2.StartsWith("Settings" + pathSeparator + "Frame Rate") && paths.Length == 3) {
            // Frame rates behave like radio buttons. For example, "PAL HD: 50" splits on ':' into
            // "PAL HD" and " 50". The last piece, trimmed, parses to 50, which goes to the FPS
            // field and the forced render rate.
            controller.DisableIsChecked(BaseMenu.FrameRateListPath());
            controller.EnableIsChecked("Settings" + pathSeparator + "Frame Rate" + pathSeparator + paths[2]);
            string[] frameRate = paths[2].Split(':', System.StringSplitOptions.RemoveEmptyEntries);
            float f;
            if (float.TryParse(frameRate[frameRate.Length - 1].Trim(), out f))
            {
                PlayerController.SetFpsField(f);
                IVE_Main.ForceRenderRate.Rate = f;
            }
        } else if (arg2.StartsWith ("Tools" + pathSeparator + "Kinect View")) {
            KinectManager.Instance.computeColorMap = arg1;
        } else if (arg2.StartsWith ("Tools" + pathSeparator + "Flip Swipe Gesture")) {
            IVE_GestureGreenBox.Instance.FlipSwipeLR = arg1;
        }
    }

    private void UpdateChartShowOption(IVE_Settings.Scene s = null)
    {
        controller.Clear(showPath);

        List<string> cl = IVE_MainChart.ChartDataManager.Content();
        controller.Add(showPath, cl);

        foreach (string item in cl)
        {
            controller.EnableIsCheckable(showPath + item);
        }

        BelneTec.ChartData data = IVE_MainChart.ChartDataManager.GetChartData();
        if (data == null)
            return;

        // With no current label but at least one carousel option, the chart fades immediately to
        // the first carousel; otherwise fading is reset with the scale effect.
        if (data.CurrentContent.Label.Length == 0 && data.Option.Carousels.Count > 0)
            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(data.Option.Carousels[0]);
        else
            IVE_MainChart.ChartDataManager.ResetFading(BelneTec.FadeEffect.SCALE);

        if (data.CurrentContent.Label.Length > 0)
            controller.EnableIsChecked(showPath + data.CurrentContent.Label);

    }

#region OnEvent
    public void OnChartDataManagerInit()
    {
		UpdateChartShowOption(null);
	}
	#endregion
	#region public API
	public void ShowCluster(string id)
    {
        StartCoroutine(SetCluster(id));
    }

    private IEnumerator SetCluster(string id)
    {
		// prima di cambiare il contenuto nel chart, imposto la vista per evitare che l'utente si muova sullo schermo
		IVE_Settings.View view = IVE_Main.manager.GetCurrentView();
		// This is an exact comparison against the view's stored pose. Any drift snaps the camera
		// back before the content changes.
		if (view.camera.pos != Camera.main.transform.position || view.camera.rot != Camera.main.transform.eulerAngles)
			view.SetCamera();

		
		BelneTec.ChartData data = IVE_MainChart.ChartDataManager.GetChartData();
        // Every possible entry (None, each content label, each carousel) is unchecked, so only the
        // label read after the fade ends up checked.
        controller.DisableIsChecked(showPath + "None");
        foreach (BelneTec.Content item in data.Content)
            controller.DisableIsChecked(showPath + item.Label);
        foreach (string carousel in data.Option.Carousels)
            controller.DisableIsChecked(showPath + carousel);

        // Waits for the fade so the current label read afterwards is the new one; the charts may
        // have been reloaded meanwhile, so their data is read again once they are.
        yield return StartCoroutine(IVE_MainChart.ChartDataManager.FadeObjects (id));
        yield return new WaitUntil(() => IVE_MainChart.ChartDataManager.Inizialized);
        data = IVE_MainChart.ChartDataManager.GetChartData();

        controller.EnableIsChecked(showPath + data.CurrentContent.Label);

        // chiudo tutte le finestre dell'actionManager se id non è presente nella lista di chart
        int index = -1;
        if (data != null)
            index = data.Content.FindIndex(x => x.Label == id);

        // If id names no chart content, or is "none" in any case, the chart windows close, and a
        // carousel id is then set in the current scene. Otherwise the carousel windows close. An
        // InfoStand cluster keeps the points window and closes categories; any other type does the
        // reverse. The kept window is refreshed only if it is open.
        if (index < 0 || id.ToLower() == "none")
        {
            ActionManager.Instance.ChartAddAction.Close();
            ActionManager.Instance.ChartEditAction.Close();
            ActionManager.Instance.ChartPointsAction.Close();
            ActionManager.Instance.ChartCategoriesAction.Close();

            // se l'id è un carousel allora lo imposto nella scena
            if (data != null && data.Option.Carousels.Contains(id))
                IVE_Main.manager.GetCurrentScene().SetCarousel(id, true);

        }
        else
        {
            ActionManager.Instance.FitoutCarouselEditAction.Close();
            ActionManager.Instance.FitoutCarouselItemAction.Close();

            if (ActionManager.Instance.ChartEditAction.IsOpen)
                ActionManager.Instance.ChartEditAction.SetCluster(false);

            if (data.GetCurrentCluster().Type == BelneTec.DataSetType.InfoStand)
            {
                ActionManager.Instance.ChartCategoriesAction.Close();
                 if (ActionManager.Instance.ChartPointsAction.IsOpen)
                    ActionManager.Instance.ChartPointsAction.SetCluster(false);
            }
            else
            {
                ActionManager.Instance.ChartPointsAction.Close();
                if(ActionManager.Instance.ChartCategoriesAction.IsOpen)
                    ActionManager.Instance.ChartCategoriesAction.SetCluster(true, false);
            }
        }
    }
	#endregion
}
