using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How IVE_AnimatorManager.PlayAnimation moves through the steps.
/// </summary>
public enum AnimationPlayMode { FORWARD, BACKWARD, CHANGE, STOP, RESET }

/// <summary>
/// An Animator, with the frame window of its clip to play (totalFrames 0 plays the whole clip).
/// </summary>
[Serializable]
public class AnimatorState
{
    public Animator anim;
    public int totalFrames;
    public int startFrame;
    public int endFrame;
}

/// <summary>
/// One step of an IVE_AnimatorManager as set in the inspector: animators that start together.
/// </summary>
[Serializable]
public class AnimatorList
{
    public List<AnimatorState> list = new List<AnimatorState>();
}

/// <summary>
/// One step as played: its animators and its length (that of the longest).
/// </summary>
public class IVE_AnimatorList
{
    public List<IVE_Animator> list = new List<IVE_Animator>();
    public float duration;
}
