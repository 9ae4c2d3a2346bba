// Stand-in for Kinect v2 Examples with MS-SDK (InteractionManager, InteractionListenerInterface): the hand cursor, fed by the start.
using UnityEngine;

public interface InteractionListenerInterface
{
    void HandGripDetected(long userId, int userIndex, bool isRightHand, bool isHandInteracting, Vector3 handScreenPos);
    void HandReleaseDetected(long userId, int userIndex, bool isRightHand, bool isHandInteracting, Vector3 handScreenPos);
    bool HandClickDetected(long userId, int userIndex, bool isRightHand, Vector3 handScreenPos);
}

/// <summary>
/// The tracked user's primary hand. The start feeds it with FeedHand (screen position normalised
/// 0..1, and the hand's state); each frame a change to grip or release is told to every
/// InteractionListenerInterface behaviour in the scene. Interaction works only while
/// KinectManager has a sensor and a user.
/// </summary>
public class InteractionManager : MonoBehaviour
{
    public enum HandEventType { None, Grip, Release }

    static bool fed, rightHand = true;
    static Vector3 handPos;
    static HandEventType handEvent = HandEventType.None;
    // A new stage starts with no hand fed.
    static InteractionManager() => UnityStandIn.Runtime.OnReset += () => { fed = false; rightHand = true; handEvent = HandEventType.None; };

    public static InteractionManager Instance { get; private set; }

    public UnityEngine.UI.Image guiHandCursor;
    public Sprite normalHandTexture;
    // The cursor shows the grip or release sprite while a hand is tracked, else the normal one (KinectHandManager.HandTracked).
    public Sprite gripHandTexture, releaseHandTexture;
    HandEventType told = HandEventType.None;

    public static void FeedHand(bool isRightHand, Vector3 screenPos, HandEventType state)
    {
        fed = true;
        rightHand = isRightHand;
        handPos = screenPos;
        handEvent = state;
    }

    void Awake() => Instance = this;

    public bool IsInteractionInited() => KinectManager.Instance && KinectManager.Instance.GetUsersCount() > 0;
    public long GetUserID() => KinectManager.TrackedUserId;
    public bool IsLeftHandPrimary() => IsInteractionInited() && fed && !rightHand;
    public bool IsRightHandPrimary() => IsInteractionInited() && fed && rightHand;
    public Vector3 GetLeftHandScreenPos() => IsLeftHandPrimary() ? handPos : Vector3.zero;
    public Vector3 GetRightHandScreenPos() => IsRightHandPrimary() ? handPos : Vector3.zero;
    public HandEventType GetLastLeftHandEvent() => IsLeftHandPrimary() ? handEvent : HandEventType.None;
    public HandEventType GetLastRightHandEvent() => IsRightHandPrimary() ? handEvent : HandEventType.None;

    void Update()
    {
        if (guiHandCursor)
            guiHandCursor.sprite = !IsInteractionInited() || !fed ? normalHandTexture
                : handEvent == HandEventType.Grip ? gripHandTexture : releaseHandTexture;
        if (!IsInteractionInited() || !fed || handEvent == told)
            return;
        told = handEvent;
        foreach (var b in FindObjectsOfType<MonoBehaviour>())
        {
            if (!(b is InteractionListenerInterface listener))
                continue;
            if (handEvent == HandEventType.Grip)
                listener.HandGripDetected(GetUserID(), 0, rightHand, true, handPos);
            else if (handEvent == HandEventType.Release)
                listener.HandReleaseDetected(GetUserID(), 0, rightHand, true, handPos);
        }
    }
}
