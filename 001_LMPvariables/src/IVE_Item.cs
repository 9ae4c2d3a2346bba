/*
 * Moves a scene object from pointer input as a Selectable. OnPointerDown records the touch and
 * captures start position, scale, rotation and zoom value; drag and zoom work relative to that
 * state, so a press must come first. OnDrag pans in the camera's screen plane, scaled to world
 * units at the object's depth. OnZoom moves the object along the line toward the camera, kept
 * between the Near and Far distances from the camera plane. OnDragAndZoom pans, zooms, then resets
 * the start values so each call is incremental.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class IVE_Item : Selectable
{
    public IVE_Settings.Item Item;

    public IVE_Zoom zoom = new IVE_Zoom();

    private Vector3 zoomDirection;

    private Vector3 startPanCenter;
    private Vector3 startPanPosition;
    private Vector3 startScale;

    private float startZoomValue;
    private float startHandDistance;
    private float startAngle;
    private Quaternion startRotation;

    /// <summary>
    /// Pointer events currently pressed on this item; a given event object is stored at most once.
    /// </summary>
    private readonly List<PointerEventData> touches = new List<PointerEventData>();

    private Plane frustumPlane;

    public bool allowDoubleClik = true;

    public float deltaZoom;

    protected void Start()
    {
        base.Start();
        // Turns off Selectable's colour or sprite transitions, so state changes don't alter the
        // object's look.
        base.transition = Selectable.Transition.None;
    }

    public int GetSelectionState()
    {
        return (int)currentSelectionState;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (touches.Contains(eventData))
        {
            touches.Remove(eventData);
        }

        base.OnPointerExit(eventData);
    }

    /// <summary>
    /// Only the first press with a given event captures the start state; repeated calls with the
    /// same event keep the original start.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData, float zoomValue)
    {
        if (!touches.Contains(eventData))
        {
            touches.Add(eventData);
            UpdateInitialState(zoomValue);
        }

        OnPointerDown(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
    }

    public void OnPointerUp(PointerEventData eventData, float zoomValue)
    {
        if (touches.Contains(eventData))
        {
            // Start state is captured before the touch is removed, so it reflects the touches that
            // were active during the gesture.
            UpdateInitialState(zoomValue);
            touches.Remove(eventData);
        }

        InstantClearState();
        OnPointerUp(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!interactable || !eventData.dragging)
        {
            return;
        }

        if (OneTouch)
        {
            float sensitivity = getDragSensitivity();

            Vector3 panCenter = touches[0].position;
            // Pixel movement since the last call times world units per pixel. Example: 10 pixels
            // right at 0.0107 units per pixel moves the object about 0.107 units along the
            // camera's right axis.
            Vector3 panScreenDifference = (panCenter - startPanCenter) * sensitivity;
            Vector3 panScreenDifferenceUp = panScreenDifference[1] * Camera.main.transform.up;
            Vector3 panScreenDifferenceRight = panScreenDifference[0] * Camera.main.transform.right;
            // Start values are rebased after every move, so each call applies only the new
            // increment.
            startPanCenter = panCenter;
            transform.position += panScreenDifferenceUp;
            transform.position += panScreenDifferenceRight;
            startPanPosition = transform.position;
        }
        else if (MultiTouch)
        {
            Vector3 center = (touches[0].position + touches[1].position) / 2;
            transform.localPosition = startPanPosition + (center - startPanCenter);

            float handDistance = (touches[0].position - touches[1].position).magnitude;
            transform.localScale = startScale * Mathf.Abs(handDistance / startHandDistance);

            Vector2 handDifference = touches[1].position - touches[0].position;
            float angle = Mathf.Atan2(handDifference.x, handDifference.y) * Mathf.Rad2Deg;
            transform.localRotation = startRotation * Quaternion.Euler(0, 0, startAngle - angle);
        }
    }

    public void OnZoom()
    {
        if (!interactable)
        {
            return;
        }

        // Example: Value 300, start 0, Sensitivity 3 give 0.9; a positive value moves the object
        // toward the camera, because zoomDirection points from the object to the camera.
        deltaZoom = (zoom.Value - startZoomValue) * zoom.Sensitivity / 1000.0f;

        Vector3 newPosition = startPanPosition + zoomDirection * deltaZoom;

        float planeDistance = getPlaneDistance(newPosition);

        // Too close to the camera plane: the object is put on the camera-to-object line at
        // t2cDistance, the length at which its plane distance equals Near. Looking straight at the
        // object, the angle to forward is 180, the relative angle is 90 and sin is 1, so
        // t2cDistance equals Near.
        if (planeDistance < zoom.Near)
        {
            float relativeAngle = Mathf.Abs(90 - Vector3.Angle(zoomDirection, Camera.main.transform.forward));

            float t2cDistance = zoom.Near / Mathf.Sin(relativeAngle * Mathf.Deg2Rad);

            newPosition = Camera.main.transform.position - zoomDirection * t2cDistance;
        }
        else if (planeDistance > zoom.Far)
        {
            float relativeAngle = Mathf.Abs(90 - Vector3.Angle(zoomDirection, Camera.main.transform.forward));

            float t2cDistance = zoom.Far / Mathf.Sin(relativeAngle * Mathf.Deg2Rad);

            newPosition = Camera.main.transform.position - zoomDirection * t2cDistance;
        }

        transform.position = newPosition;
    }

    public void OnDragAndZoom(PointerEventData eventData)
    {
        OnDrag(eventData);

        // The zoom direction is recomputed after the pan, so the zoom follows the line from the
        // object's new position to the camera.
        zoomDirection = (Camera.main.transform.position - startPanPosition).normalized;

        OnZoom();

        startPanCenter = touches[0].position;
        startPanPosition = transform.position;
        startZoomValue = zoom.Value;
    }

    private void UpdateInitialState(float zoomValue)
    {
        if (OneTouch)
        {
            startPanCenter = touches[0].position;
            startZoomValue = zoomValue;
        }
        else if (MultiTouch)
        {
            startPanCenter = (touches[0].position + touches[1].position) / 2;
            startHandDistance = (touches[0].position - touches[1].position).magnitude;
            Vector2 handDifference = touches[1].position - touches[0].position;
            startAngle = Mathf.Atan2(handDifference.x, handDifference.y) * Mathf.Rad2Deg;
        }

        startPanPosition = transform.position;

        zoomDirection = (Camera.main.transform.position - startPanPosition).normalized;

        startScale = transform.localScale;
        startRotation = transform.localRotation;
    }

    private float getPlaneDistance(Vector3 point)
    {
        // Plane through the camera facing forward; points in front of the camera get positive
        // distances.
        frustumPlane.SetNormalAndPosition(Camera.main.transform.forward, Camera.main.transform.position);
        return frustumPlane.GetDistanceToPoint(point);
    }

    private float getDragSensitivity()
    {
        frustumPlane.SetNormalAndPosition(Camera.main.transform.forward, Camera.main.transform.position);

        float dist = getPlaneDistance(transform.position);
        
        // World width of one pixel at that depth: visible height is 2·d·tan(fov/2), times aspect,
        // divided by Screen.width. Example: d 10, fov 60, aspect 16/9 and width 1920 give about
        // 0.0107.
        return 2 * dist * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) * Camera.main.aspect / Screen.width;
    }

    private bool MultiTouch { get { return false; } }
    private bool OneTouch { get { return true; } }
}
