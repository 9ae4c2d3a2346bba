/*
 * Builds a two-column keyboard shortcut list from the engine settings, with key names on the left
 * and their labels on the right. Initialize rebuilds both columns from scratch, so it can be
 * called again. It needs Start to have found the containers first, because it uses them without
 * checking for null.
 */
using Klak.Ndi;
using UnityEngine;
using UnityEngine.UIElements;
using System.Linq;

public class ShortcutsController : UIBaseController<bool>
{
    /// <summary>
    /// UI document whose root holds the "main-container" element that Start searches.
    /// </summary>
    [SerializeField] protected UIDocument document = default;
    [SerializeField] protected WindowController windowController = default;

    #region VisualElements
    VisualElement mainContainer;
    VisualElement leftContainer;
    VisualElement rightContainer;
    #endregion

    #region Getter
    public override string Name => "ShortcutsWindow";
    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    #endregion


    protected void Start()
    {
        // The containers are looked up before base.Start runs, so they are set before anything
        // that runs from the base start-up.
        mainContainer = document.rootVisualElement.Q<VisualElement>("main-container");
        leftContainer = mainContainer.Q<VisualElement>("left-container");
        rightContainer = mainContainer.Q<VisualElement>("right-container");

        base.Start();
    }
    public override void Initialize(bool data = false)
    {
        Color highLightColor = new Color(0.3019608f, 0.3019608f, 0.3019608f);

        // Clearing both columns keeps repeated calls from adding duplicate rows.
        leftContainer.Clear();
        rightContainer.Clear();
        int count = 0;
        foreach (var item in Engine.setting.SettingsList)
        {
            // Only settings marked as keyboard keys and whose key code resolves get a row, so
            // count matches the number of rows added.
            if (item.keyboardKey && Engine.setting.GetKeyCode(item.keyCode) != null)
            {
                var key = GetLabel(item.keyCode);
                var label = GetLabel(item.label);
                // Stripes the rows. The first, third and other even-count rows are grey, and the
                // odd-count rows are black. The key and the label in the same row share one
                // colour.
                if (count % 2 == 0)
                {
                    key.style.backgroundColor = label.style.backgroundColor = highLightColor;
                }
                else
                {
                    key.style.backgroundColor = label.style.backgroundColor = Color.black;
                }

                leftContainer.Add(key);
                rightContainer.Add(label);

                count++;
            }
        }


        // Last() throws on an empty sequence, so the bottom border is set only when at least one
        // row was added.
        if (count > 0)
        {
            leftContainer.Children().Last().style.borderBottomWidth = 1;
            rightContainer.Children().Last().style.borderBottomWidth = 1;
        }
    }


    /// <summary>
    /// Creates a white-text cell with no margin, a padding of 2 and a white border of 1 on every
    /// side.
    /// </summary>
    Label GetLabel(string text)
    {
        Label label = new Label(text);
        label.style.color = Color.white;
        label.style.marginTop = label.style.marginBottom = label.style.marginLeft = label.style.marginRight = 0;
        label.style.paddingTop = label.style.paddingBottom = label.style.paddingLeft = label.style.paddingRight = 2;
        label.style.borderTopWidth = label.style.borderRightWidth = label.style.borderBottomWidth = label.style.borderLeftWidth = 1;
        label.style.borderTopColor = label.style.borderRightColor = label.style.borderBottomColor = label.style.borderLeftColor = Color.white;
        return label;
    }
}
