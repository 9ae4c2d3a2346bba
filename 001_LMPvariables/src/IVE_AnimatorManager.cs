/*
 * Plays a chain of animation groups one after another, forwards or backwards, over three kinds of
 * player: Animator, PlayableDirector and MeshSequencePlayer. In Start, IVE_AnimatorManager turns
 * the configured AnimatorSequence into IVE_AnimatorList groups. If none of them has members, it
 * builds one group from every player found under its transform. It also adds up each group's
 * longest member into duration. The playback coroutines walk the groups by IndexPlaying: they
 * start every member of a group and wait until each has stopped playing before moving on.
 * IVE_Animator puts one player behind a shared normalized-time interface, and its Update copies
 * state into public fields each frame.
 */
using UnityEngine;
using VertexAnimationTools_30;
using System.Collections;
using System.Collections.Generic;

public class IVE_AnimatorManager : MonoBehaviour {
	[SerializeField]
	public List<AnimatorList> AnimatorSequence = new List<AnimatorList>();
	public List<IVE_AnimatorList> IVE_Sequence = new List<IVE_AnimatorList>();

	/// <summary>
	/// -1 means no group is active. CanPlay rejects any index outside 0..Count-1, so the coroutines
	/// do nothing until PlayForward, PlayBackward or ChangeDirection sets it.
	/// </summary>
	public int IndexPlaying = -1;


	private void Start() {
		for(int i = 0; i < AnimatorSequence.Count; i++) {
			IVE_AnimatorList sequence = new IVE_AnimatorList();
			for(int j = 0; j < AnimatorSequence[i].list.Count; j++) {
				sequence.list.Add(new IVE_Animator(AnimatorSequence[i].list[j]));
			}
			// Configured groups with no entries are dropped, so a sequence made only of empty
			// lists falls through to the automatic search below.
			if(sequence.list.Count > 0)
				IVE_Sequence.Add(sequence);
		}

		// The fallback group holds every player on this object and its children, and all of them
		// start together.
		if(IVE_Sequence.Count == 0) {
			IVE_AnimatorList sequence = new IVE_AnimatorList();
			foreach(Animator anim in transform.GetComponentsInChildren<Animator>()) {
				sequence.list.Add(new IVE_Animator(anim));
			}
			foreach(var pd in transform.GetComponentsInChildren<UnityEngine.Playables.PlayableDirector>()) {
				sequence.list.Add(new IVE_Animator(pd));
			}
			foreach(var psb in transform.GetComponentsInChildren<MeshSequencePlayer>()) {
				sequence.list.Add(new IVE_Animator(psb));
			}
			IVE_Sequence.Add(sequence);
		}

		// A group lasts as long as its longest member, and the total is the sum over groups. For
		// example, groups of {2s, 3s} and {1s} give 3 + 1 = 4.
		foreach(IVE_AnimatorList sequence in IVE_Sequence) {
			float duration = 0;
			foreach(IVE_Animator anim in sequence.list) {
				if(anim.duration > duration) {
					duration = anim.duration;
				}
			}
			sequence.duration = duration;
			this.duration += sequence.duration;
		}
	}

	public void Reset() {
		Stop();
		foreach(IVE_AnimatorList sequence in IVE_Sequence) {
			foreach(IVE_Animator anim in sequence.list) {
				anim.Reset();
			}
		}
		IndexPlaying = -1;
	}

	public void PlayAnimation(AnimationPlayMode mode) {
		switch(mode) {
			case AnimationPlayMode.FORWARD: PlayForward(); break;
			case AnimationPlayMode.BACKWARD: PlayBackward(); break;
			case AnimationPlayMode.CHANGE: ChangeDirection(); break;
			case AnimationPlayMode.STOP: Stop(); break;
		}
	}

	public float duration = 0;

	public void PlayForward() {
		StopAllCoroutines();
		IndexPlaying = 0;
		StartCoroutine(PlayForwardCoroutine());
	}

	public void PlayBackward() {
		StopAllCoroutines();
		IndexPlaying = IVE_Sequence.Count-1;
		StartCoroutine(PlayBackwardCoroutine());
	}

	/// <summary>
	/// With no group active, a direction change starts from the first group; otherwise the current
	/// group reverses in place.
	/// </summary>
	public void ChangeDirection() {
		if(IndexPlaying < 0) {
			PlayForward();
		} else {
			StopAllCoroutines();
			StartCoroutine(ChangeDirectionCoroutine());
		}
	}

