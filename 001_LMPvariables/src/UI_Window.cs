/*
 * Defines a window control that can be closed and collapsed. In code, the constructor wraps a
 * content container in a UI_BaseWindow; contentContainer redirects Add calls there. When created
 * from UXML, the traits' Init clears that hierarchy, clones the "UXML_BaseWindow" template from
 * Resources, and Initialize finds the named parts and wires their buttons. The close button
 * toggles the window's display, and the collapse button toggles the body and the background alpha.
 * IsWindowHide and IsCollapseButtonOpen track both states so repeated calls stay consistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UIElements;
using Color = UnityEngine.Color;

/// <summary>
/// Custom control showing a window that can be closed and collapsed.
/// </summary>
public class UI_Window : VisualElement, IDisposable
{
    private VisualElement Middle_Container;


    /// <summary>
    /// Overriding contentContainer sends Add calls and UXML children into Middle_Container, so the
    /// constructor must use hierarchy.Add to attach the frame itself.
    /// </summary>
    public override VisualElement contentContainer => Middle_Container;

    public UI_BaseWindow UI_BaseWindow { get; private set; }

    private VisualElement TopSection, Window, ResizeHandle, BodyWindow;
    private Button CloseButton, CollapseButton;

    private DraggableWindow_UIController _draggable;
    private ResizibleWindow_UIComponent _resizible;


    //----------------- STYLE -----------------
    private Color _backgroundWindowVisible = new Color(41f / 255f, 41f / 255f, 41f / 255f, 1f),
                  _backgroundWindowInvisible = new Color(41f / 255f, 41f / 255f, 41f / 255f, 0f);

    private List<string> _styleCollapseButton;

    //--------------- PROPERTIES --------------
    public bool IsCollapseButtonOpen { get; private set; }
    public bool IsWindowHide { get; private set; }


    public UI_Window()
    {
        IsCollapseButtonOpen = true;
        IsWindowHide = false;

        UI_BaseWindow = new UI_BaseWindow();
        Middle_Container = new VisualElement();

        hierarchy.Add(UI_BaseWindow);
        UI_BaseWindow.Add(Middle_Container);

        Middle_Container.AddToClassList("MiddleSection");
    }


    /// <summary>
    /// Finds the parts by element name, so it only works after the template has been cloned into
    /// this element. Q returns null for a missing name, and CollapseButton is used right away.
    /// </summary>
    private void Initialize()
    {
        BodyWindow = this.Q<VisualElement>("BodyWindow");
        Middle_Container = this.Q<VisualElement>("Middle_Container");
        TopSection = this.Q<VisualElement>("TopSection");
        Window = this.Q<VisualElement>("Window");
        ResizeHandle = this.Q<VisualElement>("ResizeHandle");
        CloseButton = this.Q<Button>("CloseButton");
        CollapseButton = this.Q<Button>("CollapseButton");

        CollapseButton.AddToClassList("CollapseButton_Open");

        CollapseButton.clicked += CollapseButtonClicked;
        // The close button calls WindowDisplay, which switches between ShowWindow and HideWindow
        // based on IsWindowHide.
        CloseButton.clicked += () => WindowDisplay();
    }

    private void WindowDisplay()
    {
        if (IsWindowHide)
        {
            ShowWindow();
        }
        else
        {
            HideWindow();
        }
    }
    /// <summary>
    /// The early returns make repeated calls do nothing, so IsWindowHide always matches Window's
    /// display.
    /// </summary>
    public void HideWindow()
    {
        if (IsWindowHide)
        {
            return;
        }
        Window.style.display = DisplayStyle.None;

        IsWindowHide = true;
    }

    public void ShowWindow()
    {

        if (!IsWindowHide)
        {
            return;
        }
        Window.style.display = DisplayStyle.Flex;

        IsWindowHide = false;
    }
    /// <summary>
    /// When open, the body is hidden, the window background turns transparent and the button class
    /// becomes CollapseButton_Close. A second click restores the opaque background, the body and
    /// CollapseButton_Open.
    /// </summary>
    private void CollapseButtonClicked()
    {
        if (IsCollapseButtonOpen)
        {
            Window.style.backgroundColor = _backgroundWindowInvisible;
            BodyWindow.style.display = DisplayStyle.None;

            CollapseButton.RemoveFromClassList("CollapseButton_Open");
            CollapseButton.AddToClassList("CollapseButton_Close");

            IsCollapseButtonOpen = false;
        }
        else
        {
            Window.style.backgroundColor = _backgroundWindowVisible;
            BodyWindow.style.display = DisplayStyle.Flex;

            CollapseButton.RemoveFromClassList("CollapseButton_Close");
            CollapseButton.AddToClassList("CollapseButton_Open");

            IsCollapseButtonOpen = true;
        }
    }
    /// <summary>
    /// Unsubscribes CollapseButtonClicked and HideWindow from the buttons exposed by UI_BaseWindow.
    /// </summary>
    public void Dispose()
    {
        UI_BaseWindow.CollapseButton.clicked -= CollapseButtonClicked;
        UI_BaseWindow.CloseButton.clicked -= HideWindow;
    }



    #region  XML's Settings
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_Window, UxmlTraits> { }

    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits
    {
        readonly UxmlStringAttributeDescription dialogTitleLabel =
            new UxmlStringAttributeDescription { name = "your-label", defaultValue = "Some label" };


        /// <summary>
        /// Runs when the window is built from UXML. It clears the hierarchy, clones the template,
        /// and then calls Initialize, and Initialize depends on the cloned elements. Resources.Load
        /// returns null if no "UXML_BaseWindow" asset sits in a Resources folder.
        /// </summary>
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);

            var baseWindow = ve as UI_Window;

            if (baseWindow != null)
            {
                baseWindow.hierarchy.Clear();

                var template = Resources.Load<VisualTreeAsset>("UXML_BaseWindow");
                template.CloneTree(baseWindow);

                baseWindow.Initialize();

                // let the calling code add the contents
                baseWindow.Middle_Container = baseWindow.contentContainer;

            }
            else
            {
                // Any other element type is left as the base initialisation made it; only a
                // warning is logged.
                Debug.LogWarning("UNEXPECTED: Not a UI_Window");
            }
        }
    }

    #endregion //XML's Settings
}
