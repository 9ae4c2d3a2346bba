/*
 * Reads the primary hand each frame from the InteractionManager singleton, updates its on-screen
 * cursor, and filters grip events by how fast the hand moves. LateUpdate takes the primary hand's
 * last event and measures how far its normalized screen position moved since the previous frame.
 * It hides the cursor when no hand is tracked and drops a grip made while moving faster than
 * MaxVelocity. As a listener, an accepted grip raises MaxVelocity to 1 so the held grip is not
 * dropped as the hand moves, and a release puts back the earlier limit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class KinectHandManager : MonoBehaviour, InteractionListenerInterface
{
	/// <summary>
	/// Reset to None at the start of each LateUpdate, then set from the primary hand; a rejected
	/// grip is set back to None.
	/// </summary>
	protected InteractionManager.HandEventType lastHandEvent = InteractionManager.HandEventType.None;
	protected Vector3 spacePos = Vector3.zero;

    RectTransform iconRect;

	/// <summary>
	/// Largest change of the normalized hand position that still counts as a grip. Example: 0.01
	/// along x alone means 1% of the screen width.
	/// </summary>
	[Range(0.001f, 1f)]	public float MaxVelocity = 0.01f;

    Vector3 screenNormalPos = Vector3.zero;

    float velocity = 0f;
    /// <summary>
    /// Limit saved before a grip lifts MaxVelocity to 1, and restored on release.
    /// </summary>
    float lastMaxVelocity = 0f;

    void Start()
    {
        iconRect = InteractionManager.Instance.guiHandCursor.GetComponent<RectTransform>();
        lastMaxVelocity = MaxVelocity;
    }

    protected void LateUpdate()
    {
        lastHandEvent = InteractionManager.HandEventType.None;
        if (InteractionManager.Instance == null || !InteractionManager.Instance.IsInteractionInited())
            return;

        Vector3 previous = screenNormalPos;

        if (InteractionManager.Instance.IsLeftHandPrimary())
        {
            // Mirrors the cursor horizontally for the left hand and scales it with screen width,
            // giving scale 1 at 1920 pixels and 0.5 at 960.
            iconRect.localScale = new Vector3(-1f, 1f, 1f) * Screen.width/1920f;
            screenNormalPos = InteractionManager.Instance.GetLeftHandScreenPos();
            lastHandEvent = InteractionManager.Instance.GetLastLeftHandEvent();
        }
        // Checked after the left-hand branch, so if both hands report as primary, the right hand's
        // values win.
        if (InteractionManager.Instance.IsRightHandPrimary())
        {
            iconRect.localScale = Vector3.one * Screen.width / 1920f;
            screenNormalPos = InteractionManager.Instance.GetRightHandScreenPos();
            lastHandEvent = InteractionManager.Instance.GetLastRightHandEvent();
        }

        velocity = (screenNormalPos - previous).magnitude;
        spacePos = Vector3.Scale(screenNormalPos, new Vector3(Screen.width, Screen.height, -Screen.height));


        if (!HandTracked())
		{
			InteractionManager.Instance.guiHandCursor.color = new Color(1f, 1f, 1f, 0f);
			return;
		}

		if (lastHandEvent == InteractionManager.HandEventType.Release)
		{
			InteractionManager.Instance.guiHandCursor.color = Color.green;
		}
		else if (lastHandEvent == InteractionManager.HandEventType.Grip)
		{
			if (ValidateGrip())
			{
				InteractionManager.Instance.guiHandCursor.color = Color.red;
			}
			else
			{
				InteractionManager.Instance.guiHandCursor.color = Color.green;
				lastHandEvent = InteractionManager.HandEventType.None;
			}
		}

    }

    protected bool ValidateGrip()
    {
        if (velocity > MaxVelocity)
            return false;
        else
            return true;
    }

    public bool HandTracked()
	{
		// A hand counts as tracked whenever the cursor shows any sprite other than
		// normalHandTexture.
		return (InteractionManager.Instance.guiHandCursor.sprite != InteractionManager.Instance.normalHandTexture);
	}

	public void HandGripDetected(long userId, int userIndex, bool isRightHand, bool isHandInteracting, Vector3 handScreenPos)
	{
		lastHandEvent = InteractionManager.HandEventType.None;

		if (!isHandInteracting || !InteractionManager.Instance)
			return;
		if(userId != InteractionManager.Instance.GetUserID())
			return;

		// Distance from the position stored in the last LateUpdate to the grip position.
		velocity = (screenNormalPos - handScreenPos).magnitude;

		if (ValidateGrip())
		{
			// This check keeps a raised limit of 1 from overwriting the saved limit when two grips
			// arrive before a release.
			if (MaxVelocity < 1f)
				lastMaxVelocity = MaxVelocity;
            MaxVelocity = 1f;

            lastHandEvent = InteractionManager.HandEventType.Grip;
		}

	}

	public void HandReleaseDetected(long userId, int userIndex, bool isRightHand, bool isHandInteracting, Vector3 handScreenPos)
	{
        if (!isHandInteracting || !InteractionManager.Instance)
            return;
        if (userId != InteractionManager.Instance.GetUserID())
            return;

        MaxVelocity = lastMaxVelocity;
    }

	/// <summary>
	/// Returns true for any click from the user that InteractionManager tracks, and false when
	/// there is no manager.
	/// </summary>
	public bool HandClickDetected(long userId, int userIndex, bool isRightHand, Vector3 handScreenPos)
	{
		if(!InteractionManager.Instance)
			return false;
		if(userId != InteractionManager.Instance.GetUserID())
			return false;

		return true;
	}


	private void DebugWrite(string _event, bool isRightHand, Vector3 handScreenPos)
	{
		string sCursor = string.Format("{0} {1} detected; Pos: {2}", (!isRightHand ? "Left" : "Right"), _event, handScreenPos);
		Debug.Log (sCursor);
	}

}
