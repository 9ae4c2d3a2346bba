/*
 * Shows and hides the UXML_BaseWindow element of the attached UIDocument, tracking the state in
 * IsWindowHide and raising OnHideWindow or OnShowWindow on each real change. The close button
 * toggles that state through WindowDisplay and then raises OnCloseButton. Awake hides the window
 * at start-up.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CloseWindowController : MonoBehaviour
{
    #region Members

    public event System.Action OnHideWindow;
    public event System.Action OnShowWindow;
    public event System.Action OnCloseButton;

    #endregion

    #region Fields

    private VisualElement _window;
    private Button _closeButton;

    #endregion

    #region Properties
    
    public bool IsWindowHide { get; protected set; }

    #endregion

    #region Methods

    void Awake()
    {
        VisualElement rootVisualElement = GetComponent<UIDocument> ().rootVisualElement;

        _window = rootVisualElement.Q<VisualElement> ( "UXML_BaseWindow" );
        _closeButton = rootVisualElement.Q<Button> ( "CloseButton" );
        _closeButton.clicked += () =>
        {
            // Hide window
            WindowDisplay();

            OnCloseButton?.Invoke();
        };

        // Force to hide while initializing
        HideWindow ();
    }

    #region Show/Hide Window

    /// <summary>
    /// Toggles the window: a visible window is hidden and a hidden one is shown.
    /// </summary>
    public void WindowDisplay()
    {
        if(!IsWindowHide)
        {
            HideWindow();
            return;
        }
        ShowWindow();
    }

    public void HideWindow()
    {
        // This guard makes repeated calls a no-op, so OnHideWindow fires only on the change from
        // shown to hidden; ShowWindow is guarded the same way.
        if(IsWindowHide) return;

        _window.style.display = DisplayStyle.None;
        IsWindowHide = true;

        // Extra actions for closing the window
        OnHideWindow?.Invoke();
    }

    public void ShowWindow()
    {
        if(!IsWindowHide) return;

        _window.style.display = DisplayStyle.Flex;
        IsWindowHide = false;
        
        // Extra actions for showing the window
        OnShowWindow?.Invoke();
    }

    #endregion
    
    public void ShowCloseButton(bool mode)
    {
        _closeButton.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    void OnDestroy()
    {
        _closeButton.clicked -= WindowDisplay;
    }

    #endregion
}
