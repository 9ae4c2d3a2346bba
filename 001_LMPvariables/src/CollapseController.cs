/*
 * Collapses a UI Toolkit window down to its top bar and expands it again. The collapse button, or
 * a double click on the TopSection bar, flips IsCollapseButtonOpen and passes it to Collapse,
 * where true means collapsed. Collapse hides the body, makes the window background transparent and
 * sizes the window and the base window to the bar. It saves the window height first so that
 * expanding can restore it, together with the min-height captured in Start. OnCollapseButton
 * reports true on every collapse or expand, and false when the visible body's geometry changes.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CollapseController : MonoBehaviour
{
    #region Fields

    VisualElement _window;
    Button _collapseButton;

    VisualElement _bodyWindow;
    VisualElement _baseWindow;

    VisualElement _bar;
    
    private VisualElement topSectionTitle;
    private bool IsCollapseButtonOpen;
    public event System.Action<bool> OnCollapseButton;

    /// <summary>
    /// Both colours use the same grey, 41/255 (about 0.16) per channel, and differ only in alpha, 0
    /// versus 1; CollapsedAndDisabled compares against the transparent one.
    /// </summary>
    private Color _backgroundWindowInvisible = new Color(41f / 255f, 41f / 255f, 41f / 255f, 0 );
    private Color _backgroundWindowVisible = new Color( 41f / 255f, 41f / 255f, 41f / 255f, 1f );

    /// <summary>
    /// Records whether OnTopSectionDoubleClick is registered on the title bar, so
    /// EnableCollapseButton never adds it twice.
    /// </summary>
    private bool doubleClickRegistered = false;
    
    StyleLength oldMin;
    StyleLength oldHeight;

    #endregion

    #region Properties
    
    // Check if window is closed and content is disabled
    public bool CollapsedAndDisabled => _window.style.backgroundColor == _backgroundWindowInvisible && !_collapseButton.enabledSelf;

    #endregion

    #region Methods

    void Start () 
    {
        VisualElement rootVisualElement = GetComponent<UIDocument> ().rootVisualElement;

        _window = rootVisualElement.Q<VisualElement> ( "Window" );
        _collapseButton = rootVisualElement.Q<Button> ( "CollapseButton" );
        _bodyWindow = rootVisualElement.Q<VisualElement> ( "BodyWindow" );
        _bar = rootVisualElement.Q<VisualElement> ( "TopSection" );
        _baseWindow = rootVisualElement.Q<VisualElement> ( "UXML_BaseWindow" );
        topSectionTitle = rootVisualElement.Q<VisualElement> ("TopSection");
        topSectionTitle.RegisterCallback<ClickEvent> (OnTopSectionDoubleClick);
        doubleClickRegistered = true;
        
        _bodyWindow.RegisterCallback<GeometryChangedEvent>(evt =>
        {
            if(_bodyWindow.style.display == DisplayStyle.Flex)
                OnCollapseButton?.Invoke(false);
        });
        _collapseButton.clicked += OnCollapseButtonClicked;

        // Captured once here and restored on every expand; oldHeight is also refreshed at each
        // collapse.
        oldMin = _window.style.minHeight;
        oldHeight = _window.style.height;
    }

    private void OnCollapseButtonClicked()
    {
        IsCollapseButtonOpen = !IsCollapseButtonOpen;
        Collapse(IsCollapseButtonOpen);
    }

    private void OnTopSectionDoubleClick(ClickEvent evt)
    {
        // Single clicks are ignored; only a click whose clickCount is 2 toggles the window.
        if (evt.clickCount == 2)
        {
            OnCollapseButtonClicked();
        }
    }
    
    public void EnableCollapseButton(bool mode)
    {
        _collapseButton.SetEnabled(mode);
        if (mode && !doubleClickRegistered)
        {
            topSectionTitle.RegisterCallback<ClickEvent>(OnTopSectionDoubleClick);
            doubleClickRegistered = true;
        }
        else if (!mode)
        {
            topSectionTitle.UnregisterCallback<ClickEvent>(OnTopSectionDoubleClick);
            doubleClickRegistered = false;
        }
    }

    public void Collapse(bool collapse = true)
    {
        OnCollapseButton?.Invoke(true);
        _window.style.backgroundColor = collapse ? _backgroundWindowInvisible : _backgroundWindowVisible;
        _bodyWindow.style.display = collapse ? DisplayStyle.None : DisplayStyle.Flex;
        _collapseButton.RemoveFromClassList(collapse ? "CollapseButton_Open" : "CollapseButton_Close");
        _collapseButton.AddToClassList(collapse ? "CollapseButton_Close" : "CollapseButton_Open");
        // This must run before height is overwritten below. Collapsing stores the current height,
        // while expanding keeps the stored one. For example, a 300px window collapses to the bar's
        // height and comes back at 300px.
        oldHeight = collapse ? _window.style.height : oldHeight;
        _window.style.minHeight = collapse ? StyleKeyword.None : oldMin ;
        _window.style.height = collapse ? _bar.layout.height : oldHeight;
        _baseWindow.style.height = collapse ? _bar.layout.height : _window.style.height;
        _baseWindow.style.width = collapse ? _bar.layout.width : _window.style.width;
    }

    void OnDestroy()
    {
        _collapseButton.clicked -= OnCollapseButtonClicked;
    }

    #endregion
}
