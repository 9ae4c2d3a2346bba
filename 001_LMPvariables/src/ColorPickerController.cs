/*
 * Wraps a UI_ColorSelector from a UI document and relays the colors it reports to whoever
 * subscribes to OnColorChange. Awake finds the selector, and Start hides the window through
 * UIManager and hooks the selector's change, accept, cancel and focus events. Live changes are
 * forwarded as they happen. Accept or cancel ends a session by dropping every subscriber, so
 * callers must subscribe again each time they open the picker.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ColorPickerController : UIBaseController<Color>
{
    [SerializeField] private UIDocument ColorPicker;
    [SerializeField] private WindowController windowController;
    private UI_ColorSelector _ColorSelector;
    private VisualElement _ColorBox;

    public override string Name => "ColorPicker";
    /// <summary>
    /// The setter discards its value, so CanShow simply mirrors whether the selector window is
    /// currently hidden; Show and Initialize therefore do nothing while it is already open.
    /// </summary>
    protected override bool CanShow { get => _ColorSelector.IsWindowHide; set { } }
    public override UIDocument Document => ColorPicker;
    public override WindowController WindowController => windowController;
    public event Action<Color> OnColorChange;

    private void Awake()
    {
        // Looked up in Awake so the selector exists before any Start, including this class's own,
        // subscribes to it.
        _ColorSelector = ColorPicker.rootVisualElement.Q<UI_ColorSelector>("UI_ColorSelector");
    }

    private void Start()
    {
        UIManager.HideWindow(this);
        _ColorSelector.ChangeColorEvent += color =>
        {
            OnColorChange?.Invoke(color);
        };

        _ColorSelector.AcceptColorEvent += color =>
        {
            OnColorChange?.Invoke(color);
            // Clearing after the final invoke makes accept deliver the chosen color once and then
            // detach all listeners, so IsSomeoneSubscripted returns false afterwards.
            OnColorChange = null;
        };

        _ColorSelector.CancellColorEvent += () =>
        {
            _ColorSelector.HideWindow();
            OnColorChange = null;
        };

        _ColorSelector.OnFocus += () =>
        {
            UIManager.BringOnTop(this);
        };

        base.Start();
    }

    public bool IsSomeoneSubscripted()
    {
        if (OnColorChange != null) return true;
        return false;
    }

    public void OnColorBoxClicked(MouseDownEvent evt)
    {
        // currentTarget is the element the handler was registered on, so the clicked color box
        // itself is remembered for ChangeColorBox to repaint.
        _ColorBox = evt.currentTarget as VisualElement;
        _ColorSelector.AcceptColorEvent += ChangeColorBox;
    }

    public void ChangeColorBox(Color color)
    {
        // _ColorBox is assigned in OnColorBoxClicked, so this line needs a click before any accept
        // reaches here.
        _ColorBox.style.backgroundColor = color;
        _ColorSelector.HideWindow();
        OnColorChange?.Invoke(color);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    public override void Initialize(Color data)
    {
        if (!CanShow) return;
        _ColorSelector.SetStartColor(data);
    }
    protected override void Show()
    {
        if (!CanShow) return;
        _ColorSelector.ShowWindow();
        UIManager.BringOnTop(this);
    }
    protected override void Hide()
    {
        _ColorSelector.HideWindow();
        Dispose();
    }
    protected override void SetSort(int order)
    {
        base.SetSort(order);
    }
    public void CenterTheWindow(Vector2 windowPosition, float windowSize)
    {
        _ColorSelector.CenterTheWindow(windowPosition, windowSize);
    }

    private void OnDestroy()
    {
        _ColorSelector.AcceptColorEvent -= color =>
        {
            OnColorChange?.Invoke(color);
        };

        _ColorSelector.CancellColorEvent -= () =>
        {
            _ColorSelector.HideWindow();
        };
    }
}
