/*
 * Lets the user drag a UI panel: while the pointer is held on this object, each frame moves
 * pickerRect by the mouse movement since the last frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using UnityEngine.EventSystems;

public class ColorPickerCaption : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public bool dragging;
    public RectTransform pickerRect;
    private Vector3 mousePos;
    public void OnPointerDown(PointerEventData pd)
    {
        mousePos = Input.mousePosition;
        dragging = true;
    }
    public void OnPointerUp(PointerEventData pd)
    {
        dragging = false;
    }

    void Update()
    {
        if (dragging)
        {
            pickerRect.position += Input.mousePosition - mousePos;
            // Updated every frame so each move uses only the newest delta.
            mousePos = Input.mousePosition;
        }
    }
}
