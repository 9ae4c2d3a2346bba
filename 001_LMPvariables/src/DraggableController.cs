/*
 * Finds the top bar and base window in this object's UIDocument when Unity calls Start, and passes
 * both to a DraggableWindow_UIController. That controller's focus event is re-raised as
 * OnBringOnTop.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class DraggableController : MonoBehaviour
{
    VisualElement topBar, window;

    DraggableWindow_UIController draggableWindow;

    public event Action OnBringOnTop;

    /// <summary>
    /// This reads topBar, so it is valid only after Start has run.
    /// </summary>
    public float DraggableZone => topBar.resolvedStyle.height;


    private void Start()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        UIDocument doc = GetComponent<UIDocument>();

        topBar = root.Q<VisualElement>("TopSection");
        window = root.Q<VisualElement>("UXML_BaseWindow");

        draggableWindow = new DraggableWindow_UIController(ref topBar, ref window);
        draggableWindow.OnFocus += () => OnBringOnTop?.Invoke();
    }
}