	public void Stop() {
		foreach(IVE_AnimatorList sequence in IVE_Sequence) {
			foreach(IVE_Animator anim in sequence.list) {
				anim.Stop();
			}
		}
		StopAllCoroutines();
		IndexPlaying = -1;
	}

	/// <summary>
	/// Returns true only when every member of every group loops, and also returns true when there
	/// are no members at all.
	/// </summary>
	public bool HasLoop() {
		foreach(IVE_AnimatorList sequence in IVE_Sequence) {
			foreach(IVE_Animator anim in sequence.list) {
				if(anim.HasLoop() == false)
					return false;
			}
		}
		return true;
	}

	public IEnumerator PlayForwardCoroutine() {
		if(CanPlay() == false)
			yield break;
		else {
			// Stops every group from the start index on and rewinds its non-looping members to 0,
			// so later groups wait at their first frame.
			int index = IndexPlaying;
			for(int i = index; i < IVE_Sequence.Count; i++) {
				foreach(IVE_Animator anim in IVE_Sequence[i].list) {
					anim.Stop();
					if(anim.HasLoop() == false)
						anim.SetNormalizedTime(0f);
				}
			}

			for(int i = index; i < IVE_Sequence.Count; i++) {
				IndexPlaying = i;
				foreach(IVE_Animator anim in IVE_Sequence[i].list) {
					anim.PlayForward();
				}
				yield return null;
				if(CanPlay() == false)
					break;
				foreach(IVE_Animator anim in IVE_Sequence[i].list) {
					// Waits on each member in turn, so the group ends when its slowest member
					// does. A looping member's IsPlaying stays true until Stop, which holds the
					// walk at this group.
					yield return new WaitWhile(() => { return anim.IsPlaying(); });
				}
			}
		}
	}

	public IEnumerator PlayBackwardCoroutine() {
		if (CanPlay() == false)
			yield break;
		else {
			int index = IndexPlaying;
			// Stops groups 0..index and puts their non-looping members at their end, ready to run
			// backwards.
			for(int i = 0; i <= index; i++) {
				foreach(IVE_Animator anim in IVE_Sequence[i].list) {
					anim.Stop();
					if(anim.HasLoop() == false)
						anim.SetNormalizedTime(1f);
				}
			}

			for(int i = index; i >= 0; i--) {
				IndexPlaying = i;
				foreach(IVE_Animator anim in IVE_Sequence[i].list) {
					anim.PlayBackward();
				}
				yield return null;
				if(CanPlay() == false)
					break;
				foreach(IVE_Animator anim in IVE_Sequence[i].list) {
					yield return new WaitWhile(() => { return anim.IsPlaying(); });
				}
			}
		}
	}

	private IEnumerator ChangeDirectionCoroutine() {
		if(CanPlay() == false)
			yield break;
		// Only the current group is reversed; the groups on either side are left alone.
		foreach(IVE_Animator anim in IVE_Sequence[IndexPlaying].list) {
			anim.ChangeDirection();
		}
		yield return null;
		if(CanPlay() == false)
			yield break;
		foreach(IVE_Animator anim in IVE_Sequence[IndexPlaying].list) {
			yield return new WaitWhile(() => { return anim.IsPlaying(); });
		}
		if(CanPlay() == false)
			yield break;
		// The first member's direction picks the next step. A negative Speed continues to lower
		// groups, and anything else continues to higher ones. Directors and mesh players always
		// report 1. An index that goes past either end makes the new coroutine's CanPlay fail at
		// once.
		if(IVE_Sequence[IndexPlaying].list[0].Direction() < 0) {
			IndexPlaying--;
			StartCoroutine(PlayBackwardCoroutine());
		} else {
			IndexPlaying++;
			StartCoroutine(PlayForwardCoroutine());
		}
	}

	/// <summary>
	/// Seeks to an absolute time across the groups. With group durations 3 and 1 and time 3.5,
	/// group 0 gets t=3.5, then _time=3; group 1 gets t=0.5, then _time=4, and it returns with
	/// IndexPlaying=1. A time of 0 leaves everything reset with IndexPlaying at -1.
	/// </summary>
	public void SetTime(float time) {
		Reset();
		if(Mathf.Approximately(time, 0f))
			return;

		float _time = 0;

		for(int i = 0; i < IVE_Sequence.Count; i++) {
			IndexPlaying = i;
			foreach(IVE_Animator anim in IVE_Sequence[i].list) {
				float t = time - _time;
				if(anim.HasLoop() == true) {
					t %= anim.duration;
				}
				// Reactivation is needed because Reset, through Stop, deactivated the director and
				// mesh player objects.
				anim.SetActive(true);
				anim.SetTime(t);
				anim.Update();
			}
			_time += IVE_Sequence[i].duration;
			if(time < _time) {
				return;
			}
		}
	}

