/*
 * Runs the chart options window. Control events write straight into the Option object held by the
 * chart data. Light controls also change the scene Light component at once. A snapshot taken in
 * SetOption keeps the last applied state for Reset and for the title's change mark. Applying
 * replaces the scene's chart XML element with the edited option and saves the scene. A changed
 * slot number also reloads all chart data and re-reads the option. Test buttons play fade,
 * infostand or chart animations with the current control values without applying anything.
 */
using System.Collections;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;
using BelneTec;

public class ChartOptionsAction : BaseAction
{
    private ChartOptionsController controller;

    /// <summary>
    /// Same object as the chart data's Option, so edits take effect immediately.
    /// </summary>
    private Option EditedOption;
    private Option OriginalOption;

    /// <summary>
    /// Type of the current cluster as last seen by UpdateType. It gates the infostand and chart
    /// animation tests.
    /// </summary>
    DataSetType Type;
    /// <summary>
    /// Last content seen by UpdateType. When it changes, the tabs are reset.
    /// </summary>
    private Content CurrentContent;

    Vector3 cameraCoordinateStartPos;
    
    bool applyingChanges = false;

    public override bool MouseOver => controller.MouseOver;
    public override bool GlobalCoordinate => controller.positionVectorController.GlobalCoordinate;

    void Start()
    {
        base.Start();

        controller = UIManager.GetWindowController<ChartOptionsController>();
        InitWindowController(controller.WindowController);

        controller.OnLookAtCameraToggle += (bool value) => this.EditedOption.LookAtCamera = value;
        controller.OnNumberSlider += (int value) => this.EditedOption.SlotNumber = value;
        controller.OnExtraSpaceSlider += (float value) => this.EditedOption.SlotExtraSpace = value;

        // Each light edit goes both to the option and to its Light component, so the scene shows
        // the change before it is applied.
        controller.OnActivateValueChanged += (bool value) => { this.EditedOption.Light.active = value; this.EditedOption.Light.l.gameObject.SetActive(value); };
        controller.OnLightRotationChanged += (Vector2 value) => { this.EditedOption.Light.rotation = value; this.EditedOption.Light.l.transform.rotation = Quaternion.Euler(value); };
        controller.OnIntensityChanged += (float value) => { this.EditedOption.Light.intensity = value; this.EditedOption.Light.l.intensity = value; };
        controller.OnShadowStrengthValueChanged += (float value) => { this.EditedOption.Light.shadowStrength = value; this.EditedOption.Light.l.shadowStrength = value; };
        // The dropdown lists None, Soft, Hard (ChartOptionsController.Initialize).
        controller.OnShadowTypeValueChanged += (int value) => { this.EditedOption.Light.shadowType = value == 0 ? UnityEngine.LightShadows.None : value == 1 ? UnityEngine.LightShadows.Soft : UnityEngine.LightShadows.Hard; this.EditedOption.Light.l.shadows = this.EditedOption.Light.shadowType; };
        controller.OnLightColorChanged += (Color value) => { this.EditedOption.Light.color = value; this.EditedOption.Light.l.color = value; };

        controller.OnText3dChanged += (string value) => this.EditedOption.Text3d = value;
        controller.OnPositionChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnRotationChanged += (Vector3 value) => this.EditedOption.Text3dPlace.rot = value;
        controller.OnScaleChanged += (Vector3 value) => this.EditedOption.Text3dPlace.scale = value;

        // Dropdown names are parsed into the fade effect enums. A name that does not parse leaves
        // the field at the enum's default value.
        controller.OnEffectOutDrop += (string value) => System.Enum.TryParse(value, out this.EditedOption.FadeEffectOut);
        controller.OnEffectInDrop += (string value) => System.Enum.TryParse(value, out this.EditedOption.FadeEffectIn);

        controller.OnFadeInTimeSlider += (float value) => this.EditedOption.FadeTimeIn = value;
        controller.OnFadeOutTimeSlider += (float value) => this.EditedOption.FadeTimeOut = value;

        controller.OnEffectOutSlidingSlider += (float value) => this.EditedOption.EffectOutSlidingSpace = value;
        controller.OnEffectInSlidingSlider += (float value) => this.EditedOption.EffectInSlidingSpace = value;

        controller.OnTryAnimationSwitchBtn += () =>
        {
            var data = IVE_MainChart.ChartDataManager.GetChartData();
            if (data == null)
                return;
            // A fade test needs at least two items, counting contents and carousels together, to
            // switch between.
            if (data.Content.Count + data.Option.Carousels.Count < 2)
                return;

            StartCoroutine(IVE_MainChart.ChartDataManager.FadeNext());
        };

        controller.OnAnimationTimeInfostandSlider += (float value) => this.EditedOption.AnimationTime = value;
        controller.OnTryAnimationInfostandBtn += () => { if (Type == DataSetType.InfoStand) IVE_MainChart.ChartDataManager.Simulate(); };

        controller.OnBarModeDrop += ChartAnimationMode;
        controller.OnPieModeDrop += ChartAnimationMode;
        controller.OnTryAnimationChartBtn += TryChartAnimation;

        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += ApplyChanges;

        saveMsg = "Vuoi salvare le modifiche delle Chart Options?";
    }
    /// <summary>
    /// The type is updated first so the window shows tabs for the current cluster. The option is
    /// then read and the window shown.
    /// </summary>
    public override void Open()
    {
        UpdateType();

        SetOption();

        UIManager.ShowAndInitializeWindow<ChartOptionsController, bool>(false, false);
    }

    /// <summary>
    /// Restores the snapshot into the live option, resets its light and reloads the controls.
    /// </summary>
    protected override void Reset()
    {
        EditedOption.CopyFrom(OriginalOption);
        EditedOption.Light.Reset();
        controller.Initialize(EditedOption);
    }

