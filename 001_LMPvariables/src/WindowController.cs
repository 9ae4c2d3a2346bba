using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The frame of a UI Toolkit window: the "UXML_BaseWindow" element of the UIDocument on the same object, its
/// title (the first Label in "TopSection"), size and position, and the close, collapse and drag parts beside it.
/// </summary>
public class WindowController : MonoBehaviour
{
    private Vector2 storedPosition, storedSize;

    public CloseWindowController CloseWindowController => GetComponent<CloseWindowController>();
    public CollapseController CollapseController => GetComponent<CollapseController>();
    public DraggableController DraggableController => GetComponent<DraggableController>();

    private VisualElement Root => GetComponent<UIDocument>().rootVisualElement;
    public VisualElement EntireWindow => Root.Q<VisualElement>("UXML_BaseWindow");
    private Label TitleLabel => Root.Q<VisualElement>("TopSection")?.Q<Label>();

    public string Title => TitleLabel?.text ?? "";

    public void SetTitleWindow(string title)
    {
        if (TitleLabel != null) TitleLabel.text = title;
    }

    /// <summary>
    /// Width and height of the window; setting them sizes both the base window and its "Window" body, as the
    /// resize handle does.
    /// </summary>
    public Vector2 Size
    {
        get => new Vector2(EntireWindow.resolvedStyle.width, EntireWindow.resolvedStyle.height);
        set
        {
            foreach (VisualElement e in new[] { EntireWindow, Root.Q<VisualElement>("Window") })
            {
                if (e == null) continue;
                e.style.width = value.x;
                e.style.height = value.y;
            }
        }
    }

    /// <summary>
    /// Top-left corner of the window in panel units, kept in its transform as UIManager places it.
    /// </summary>
    public Vector2 Position
    {
        get => EntireWindow.transform.position;
        set => EntireWindow.transform.position = value;
    }

    public void StoreRect()
    {
        storedPosition = Position;
        storedSize = Size;
    }

    public void RestoreRect()
    {
        Size = storedSize;
        Position = storedPosition;
    }
}
