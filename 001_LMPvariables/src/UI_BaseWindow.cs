/*
 * Builds a generic window frame entirely in code as a custom VisualElement. The constructor
 * creates every part, nests them into a title bar with collapse and close buttons and a body with
 * a middle area and a bottom strip holding a resize handle, then adds USS classes and element
 * names. The four setup steps share the public properties: creating the elements must come first,
 * because the later steps dereference them. The nested factory and traits let UXML files create
 * the element by tag. Callers fill MiddleSection and wire up the buttons and handle through the
 * public properties.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Scripting;

public class UI_BaseWindow : VisualElement {

    public VisualElement Window { get; private set; }

    //Top
    public VisualElement TopSection { get; private set; }
    public VisualElement TopSection_Container { get; private set; }
    public VisualElement Collapse_Container { get; private set; }
    public Button CollapseButton { get; private set; }

    public VisualElement TopSection_Container_Void { get; private set; }

    public VisualElement Close_Container { get; private set; }
    public Button CloseButton { get; private set; }

    //Body
    public VisualElement BodyWindow { get; private set; }
    public VisualElement MiddleSection { get; private set; }
    public VisualElement BottomSection { get; private set; }
    public VisualElement BottomSection_Void { get; private set; }

    public VisualElement Resize_Container { get; private set; }
    public VisualElement ResizeHandle { get; private set; }

    /// <summary>
    /// Call order matters: SetHierarchy, SetStyles and SetNames all use the properties SetInstances
    /// assigns, so calling any of them first would throw a NullReferenceException.
    /// </summary>
    public UI_BaseWindow () {
        SetInstances();
        SetHierarchy();
        SetStyles();
        SetNames();
    }

    private void SetInstances () {

        //Window
        Window = new VisualElement();

        //Container and Buttons
        TopSection = new VisualElement();
        TopSection_Container = new VisualElement();

        Collapse_Container = new VisualElement();
        CollapseButton = new Button();

        TopSection_Container_Void = new VisualElement();

        Close_Container = new VisualElement();
        CloseButton = new Button();

        //Body Window
        BodyWindow = new VisualElement();
        MiddleSection = new VisualElement();
        BottomSection = new VisualElement();
        BottomSection_Void = new VisualElement();
        Resize_Container = new VisualElement();
        ResizeHandle = new VisualElement();
    }

    /// <summary>
    /// The resulting tree is this element, then Window, which holds TopSection and then BodyWindow.
    /// TopSection_Container holds its three children in Add order: collapse container, void filler,
    /// close container. BottomSection holds BottomSection_Void and then Resize_Container.
    /// </summary>
    private void SetHierarchy () {

        //Windows
        Add(Window);

        //Container and Buttons
        Window.Add(TopSection);
        TopSection.Add(TopSection_Container);

        TopSection_Container.Add(Collapse_Container);

        Collapse_Container.Add(CollapseButton);

        TopSection_Container.Add(TopSection_Container_Void);

        TopSection_Container.Add(Close_Container);

        Close_Container.Add(CloseButton);

        //Body Window 
        Window.Add(BodyWindow);

        // BodyWindow is added after TopSection, so the title bar precedes the body among Window's
        // children.
        BodyWindow.Add(MiddleSection);
        BodyWindow.Add(BottomSection);

        BottomSection.Add(BottomSection_Void);
        BottomSection.Add(Resize_Container);

        Resize_Container.Add(ResizeHandle);
    }

    /// <summary>
    /// The class names equal the element names, so USS rules can select these parts by either class
    /// or name with the same string.
    /// </summary>
    private void SetStyles () {

        //Window
        Window.AddToClassList("Window");

        //Container and Buttons
        TopSection.AddToClassList("TopSection");
        TopSection_Container.AddToClassList("TopSection_Container");

        Collapse_Container.AddToClassList("Collapse_Container");
        
        TopSection_Container_Void.AddToClassList("TopSection_Container_Void");

        Close_Container.AddToClassList("Close_Container");
        CloseButton.AddToClassList("CloseButton");

        //Body Window
        BodyWindow.AddToClassList("BodyWindow");

        MiddleSection.AddToClassList("MiddleSection");
        BottomSection.AddToClassList("BottomSection");
        BottomSection_Void.AddToClassList("BottomSection_Void");
        Resize_Container.AddToClassList("Resize_Container");
        ResizeHandle.AddToClassList("ResizeHandle");
    }

    /// <summary>
    /// These names let code find the parts with name queries such as Q("CloseButton"), including
    /// when the window is instantiated from UXML.
    /// </summary>
    private void SetNames () {

        //Window
        Window.name = "Window";

        //Container and Buttons
        TopSection.name = "TopSection";
        TopSection_Container.name = "TopSection_Container";
        TopSection_Container_Void.name = "TopSection_Container_Void";

        Collapse_Container.name = "Collapse_Container";
        CollapseButton.name = "CollapseButton";

        TopSection_Container_Void.name = "TopSection_Container_Void";

        Close_Container.name = "Close_Container";
        CloseButton.name = "CloseButton";

        //Body Window 
        BodyWindow.name = "BodyWindow";

        MiddleSection.name = "MiddleSection";
        BottomSection.name = "BottomSection";
        BottomSection_Void.name = "BottomSection_Void";

        Resize_Container.name = "Resize_Container";
        ResizeHandle.name = "ResizeHandle";
    }

    /// <summary>
    /// UXML creates this element through the factory by reflection only; Preserve keeps Unity's
    /// code stripping from removing it.
    /// </summary>
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_BaseWindow, UxmlTraits> { }

    /// <summary>
    /// The traits add no attributes, so UXML sets only the standard VisualElement attributes.
    /// </summary>
    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits { }
}
