using System;
using UnityEngine;

/// <summary>
/// Gesture commands of the performer tracked in the green box. Enabled switches the commands, FlipSwipeLR
/// swaps the meaning of a left and a right swipe, Hand switches the tracked hand (its KinectHandManager),
/// toolSnap is the tool that follows the hand, and SetAction (from IVE_Gesture) picks what that tool does.
/// </summary>
public class IVE_GestureGreenBox : IVE_Gesture
{
    [Serializable]
    public class HandControl
    {
        public KinectHandManager Manager;
        private bool enabled;

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                if (Manager) Manager.enabled = value;
            }
        }
    }

    public static IVE_GestureGreenBox Instance { get; protected set; }

    public Transform toolSnap;
    public HandControl Hand = new HandControl();
    public bool Enabled;
    public bool FlipSwipeLR;

    private void Awake()
    {
        Instance = this;
    }
}
