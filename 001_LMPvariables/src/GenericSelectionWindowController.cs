/*
 * Builds a selectable foldout tree inside a UI Toolkit window and reports the user's choice
 * through events. Each Initialize overload resets the pending selection and clears the middle
 * scroll area through InitFoldout. It then fills that area with a GameObject hierarchy, a Row tree
 * or a flat string ListView. Single clicks stage a GameObject in CurrentGameObject or a string in
 * CurrentItem, and the add button set up in Start fires the matching event and hides the window.
 * ValidateElement, when a subclass sets it, decides which GameObjects get foldouts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class GenericSelectionWindowController : UIBaseController<List<GameObject>>
{
    [SerializeField] protected UIDocument document = default;
    [SerializeField] protected WindowController windowController = default;
    /// <summary>
    /// Pending string choice from the list view. Initialize sets it to null, so the add button
    /// reports an item only after the user picks one.
    /// </summary>
    string CurrentItem = "";
    List<GameObject> Elements = new List<GameObject>();
    Button AddBtn;
    GameObject CurrentGameObject;
    public List<FoldoutController> ElementsList = new List<FoldoutController>();
    public override string Name => "GenericSelectionWindow";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    /// <summary>
    /// Optional filter checked for every GameObject before its foldout is built; a rejected object
    /// is skipped together with its whole subtree.
    /// </summary>
    protected System.Func<GameObject, bool> ValidateElement;
    VisualElement Container;

    protected void Start()
    {
        AddBtn = document.rootVisualElement.Q<Button>("add-btn");
        // In GameObject mode CurrentItem stays null, so only the first branch fires; in list mode
        // CurrentGameObject stays null, so only the second one does.
        AddBtn.RegisterCallback<ClickEvent>(evt =>
        {
            if (CurrentGameObject != null)
            {
                OnElementClicked?.Invoke(CurrentGameObject);
                UIManager.HideWindow<GenericSelectionWindowController>(this);
            }
            
            if(CurrentItem != null)
            {
                OnItemClicked?.Invoke(CurrentItem);
                UIManager.HideWindow<GenericSelectionWindowController>(this);
            }
        });
        base.Start();
    }
    #region Initialize
    public override void Initialize(List<GameObject> elements) => Initialize(elements, true);
    public void Initialize(List<GameObject> elements, bool includeChildren)
    {
        CurrentItem = null;
        CurrentGameObject = null;
        AddBtn.style.display = DisplayStyle.Flex;
        AddBtn.text = "Select an object";
        Elements = elements;
        InitFoldout();

        // Each root gets its own top-level foldout; with includeChildren false only the roots are
        // shown, each without an expand arrow.
        foreach (var go in Elements)
            GameObjectFoldout(go, includeChildren);

        windowController.Size = new Vector2(400, 400);
    }
    /// <summary>
    /// Row mode hides the add button, so the only output is OnRowDoubleClicked from a
    /// double-clicked row.
    /// </summary>
    public void Initialize(FoldoutController.Row row)
    {
        CurrentGameObject = null;
        CurrentItem = null;
        AddBtn.style.display = DisplayStyle.None;
        InitFoldout();

        RowFoldout(row);
    }
    public void Initialize(List<string> elements)
    {
        CurrentGameObject = null;
        CurrentItem = null;
        AddBtn.style.display = DisplayStyle.Flex;
        AddBtn.text = "Select a row";
        InitFoldout();

        ElementsList.Clear();
        ListView view = new ListView(elements);
        view.style.color = Color.white;
        // Both a chosen item and a selection change stage the first selected entry, so one click
        // is enough before pressing the add button.
        view.onItemsChosen += item =>
        {
            this.AddBtn.text = $"Add {item.First()}";
            CurrentItem = item.First().ToString();
        };
        view.onSelectionChange += item =>
        {
            this.AddBtn.text = $"Add {item.First()}";
            CurrentItem = item.First().ToString();
        };
        view.Rebuild();
        Container.Add(view);
    }
    #endregion
    #region Foldout Population
    /// <summary>
    /// Container is created on first use; if it already holds content it is detached from the
    /// scroll view and replaced with an empty one, discarding the previous tree.
    /// </summary>
    void InitFoldout()
    {
        ElementsList = new List<FoldoutController>();

        if (Container == null)
        {
            Container = new VisualElement();
            document.rootVisualElement.Q<ScrollView>("Middle_Container").Add(Container);
        }

        if (Container.childCount > 0)
        {
            document.rootVisualElement.Q<ScrollView>("Middle_Container").Remove(Container);
            Container = new VisualElement();
            document.rootVisualElement.Q<ScrollView>("Middle_Container").Add(Container);
        }
    }
    void GameObjectFoldout(GameObject currentElement, bool includeChildren, Foldout foldoutParent = null)
    {
        if (ValidateElement != null)
        {
            if (!ValidateElement.Invoke(currentElement))
                return;
        }

        // The foldout is created and attached before recursing, so child foldouts nest under it.
        Foldout foldout = GetFoldout(currentElement.name, foldoutParent);

        if (includeChildren && currentElement.transform.childCount > 0)
        {
            // Children are visited first, so ElementsList holds descendants before their parent.
            foreach (Transform child in currentElement.transform)
                GameObjectFoldout(child.gameObject, includeChildren, foldout);
        }
        else
            foldout.Q<VisualElement>("unity-checkmark").style.visibility = Visibility.Hidden;

        if (foldout != null)
        {
            FoldoutController value = new FoldoutController(foldout, currentElement);
            ElementsList.Add(value);
            
            ElementsList.Last().OnFoldoutClick += (gameObject)=>
            {
                OnElementClicked?.Invoke(gameObject);
            };
            // A single click only stages the object and updates the button text; the add button
            // then delivers it.
            ElementsList.Last().OnOneClickFoldout += (gameObject) =>
            {
                AddBtn.text = gameObject.name;
                CurrentGameObject = gameObject;
            };
        }
    }
    //Used to Structure table by accesing the proper row
    void RowFoldout(FoldoutController.Row row, Foldout foldoutParent = null)
    {
        Foldout foldout = GetFoldout(row.name, foldoutParent);

        if (row.children.Count > 0)
        {
            foreach (FoldoutController.Row child in row.children)
                RowFoldout(child, foldout);
        }
        else
            foldout.Q<VisualElement>("unity-checkmark").style.visibility = Visibility.Hidden;

        if (foldout != null)
        {
            FoldoutController value = new FoldoutController(foldout, row);
            ElementsList.Add(value);
            ElementsList.Last().OnRowDoubleClick += (e) =>
            {
                OnRowDoubleClicked?.Invoke(e);
            };
        }
    }
    /// <summary>
    /// Top-level foldouts go into Container and nested ones into their parent foldout; every
    /// foldout starts collapsed without raising a change event.
    /// </summary>
    Foldout GetFoldout(string label, Foldout foldoutParent)
    {
        Foldout foldout = new Foldout()
        {
            text = label
        };
        foldout.AddToClassList("CustomFoldout");
        if (foldoutParent == null)
        {
            foldout.value = false;
            Container.Add(foldout);
        }
        else
            foldoutParent.Add(foldout);

        foldout.SetValueWithoutNotify(false);
        return foldout;
    }
    #endregion
    public override void Dispose()
    {
        if (ElementsList == null || ElementsList.Count == 0)
            return;

        foreach (var element in ElementsList)
        {
            element.OnFoldoutClick -= (gameObject) =>
            {
                OnElementClicked?.Invoke(gameObject);
            };
            element.OnOneClickFoldout -= (gameObject) =>
            {
                AddBtn.text = "Add " + gameObject.name;
                CurrentGameObject = gameObject;
            };
            element.OnRowDoubleClick -= (row) =>
            {
                OnRowDoubleClicked?.Invoke(row);
            };
            element.OnItemClick -= (item) =>
            {
                AddBtn.text = "Add " + item;
                CurrentItem = item;
            };
        }
        // Drops every OnItemClicked subscriber, so callers must subscribe again after disposal.
        OnItemClicked = null;

        base.Dispose();
    }
    public event System.Action<GameObject> OnElementClicked;
    public event System.Action<FoldoutController.Row> OnRowDoubleClicked;
    public event System.Action<string> OnItemClicked;
}
