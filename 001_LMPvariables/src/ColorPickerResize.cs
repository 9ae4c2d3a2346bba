/*
 * Resizes the Picker object uniformly by a horizontal drag from this handle, using its x scale at
 * press time as the base until the pointer is released.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using UnityEngine.EventSystems;

public class ColorPickerResize : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public GameObject Picker;
    private bool resizing;
    private Vector3 StartResizePos;
    private float StartScale;

    public void OnPointerDown(PointerEventData pd)
    {
        StartScale = Picker.transform.localScale.x;
        StartResizePos = Input.mousePosition;
        resizing = true;
    }

    public void OnPointerUp(PointerEventData pd)
    {
        resizing = false;
    }

    void Update()
    {
        if (resizing)
        {
            var a = Input.mousePosition.x - StartResizePos.x;
            // A drag of a tenth of the screen width changes scale by 1: on a 1920-wide screen, 96
            // pixels right from scale 1 gives 1.5, then clamped to 0.4–2.
            var newScale = StartScale + (a / (Screen.width * 0.1f));
            newScale = Mathf.Clamp(newScale, 0.4f, 2f);
            Picker.transform.localScale = Vector3.one * newScale;
        }
    }
}
