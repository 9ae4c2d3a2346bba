/*
 * Drives a chart-adding panel whose layout switches between a new-chart form and a carousel picker
 * based on the chart type dropdown. Start finds the named elements, forwards their changes and
 * clicks as events, and rewires visibility and button labels when the type or carousel selection
 * changes. Initialize clears the text fields and restores the new-chart layout.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ChartAddController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    public override string Name => "ChartAdd";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public event System.Action<string> OnChartTypeDropChanged;
    public DropdownField ChartTypeDrop    {get;protected set; }

    public event System.Action<string> OnSelectCarouselDropChanged;
    public DropdownField SelectCarouselDrop {get;protected set; }

    public event System.Action<string> OnChartNameFieldChanged;
    public TextField ChartNameField {get;protected set; }

    public event System.Action<string> OnChartTitleFieldChanged;
    public TextField ChartTitleField {get;protected set; }

    public event System.Action OnAddChartBtn;
    Button AddChartBtn;

    public event System.Action OnRemoveChartBtn;
    Button RemoveChartBtn;

    public override void Dispose()
    {
        OnChartTypeDropChanged = null;
        OnSelectCarouselDropChanged = null;
        OnChartNameFieldChanged = null;
        OnChartTitleFieldChanged = null;
        OnAddChartBtn = null;
        OnRemoveChartBtn = null;
        base.Dispose();
    }

    void Start()
    {
        ChartTypeDrop = Document.rootVisualElement.Q<DropdownField>("chart-type_drop");
        // This callback refers to fields assigned further down in Start; that works because it
        // only runs after Start has finished.
        ChartTypeDrop.RegisterValueChangedCallback(evt => 
        {
            OnChartTypeDropChanged?.Invoke(evt.newValue);
            // Visibility matches "carousel" in any letter case: a carousel type hides the name and
            // title fields and shows the carousel picker and remove button, and any other type
            // does the reverse.
            ChartNameField.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.None : DisplayStyle.Flex;
            ChartTitleField.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.None : DisplayStyle.Flex;
            SelectCarouselDrop.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.Flex : DisplayStyle.None;
            RemoveChartBtn.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.Flex : DisplayStyle.None;
            RenameAddChartBtn(evt.newValue);
        });

        SelectCarouselDrop = Document.rootVisualElement.Q<DropdownField>("select-carousel_drop");
        SelectCarouselDrop.RegisterValueChangedCallback(evt => 
        {
            OnSelectCarouselDropChanged?.Invoke(evt.newValue);
            // Re-applies the button labels for the current chart type each time a carousel is
            // picked.
            RenameAddChartBtn(ChartTypeDrop.value);
        });

        ChartNameField = Document.rootVisualElement.Q<TextField>("chart-name_field");
        ChartNameField.RegisterValueChangedCallback(evt => OnChartNameFieldChanged?.Invoke(evt.newValue));

        ChartTitleField = Document.rootVisualElement.Q<TextField>("chart-title_field");
        ChartTitleField.RegisterValueChangedCallback(evt => OnChartTitleFieldChanged?.Invoke(evt.newValue));

        AddChartBtn = Document.rootVisualElement.Q<Button>("add-chart_btn");
        AddChartBtn.RegisterCallback<ClickEvent>(evt => OnAddChartBtn?.Invoke());

        RemoveChartBtn = Document.rootVisualElement.Q<Button>("remove-chart_btn");
        RemoveChartBtn.RegisterCallback<ClickEvent>(evt => OnRemoveChartBtn?.Invoke());

        base.Start();
    }

    /// <summary>
    /// Always restores the new-chart layout and empties both text fields without raising their
    /// change events; the button text still follows whatever type the dropdown currently holds.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        ChartNameField.SetValueWithoutNotify("");
        ChartTitleField.SetValueWithoutNotify("");
        RenameAddChartBtn(ChartTypeDrop.value);
        ChartNameField.style.display = DisplayStyle.Flex;
        ChartTitleField.style.display = DisplayStyle.Flex;
        RemoveChartBtn.style.display = DisplayStyle.None;
        SelectCarouselDrop.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Matches the type exactly, so only "Carousel" gets the carousel label; "carousel" or
    /// "CAROUSEL" gets "Add New Chart" even though the layout switches for them.
    /// </summary>
    private void RenameAddChartBtn(string chartType)
    {
        AddChartBtn.text = chartType == "Carousel" ? "Add selected Carousel to Data" : "Add New Chart";
        RemoveChartBtn.text = "Remove selected Carousel from Data";
    }
}
