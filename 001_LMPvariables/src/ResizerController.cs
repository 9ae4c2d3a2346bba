/*
 * On Awake, finds the resize handle, window and base window in this object's UIDocument and wraps
 * them in a ResizibleWindow_UIComponent. SetResizibleWindow then sets its resize axis by window
 * type: NORMAL and TIMELINE both use (1, 1), COLOR logs an error, and other types change nothing.
 * It needs Awake to have run first, since resize is null until then.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ResizerController : MonoBehaviour
{
    VisualElement handler;
    VisualElement window;
    VisualElement Basewindow;   
    ResizibleWindow_UIComponent resize;

    private void Awake()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        handler = root.Q<VisualElement>("ResizeHandle");
        window = root.Q<VisualElement>("Window");
        Basewindow = root.Q<VisualElement>("UXML_BaseWindow");

        resize = new ResizibleWindow_UIComponent(handler, window, Basewindow);
    }

    public void SetResizibleWindow(Constants.WindowType windowType)
    {
        switch (windowType)
        {
            default:
                break;
            case Constants.WindowType.NORMAL:
                resize.SetVectorAxis(new Vector2(1,1));
                break;
            case Constants.WindowType.TIMELINE:
                resize.SetVectorAxis(new Vector2(1, 1));
                break;
            case Constants.WindowType.COLOR:
                Debug.LogError("La finestra color non può avere una classe di tipo ResizibleWindow_UIComponent.");
                break;
        }
    }
}