	private bool CanPlay() {
		if(IVE_Sequence.Count == 0)
			return false;
		if(IndexPlaying < 0 || IndexPlaying >= IVE_Sequence.Count)
			return false;
		return true;
	}

	/// <summary>
	/// Refreshes every wrapper's public state fields each frame.
	/// </summary>
	private void Update() {
		foreach(IVE_AnimatorList sequence in IVE_Sequence) {
			foreach(IVE_Animator anim in sequence.list) {
				anim.Update();
			}
		}
	}
}

[System.Serializable]
public class IVE_Animator {
	public string name;

	private Animator m_Animator;
	private UnityEngine.Playables.PlayableDirector m_PD;
	private MeshSequencePlayer m_MSP;
	/// <summary>
	/// Keeps the mesh player's own mode, because Stop overwrites PlaybackMode with Inactive and
	/// Play restores it from here.
	/// </summary>
	private AutoPlaybackTypeEnum mpsType = AutoPlaybackTypeEnum.Inactive;

	public float NormalizedTime;
	public bool Playing;

	/// <summary>
	/// Only looping players use this flag for IsPlaying. Play sets it and Stop clears it.
	/// </summary>
	private bool playing = false;

	/// <summary>
	/// Normalized bounds of the part of the clip that is played; the default covers the whole clip.
	/// </summary>
	public float startTime = 0f;
	public float endTime = 1f;
	public int frames;
	public float fps;
	public float duration;
	public int currentFrame;

	public IVE_Animator(Animator animator) {
		name = animator.name;

		m_Animator = animator;
		duration = animator.runtimeAnimatorController.animationClips[0].length;
		fps = animator.runtimeAnimatorController.animationClips[0].frameRate;
		frames = (int)(fps * duration);

		Reset();
	}

	public IVE_Animator(UnityEngine.Playables.PlayableDirector pd) {
		name = pd.name;

		m_PD = pd;
		duration = (float)pd.duration;
		var timeline = pd.playableAsset as UnityEngine.Timeline.TimelineAsset;
		fps = (float)timeline.editorSettings.frameRate;
		frames = (int)(duration * fps);

		Reset();
	}

	public IVE_Animator(MeshSequencePlayer psb) {
		name = psb.name;

		m_MSP = psb;
		mpsType = psb.PlaybackMode;
		frames = psb.meshSequence.FramesCount;
		duration = psb.Length;
		fps = frames / duration;

		Reset();
	}

	public IVE_Animator(AnimatorState animatorState) {
		name = animatorState.anim.name;

		m_Animator = animatorState.anim;
		if(animatorState.totalFrames > 0) {
			// With totalFrames 100, startFrame 20 and endFrame 60, startTime is 0.2, endTime is
			// 0.6, frames is 40, and duration is the clip length times 0.4.
			startTime = 1f / animatorState.totalFrames * animatorState.startFrame;
			endTime = 1f / animatorState.totalFrames * animatorState.endFrame;
			frames = animatorState.endFrame - animatorState.startFrame;
			fps = animatorState.anim.runtimeAnimatorController.animationClips[0].frameRate;
			duration = animatorState.anim.runtimeAnimatorController.animationClips[0].length * (endTime - startTime);
		} else {
			duration = animatorState.anim.runtimeAnimatorController.animationClips[0].length;
			fps = animatorState.anim.runtimeAnimatorController.animationClips[0].frameRate;
			frames = (int)(fps * duration);
		}

		Reset();
	}

	public void Reset() {
		Stop();
		SetNormalizedTime(0);
	}

	public void PlayForward() {
		if(HasLoop() == false) {
			SetNormalizedTime(startTime);
		}
		if(m_Animator != null) {
			// The sign of the Animator's "Speed" parameter gives the direction, and Direction
			// reads it back.
			m_Animator.SetFloat("Speed", 1f);
		}
		Play();
	}

