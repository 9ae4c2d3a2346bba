/*
 * Builds a menu bar as a tree of VisualElements: an outer container holding a hide toggle, and a
 * bar that holds the menu buttons, a blank space and a collapse toggle. Hide and Collapse swap USS
 * classes and inline styles and record the new state in flags, which the toggles' click handlers
 * invert. AddNewButtonsToBar fills the bar from a list of Elements and indexes each button by its
 * ID in MenuBarButtons. Each button's click and hover events are re-raised through the bar's own
 * events, so listeners subscribe once on the bar. AddStatusLabel must run before SetStatusLabel or
 * ShowStatusLabel, and Collapse calls ShowStatusLabel, so collapsing the bar without a status
 * label also logs an error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UIElements;
using static Constants;


public class UI_MenuBar : VisualElement
{
    /// <summary>
    /// MenuBarContainer is the only direct child of this element and holds HideBarContainer and
    /// then Bar, so hiding Bar leaves the hide toggle in place.
    /// </summary>
    VisualElement MenuBarContainer;
    VisualElement HideBarContainer;
    VisualElement HideBtn;
    VisualElement Bar;
    VisualElement ButtonsContainer;
    VisualElement BlankSpace;
    VisualElement CollapseBtn;

    /// <summary>
    /// Keyed by each button's ID, which is the name it was created with; the setter is private, so
    /// only this class adds or clears entries.
    /// </summary>
    public Dictionary<string, UI_MenuBarButton> MenuBarButtons { get; private set; }
    public event Action<string, VisualElement> OnMenuButtonClicked;
    public event Action<string, VisualElement> OnMenuButtonEntered;
    public event Action OnDeselect;
    //Status Label
    private Label StatusLabel;
    /// <summary>
    /// {0} receives the value passed to SetStatusLabel, with backslashes turned into forward
    /// slashes.
    /// </summary>
    private const string StatusLabelTemplate = "Playing Environment -> {0}";
    //Flags
    private bool isBarHidden;
    private bool isBarCollapsed;

    private VisualElement Container;

    public UI_MenuBar()
    {
        MenuBarContainer = new VisualElement();
        HideBarContainer = new VisualElement();
        HideBtn = new VisualElement();
        Bar = new VisualElement();
        ButtonsContainer = new VisualElement();
        BlankSpace = new VisualElement();
        CollapseBtn = new VisualElement();

        this.Add(MenuBarContainer);

        MenuBarContainer.Add(HideBarContainer);
        HideBarContainer.Add(HideBtn);

        MenuBarContainer.Add(Bar);
        Bar.Add(ButtonsContainer);
        Bar.Add(BlankSpace);
        Bar.Add(CollapseBtn);

        MenuBarContainer.AddToClassList("MenuBarContainer");
        HideBarContainer.AddToClassList("HideBarContainer");
        HideBtn.AddToClassList("HideOffBtn"); //Default
        Bar.AddToClassList("Bar");
        ButtonsContainer.AddToClassList("ButtonsContainer");
        CollapseBtn.AddToClassList("CollapseBtn-Uncollapsed");//Default
        BlankSpace.AddToClassList("BlankSpace");

        name = "UI_MenuBar";
        MenuBarContainer.name = "MenuBarContainer";
        HideBarContainer.name = "HideBarContainer";
        HideBtn.name = "HideBtn";
        Bar.name = "Bar";
        ButtonsContainer.name = "ButtonsContainer";
        BlankSpace.name = "BlankSpace";
        CollapseBtn.name = "CollapseBtn";

        // Each toggle passes the negation of its flag, so the flag must always reflect the current
        // state; Hide and Collapse keep it in step.
        HideBtn.RegisterCallback<ClickEvent>(evt => Hide(!isBarHidden));
        CollapseBtn.RegisterCallback<ClickEvent>(evt => Collapse(!isBarCollapsed));

        MenuBarButtons = new();

    }



    /// <summary>
    /// One class is removed and its opposite is added, so repeated calls with the same value leave
    /// just one state class. A flexGrow of 0 shrinks the bar to its content and 1 lets it fill the
    /// row. Collapsing also hides the status label, and expanding shows it again.
    /// </summary>
    public void Collapse(bool collapse)
    {
        CollapseBtn.RemoveFromClassList(collapse ? "CollapseBtn-Uncollapsed" : "CollapseBtn-Collapsed");
        CollapseBtn.AddToClassList(collapse ? "CollapseBtn-Collapsed" : "CollapseBtn-Uncollapsed");
        Bar.style.flexGrow = collapse ? 0 : 1;
        isBarCollapsed = collapse;
        ShowStatusLabel(!collapse);
    }
    /// <summary>
    /// Only Bar is hidden. HideBarContainer stays visible, so the user can click the hide toggle
    /// again to bring the bar back.
    /// </summary>
    public void Hide(bool hide)
    {
        HideBtn.RemoveFromClassList(hide ? "HideOffBtn" : "HideOnBtn");
        HideBtn.AddToClassList(hide ? "HideOnBtn" : "HideOffBtn");
        Bar.style.display = hide ? DisplayStyle.None : DisplayStyle.Flex;
        isBarHidden = hide;
    }
    /// <summary>
    /// Removes both toggles from layout without changing isBarHidden or isBarCollapsed, so the bar
    /// keeps whatever state it was in.
    /// </summary>
    public void HideCollapseButtons()
    {
        CollapseBtn.style.display = DisplayStyle.None;
        HideBarContainer.style.display = DisplayStyle.None;
    }
    public void ShowCollapseButtons()
    {
        CollapseBtn.style.display = DisplayStyle.Flex;
        HideBarContainer.style.display = DisplayStyle.Flex;
    }
    //-------------------------------StatusLabels------------------------
    public void AddStatusLabel()
    {
        // The label is placed inside BlankSpace, which sits between the buttons and the collapse
        // toggle.
        StatusLabel = new Label();
        StatusLabel.AddToClassList("CustomStatusLabel");
        BlankSpace.Add(StatusLabel);
        // Gives the label an initial value right after it is created.
        SetStatusLabel("D:\\Progetti\\IVE\\TestEnvironment\\LiveArt.xml");
    }
    public void SetStatusLabel(string value)
    {
        if (StatusLabel == null)
        {
            Debug.LogError("Nessuna status label inizializzata");
            return;
        }
        // An empty value clears the text and does not leave the template prefix behind. For
        // example, "C:\a\b.xml" becomes "Playing Environment -> C:/a/b.xml".
        if (value.Length > 0)
        {
            StatusLabel.text = String.Format(StatusLabelTemplate, value.Replace('\\', '/'));
        }
        else
        {
            StatusLabel.text = "";

        }


    }
    public void ShowStatusLabel(bool mode)
    {
        if (StatusLabel == null)
        {
            Debug.LogError("Nessuna status label inizializzata");
            return;
        }
        StatusLabel.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }
    //--------------------------------Buttons-----------------------------
    public void AddNewButtonsToBar(List<Element> buttonNames)
    {
        // Rebuilding clears the old visual buttons and their MenuBarButtons entries.
        if (ButtonsContainer.childCount > 0)
        {
            // Clears the dictionary together with the container, so MenuBarButtons only ever
            // points at buttons that are currently shown.
            ButtonsContainer.Clear();
            MenuBarButtons.Clear();
        }

        // Each Element supplies its id as the button's name and ID, and its isDisabled flag.
        foreach (var btn in buttonNames)
        {
            AddNewButtonToBar(btn.id, btn.isDisabled);

        }

    }
    public void AddNewButtonToBar(string buttonName, bool isDisabled)
    {
        var button = CreateMenuButton(buttonName, isDisabled);
        ButtonsContainer.Add(button);
        // If an ID is already present, TryAdd keeps the earlier entry. The new button is still
        // shown, but it cannot be found through MenuBarButtons.
        MenuBarButtons.TryAdd(button.ID, button);

    }
    /// <summary>
    /// Subscribes relay lambdas to the new button, so its click and hover reach the bar's
    /// OnMenuButtonClicked and OnMenuButtonEntered with the ID and button unchanged. The
    /// null-conditional invoke means a bar with no listeners ignores them.
    /// </summary>
    UI_MenuBarButton CreateMenuButton(string buttonName, bool isDisabled)
    {
        var btn = new UI_MenuBarButton();
        btn.SetMenuBarButton(buttonName, isDisabled);

        btn.OnMenuBarButtonClicked += (idName, button) =>
        {
            OnMenuButtonClicked?.Invoke(idName, button);

        };
        btn.OnMenuBarButtonEntered += (idName, button) =>
        {
            OnMenuButtonEntered?.Invoke(idName, button);

        };

        return btn;
    }

    //-----------------------------XML-Settings--------------------------
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_MenuBar, UxmlTraits> { }

    /// <summary>
    /// Preserve keeps these UXML factory and traits types from being stripped, so the element can
    /// still be created from UXML through its parameterless constructor.
    /// </summary>
    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits { }


}
