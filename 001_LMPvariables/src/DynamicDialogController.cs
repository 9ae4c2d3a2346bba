/*
 * Fills a generic dialog window with a caller-supplied title, content elements and footer buttons.
 * Start caches the containers, and Initialize makes the root visible and appends the data. Dispose
 * empties both containers and restores the default title, so each Initialize must be paired with a
 * Dispose or the elements pile up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DynamicDialogController : UIBaseController<(string title, List<VisualElement> elements, Button[] staticBtn)>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    private VisualElement RootContainer;
    private VisualElement ContentContainer, FooterContainer;
    public override string Name => "Dialog";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public override void Dispose()
    {
        FooterContainer.Clear();
        ContentContainer.Clear();
        // Resets the title to Name so a closed dialog no longer carries the last caller's title.
        windowController.SetTitleWindow(Name);
        base.Dispose();
    }

    private void Start()
    {
        RootContainer = Document.rootVisualElement.Q<VisualElement>("root-container");
        FooterContainer = Document.rootVisualElement.Q<VisualElement>("static-container");

        VisualElement middleContainer = Document.rootVisualElement.Q<VisualElement>("Middle_Container");
        ContentContainer = middleContainer.Q<VisualElement>("unity-content-container");
        base.Start();
    }

    public override void Initialize((string title, List<VisualElement> elements, Button[] staticBtn) data)
    {
        RootContainer.style.display = DisplayStyle.Flex;

        windowController.SetTitleWindow(data.title);

        foreach (var element in data.elements)
        {
            ContentContainer.Add(element);
        }

        // Only the first two buttons are used; an array with fewer than two throws
        // IndexOutOfRangeException, and any extras are ignored.
        FooterContainer.Add(data.staticBtn[0]);
        FooterContainer.Add(data.staticBtn[1]);
    }

    protected override void Hide()
    {
        RootContainer.style.display = DisplayStyle.None;
        base.Hide();
    }
}