	public void PlayBackward() {
		if(HasLoop() == false) {
			SetNormalizedTime(endTime);
		}
		if(m_Animator != null) {
			m_Animator.SetFloat("Speed", -1f);
		}
		Play();
	}

	public void ChangeDirection() {
		if(HasLoop() == false) {
			// Clamps the time into the played range so that IsPlaying reports true again after the
			// reversal.
			if(GetNormalizedTime() > endTime) {
				SetNormalizedTime(endTime);
			}
			if(GetNormalizedTime() < startTime) {
				SetNormalizedTime(startTime);
			}
		}
		if(m_Animator != null) {
			m_Animator.SetFloat("Speed", -Direction());
		}
		if(IsPlaying() == false) {
			Play();
		}
	}

	/// <summary>
	/// Only an Animator can report a reversed direction; the other kinds always give 1.
	/// </summary>
	public float Direction() {
		if(m_Animator != null) {
			return m_Animator.GetFloat("Speed");
		}
		return 1f;
	}

	public void Stop() {
		if(m_Animator != null) {
			// Freezes an Animator by setting its speed to 0; directors and mesh players are
			// stopped by deactivating their objects.
			m_Animator.speed = 0f;
			m_Animator.SetFloat("Speed", 0f);
		}
		if(m_MSP != null) {
			m_MSP.PlaybackMode = AutoPlaybackTypeEnum.Inactive;
			m_MSP.gameObject.SetActive(false);
		}
		if(m_PD != null) {
			m_PD.Stop();
			m_PD.gameObject.SetActive(false);
		}
		playing = false;
	}

	public void SetActive(bool mode) {
		if(m_MSP != null) {
			m_MSP.gameObject.SetActive(mode);
		}
		if(m_PD != null) {
			m_PD.gameObject.SetActive(mode);
		}
	}

	public bool IsPlaying() {
		if(HasLoop() == true)
			return playing;
		float time = GetNormalizedTime();
		// A non-looping player counts as playing while its time lies in [startTime, endTime), so
		// it stops counting once it reaches endTime or drops below startTime.
		return time >= startTime && time < endTime;
	}

	private void Play() {
		if(m_Animator != null) {
			m_Animator.speed = 1f;
		}
		if(m_PD != null) {
			m_PD.gameObject.SetActive(true);
			m_PD.Play();
		}
		if(m_MSP != null) {
			m_MSP.gameObject.SetActive(true);
			m_MSP.PlaybackMode = mpsType;
		}
		playing = true;
	}

	public void SetNormalizedTime(float time) {
		if(m_Animator != null) {
			// Jumps the current state on layer 0 to the given normalized time.
			m_Animator.Play(0, -1, time);
		}
		if(m_MSP != null) {
			m_MSP.NormalizedTime = time;
		}
		if(m_PD != null) {
			m_PD.time = time * m_PD.duration;
		}
	}

	public void SetTime(float time) {
		// Maps seconds into the played range. With duration 2, range 0.2 to 0.6 and time 1, 0.5
		// becomes 0.4.
		float normalized = time / duration;
		normalized = normalized * (endTime - startTime) + startTime;
		SetNormalizedTime(normalized);
	}

	public void SetFrame(int frame) {
	}

	public float GetNormalizedTime() {
		if(m_Animator != null) {
			return m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}
		if(m_MSP != null) {
			return m_MSP.NormalizedTime;
		}
		if(m_PD != null) {
			// Returns the director time as a fraction of its duration, like the normalized values
			// of the other two kinds.
			return (float)(m_PD.time / m_PD.duration);
		}
		return 0f;
	}

	public bool HasLoop() {
		if(m_Animator != null) {
			return m_Animator.GetCurrentAnimatorStateInfo(0).loop;
		}
		if(m_PD != null) {
			return m_PD.extrapolationMode == UnityEngine.Playables.DirectorWrapMode.Loop;
		}
		if(m_MSP != null) {
			return mpsType == AutoPlaybackTypeEnum.Loop || mpsType == AutoPlaybackTypeEnum.PingPong;
		}
		return false;
	}

	public void Update() {
		Playing = IsPlaying();
		NormalizedTime = GetNormalizedTime();
		// Inverts SetTime: a NormalizedTime of 0.4 in that range gives 0.5, and with duration 2
		// and fps 30 that makes frame 30.
		float normalized = (NormalizedTime - startTime) / (endTime - startTime);
		currentFrame = (int)(normalized * duration * fps);
    }
}
