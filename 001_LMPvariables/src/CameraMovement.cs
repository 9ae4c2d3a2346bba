/*
 * Drives a camera from mouse input and, while a target object is set, keeps the camera aimed at
 * that target from a set distance. Update turns target mode on when a target appears and off when
 * it goes. LateUpdate then applies mouse rotate, pan and zoom and, in target mode, puts the camera
 * back behind the target point. Both do nothing until Engine reports it has started. A separate
 * coroutine moves any transform to a given pose over a set time along a chosen easing curve, and
 * reports progress through MovementTimeLeft and Interpolant.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections;
using UnityEngine.Rendering;

public class CameraMovement: MonoBehaviour {

#region public Members 

	/// <summary>
	/// When true, LateUpdate returns before any mouse input or target following is applied, while
	/// Update still switches target mode on and off.
	/// </summary>
	public bool FreezeIt;

	/// <summary>
	/// Object to aim at; a non-null value turns on target mode at the next Update.
	/// </summary>
	public GameObject target;

	/// <summary>
	/// When set, the camera's yaw turns by the same amount as the target's yaw each frame, so it
	/// stays behind a turning target.
	/// </summary>
	public bool targetFollowing = false;

	public Vector2 RotateSpeed		= new Vector3(1.0f, 1.0f);      // The rotation speed
	public Vector2 PanSpeed 		= new Vector3(0.5f, 0.5f);      // The Panning speed
	public float ZoomSpeed 			= 1.0f;        // the zoom speed
	/// <summary>
	/// Distance kept from the target point in target mode; there the scroll wheel changes it by
	/// twice the axis value each frame.
	/// </summary>
	public float targetDistance		= 5.0f;
	/// <summary>
	/// Added to the target's world position to get the point the camera aims at.
	/// </summary>
	public Vector3 targetOffset		= Vector3.zero;

#endregion
#region private members

	/// <summary>
	/// Set on the first frame a target is present, so the initial LookAt runs only once for each
	/// new target.
	/// </summary>
	private bool lookAt = false;

	/// <summary>
	/// Target's Euler angles from the previous frame, used to get its yaw change for following.
	/// </summary>
	private Vector3 lastRotation = Vector3.zero;

	/// <summary>
	/// Camera clear flags saved by SetBackgroundColor, which ResetBackground puts back.
	/// </summary>
	private CameraClearFlags clearFlags;
	private Color backgroundColor;

#endregion

#region Unity Update
	void Update ()
	{
		if (!Engine.HasStarted)
			return;

		if(target != null && !lookAt)
		{
			lookAt = true;
			// Faces the target point once; after this the orientation comes only from mouse
			// rotation and following.
			transform.LookAt(TargetPosition());
			lastRotation = target.transform.rotation.eulerAngles;
		}

		if(target == null && lookAt)
		{
			lookAt = false;
		}

    }

    void LateUpdate () 
	{
		if (!Engine.HasStarted)
			return;

		if (FreezeIt)
			return;

		// Mouse input steers this camera only while the pointer lies inside the main camera's
		// viewport rect.
		if (GetCameraMouse() == Camera.main)
		{
			MouseInteraction (transform, 1);
		}

		if (!lookAt)
			return;

		if(targetFollowing) {
			// Example: the target's yaw goes from 350 to 10, so Unity reports a delta of -340;
			// added to the camera's yaw, this gives the same orientation as turning by +20.
			float deltaRotationY = target.transform.rotation.eulerAngles.y - lastRotation.y;
			Vector3 rotate = transform.eulerAngles;
			rotate.y += deltaRotationY;
			transform.rotation = Quaternion.Euler (rotate);

			lastRotation = target.transform.rotation.eulerAngles;
		}
		// Puts the camera on the line through the target point, opposite its forward direction.
		// Because this runs after the mouse input, it overrides any pan of the position in target
		// mode.
		transform.position = TargetPosition() - transform.forward * targetDistance;
			
	}
#endregion

#region Mouse/Pen Interaction

	/// <summary>
	/// Converts the mouse position to main-camera viewport coordinates and returns the main camera
	/// if its rect holds that point. Otherwise it returns the first camera whose rect holds the
	/// same point, or null when none does.
	/// </summary>
	public Camera GetCameraMouse()
	{
		Vector3 vm = Camera.main.ScreenToViewportPoint (Input.mousePosition);
		if (Camera.main.rect.Contains (vm))
			return Camera.main;
		else
		{
			Camera[] _camera = Camera.allCameras;
			foreach(Camera c in _camera)
			{
				if (c.rect.Contains (vm))
					return c;
			}
		}
		return null;
	}

	/// <summary>
	/// The right button rotates and the middle button pans. The scroll wheel moves a free camera,
	/// but in target mode it only changes targetDistance, because LateUpdate recomputes the
	/// position anyway.
	/// </summary>
	public void MouseInteraction (Transform t, int direction)
	{
		float x = Input.GetAxis ("Mouse X");
		float y = Input.GetAxis ("Mouse Y");

		if (Input.GetMouseButton(1))
			RotateUpdate (t, new Vector2 (x, y), direction);
		else if (Input.GetMouseButton(2))
			PanUpdate (t, new Vector2 (x, y), direction);

		if(lookAt)
		{
			targetDistance += Input.GetAxis ("Mouse ScrollWheel") * 2f;
		}
		else
			ZoomUpdate (t, new Vector2 (0.0f, Input.GetAxis ("Mouse ScrollWheel") * 10f), direction);

	}

	/// <summary>
	/// Moves along forward by the Vertical axis plus the scroll delta and sideways by the
	/// Horizontal axis. An orthographic main camera instead shrinks orthographicSize and ignores
	/// sideways input.
	/// </summary>
	public void ZoomUpdate(Transform t, Vector2 delta, int direction)
	{
		float dxKey = Input.GetAxisRaw ("Horizontal");
		float dyKey = Input.GetAxisRaw ("Vertical");

		dyKey += delta.y; 

		if (t == Camera.main.transform && Camera.main.orthographic) {
			Camera.main.orthographicSize -= dyKey;
		} else {
			t.position += direction * dyKey * ZoomSpeed * transform.forward;
			t.position += direction * dxKey * ZoomSpeed * transform.right;
		}

	}

	public void PanUpdate(Transform t, Vector2 delta, int direction)
	{
		t.position -= delta.y * direction * PanSpeed.y * transform.up;
		t.position -= delta.x * direction * PanSpeed.x * transform.right;
	}

	/// <summary>
	/// Mouse X turns the yaw, and Mouse Y is subtracted from the pitch so that moving the mouse up
	/// looks up. Near 90 and 270 the pitch is held short of straight down or straight up. Example:
	/// at x=89.5, a move that would give 95 is held at 89.99.
	/// </summary>
	public void RotateUpdate(Transform t, Vector2 delta, int direction)
	{
		Vector3 tRot = t.eulerAngles;
		tRot.y += delta.x * RotateSpeed.y * direction;
		tRot.x -= delta.y * RotateSpeed.x * direction;

		// The % operator keeps the sign, so each angle ends up inside (-360, 360).
		tRot.x %= 360;
		tRot.y %= 360;
		tRot.z %= 360;


		if (t.eulerAngles.x >= 89f && t.eulerAngles.x <= 90f)
		{
			tRot.x = Mathf.Min (tRot.x, 89.99f);
		}
		if (t.eulerAngles.x >= 270f && t.eulerAngles.x <= 271f)
		{
			tRot.x = Mathf.Max (tRot.x, 270.01f);
		}
		t.rotation = Quaternion.Euler (tRot);
	}

	Vector3 TargetPosition()
	{
		return target.transform.position + targetOffset;
	}

	/// <summary>
	/// Saves the current clear flags and background colour, switches the main camera to
	/// solid-colour clearing and stores the colour as a string under the CameraBackgroundColor
	/// setting.
	/// </summary>
	public void SetBackgroundColor(Color color)
	{
		clearFlags = Camera.main.clearFlags;
		backgroundColor = Camera.main.backgroundColor;

		Camera.main.clearFlags = CameraClearFlags.SolidColor;
		Engine.setting.setSettingVal ("CameraBackgroundColor", color.ToString());
	}

	/// <summary>
	/// Expects SetBackgroundColor to have run first, since it writes back the clear flags and
	/// colour that call saved.
	/// </summary>
	public void ResetBackground()
	{
		Camera.main.clearFlags = clearFlags;
		Engine.setting.setSettingVal ("CameraBackgroundColor", backgroundColor.ToString());
    }
    #endregion

    #region Camera Movement
    /// <summary>
    /// Set false when a move starts and set true only by StopMove. A move that ends on its own
    /// leaves it false, with MovementTimeLeft at 0.
    /// </summary>
    public bool MovementStopped { get; protected set; }
    public float MovementTimeLeft { get; protected set; }

    public float Interpolant { get; protected set; }

    Coroutine ItemMovement = null;

    /// <summary>
    /// Starting a move does not stop one already running; ItemMovement then refers to the newest
    /// move only.
    /// </summary>
    public void MoveTo(Vector3 pos, Vector3 rot, float _timeToMove, MovementInterpolation interpolation = MovementInterpolation.Linear)
    {
        ItemMovement = StartCoroutine(_MoveTo(transform, pos, rot, _timeToMove, interpolation));
    }

    public void MoveTo(Transform origin, Vector3 pos, Vector3 rot, float _timeToMove, MovementInterpolation interpolation = MovementInterpolation.Linear)
    {
        ItemMovement = StartCoroutine(_MoveTo(origin, pos, rot, _timeToMove, interpolation));
    }

    public void StopMove()
    {
        if (ItemMovement != null)
            StopCoroutine(ItemMovement);

        MovementTimeLeft = 0;
        MovementStopped = true;
    }

    /// <summary>
    /// Each frame adds deltaTime/_timeToMove to t, maps t through the chosen curve and blends from
    /// the pose captured at the start to the target pose. Lerp and Slerp clamp the interpolant, so
    /// a last step that pushes t past 1 still lands exactly on the target. MovementTimeLeft can dip
    /// below zero on that step before it is set to 0.
    /// </summary>
    IEnumerator _MoveTo(Transform origin, Vector3 pos, Vector3 rot, float _timeToMove, MovementInterpolation interpolation = MovementInterpolation.Linear)
    {
        Vector3 startPos = origin.position;
        Vector3 endPos = pos;
        Quaternion startRot = origin.rotation;
        Quaternion endRot = Quaternion.Euler(rot);

        float t = 0.0f;

        MovementStopped = false;
        MovementTimeLeft = _timeToMove;

        while (t < 1.0f)
        {
            t += Time.deltaTime / _timeToMove;
            MovementTimeLeft = _timeToMove * (1 - t);

            // Select the interpolation method
            switch (interpolation)
            {
                case MovementInterpolation.Linear:
                    Interpolant = t;
                    break;
                case MovementInterpolation.Sinerp:
                    Interpolant = Mathf.Sin(t * Mathf.PI * .5f);
                    break;
                case MovementInterpolation.Coserp:
                    Interpolant = 1.0f - Mathf.Cos(t * Mathf.PI * .5f);
                    break;
                case MovementInterpolation.Exponential:
                    Interpolant = t * t;
                    break;
                case MovementInterpolation.Smoothstep:
                    // Example: t=0.25 gives 0.0625*2.5=0.15625, slower than linear at the start,
                    // and t=0.5 gives exactly 0.5.
                    Interpolant = t * t * (3f - 2f * t);
                    break;
                case MovementInterpolation.Smootherstep:
                    // Example: t=0.5 gives 0.125*(0.5*(3-15)+10)=0.125*4=0.5.
                    Interpolant = t * t * t * (t * (6f * t - 15f) + 10f);
                    break;
            }

            origin.SetPositionAndRotation(
                Vector3.Lerp(startPos, endPos, Interpolant),
                Quaternion.Slerp(startRot, endRot, Interpolant)
            );

            // Waits one frame, so the move spreads over _timeToMove seconds.
            yield return null;
        }

        MovementTimeLeft = 0;
    }

    public enum MovementInterpolation
    {
        Linear,        // Linear
        Sinerp,        // Sinerp aka Sine Ease In
        Coserp,        // Coserp aka Sine Ease Out
        Exponential,   // Exponential aka Exponential Ease In
        Smoothstep,    // Smoothstep aka Smooth Hermite Interpolation
        Smootherstep   // Smootherstep aka Smoother Hermite Interpolation
    }
    #endregion
}
