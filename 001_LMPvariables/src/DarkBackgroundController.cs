/*
 * Shows or hides an element named dark-background by switching its display style, and ignores the
 * flag passed to Initialize. Start must run before Show or Hide, since Start is where the element
 * is looked up.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class DarkBackgroundController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    private VisualElement DarkBackground;
    public override string Name => "DarkBackground";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private void Start()
    {
        DarkBackground = Document.rootVisualElement.Q<VisualElement>("dark-background");
    }

    public override void Initialize(bool data)
    {

    }

    protected override void Hide()
    {
        // Display None takes the element out of layout entirely instead of only making it
        // transparent.
        DarkBackground.style.display = DisplayStyle.None;
    }

    protected override void Show()
    {
        DarkBackground.style.display = DisplayStyle.Flex;
    }
}