    /// <summary>
    /// Clears both references first; with no manager or no chart data, nothing is being edited and
    /// Changes returns false.
    /// </summary>
    public void SetOption()
    {
        EditedOption = OriginalOption = null;

        if (!IVE_MainChart.ChartDataManager)
            return;

        var data = IVE_MainChart.ChartDataManager.GetChartData();
        if (data == null)
            return;

        EditedOption = data.Option;


        OriginalOption = new Option();
        OriginalOption.CopyFrom(EditedOption);

        Reset();
    }

    void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.positionVectorController.SetValue(EditedOption.Text3dPlace.pos);
        }
        else
        {
            cameraCoordinateStartPos = EditedOption.Text3dPlace.pos;
            controller.positionVectorController.SetValue(Vector3.zero);
        }
    }

    void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedOption.Text3dPlace.pos = value;
        }
        else
        {
            Vector3 pos = cameraCoordinateStartPos + 
                Camera.main.transform.right.normalized * value.x + 
                Camera.main.transform.up.normalized * value.y + 
                Camera.main.transform.forward.normalized * value.z;
            EditedOption.Text3dPlace.pos = pos;
        }
    }

    protected override void ApplyChanges() => StartCoroutine(ApplyChangesCoroutine());
    /// <summary>
    /// Any old chart element is removed first. The new one is placed right after the environment
    /// element, or as the scene's first child when there is none.
    /// </summary>
    IEnumerator ApplyChangesCoroutine()
    {

        var scene = IVE_Main.manager.GetCurrentSceneElement();

        if (scene.Element("chart") != null)
            scene.Element("chart").Remove();

        var env = scene.Element("environment");
        if (env != null)
            env.AddAfterSelf(EditedOption.GetElement());
        else scene.AddFirst(EditedOption.GetElement());

        IVE_Main.manager.Save();

        // A new slot count needs a full reload. SetOption then takes the option and a fresh
        // snapshot from the reloaded data. Otherwise the snapshot is updated to match the edits.
        if (EditedOption.SlotNumber != OriginalOption.SlotNumber)
        {
            applyingChanges = true;
            yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
            SetOption();
            applyingChanges = false;
        }
        else
        {
            OriginalOption.CopyFrom(EditedOption);
        }

        Engine.Message("Modifiche Effettuate!");

    }

    private void ChartAnimationMode(string obj)
    {
    }

    void TryChartAnimation()
    {
        if (Type == DataSetType.InfoStand)
            return;

        var data = IVE_MainChart.ChartDataManager.GetChartData();
        if (data == null || data.Cluster.Count == 0)
            return;

        // When labels are shown, their in and out times come out of the total. E.g. 10 s with 1 s
        // in and 2 s out leaves 7 s of chart animation.
        var labels = controller.ShowLabelTime(Type);
        var animationTime = controller.AnimationTimeChartSlider.value;
        if (labels)
            animationTime -= controller.LabelInTimeSlider.value + controller.LabelOutTimeSlider.value;

        var cluster = data.GetCurrentCluster();
        switch (cluster.Type)
        {
            case DataSetType.Graph:
                var graphManager = cluster.Go.GetComponentInChildren<IVE_Graph_Manager>();
                StartCoroutine(graphManager.Play(animationTime, controller.LabelInTimeSlider.value, controller.LabelOutTimeSlider.value));
                break;
            case DataSetType.Bar:
                var barManager = cluster.Go.GetComponentInChildren<IVE_Bar_Manager>();
                // Dropdown text is parsed as an enum member name; Enum.Parse throws if it matches
                // no member.
                var barMode = (IVE_Bar_Manager.AnimationMode)System.Enum.Parse(typeof(IVE_Bar_Manager.AnimationMode), controller.BarModeDrop.value);
                StartCoroutine(barManager.Play(animationTime, controller.LabelInTimeSlider.value, controller.LabelOutTimeSlider.value, barMode));
                break;
            case DataSetType.Pie:
                var pieManager = cluster.Go.GetComponentInChildren<IVE_Pie_Manager>();
                var pieMode = (IVE_Pie_Manager.AnimationMode)System.Enum.Parse(typeof(IVE_Pie_Manager.AnimationMode), controller.PieModeDrop.value);
                StartCoroutine(pieManager.Play(animationTime, controller.LabelInTimeSlider.value, controller.LabelOutTimeSlider.value, pieMode));
                break;
        }
    }

    void SetTitle()
    {
        string title = "Chart Options";
        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);
    }

    protected override bool Changes()
    {
        if (EditedOption != null && !EditedOption.Equals(OriginalOption))
            return true;

        return false;
    }
    /// <summary>
    /// Type keeps its last value when there is no current cluster. A change of content resets the
    /// tabs and the label time display.
    /// </summary>
    void UpdateType()
    {
        if (IVE_MainChart.ChartData == null)
            return;
        if (IVE_MainChart.ChartData.GetCurrentCluster() != null)
        {
            Type = IVE_MainChart.ChartData.GetCurrentCluster().Type;
        }

        if (CurrentContent != IVE_MainChart.ChartData.CurrentContent)
        {
            controller.ResetTab();
            controller.ShowLabelTime();
            CurrentContent = IVE_MainChart.ChartData.CurrentContent;
        }
    }
    /// <summary>
    /// Paused while a slot-number reload is running; otherwise the type, text controller and title
    /// are refreshed each frame.
    /// </summary>
    void LateUpdate()
    {
        if (!CanUpdate || applyingChanges)
            return;

        UpdateType();

        if (IVE_MainChart.ChartData != null)
            IVE_MainChart.ChartDataManager.UpdateTextController();
        SetTitle();
    }

}
