// Stand-in for Unity's Animator, AnimationClip and RuntimeAnimatorController (engine core): a normalized time that advances a frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
        public bool legacy { get; set; }
        public bool empty => length <= 0f;
        public Bounds localBounds { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;
        internal int m_Hash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => m_Loop;
        public int fullPathHash => m_Hash;
        public int shortNameHash => m_Hash;
        public int tagHash => 0;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
        public bool IsTag(string tag) => false;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        float m_NormalizedTime;
        int m_State;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isInitialized => runtimeAnimatorController != null;
        public int layerCount => 1;
        public float playbackTime { get; set; }

        /// <summary>
        /// A sum that multiplies by 31 per character, so the values need not match Unity's hashes
        /// for the same names.
        /// </summary>
        public static int StringToHash(string name) { unchecked { int h = 0; foreach (char c in name ?? "") h = h * 31 + c; return h; } }

        /// <summary>
        /// There is no state machine: time always follows the controller's first clip, and Play
        /// only changes the reported state hash.
        /// </summary>
        AnimationClip Clip => runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Length > 0 ? runtimeAnimatorController.animationClips[0] : null;

        // The state plays at speed times the "Speed" parameter when the controller has one.
        void Update()
        {
            var clip = Clip;
            if (clip == null || clip.length <= 0f) return;
            float mult = m_Floats.TryGetValue(StringToHash("Speed"), out var s) ? s : 1f;
            m_NormalizedTime += Time.deltaTime * speed * mult / clip.length;
        }
        public void Update(float deltaTime)
        {
            var clip = Clip;
            if (clip != null && clip.length > 0f) m_NormalizedTime += deltaTime * speed / clip.length;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = Clip;
            return new AnimatorStateInfo { m_NormalizedTime = m_NormalizedTime, m_Length = clip?.length ?? 0f, m_Speed = speed, m_Loop = clip != null && clip.isLooping, m_Hash = m_State };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash != 0) m_State = stateNameHash;
            if (!float.IsNegativeInfinity(normalizedTime)) m_NormalizedTime = normalizedTime;
        }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) { m_State = StringToHash(stateName); m_NormalizedTime = Clip != null && Clip.length > 0 ? fixedTime / Clip.length : 0f; }
        /// <summary>
        /// There is no blending: the new state starts at once, and transitionDuration is ignored.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);

        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
        public int GetInteger(string name) => m_Ints.TryGetValue(StringToHash(name), out var v) ? v : 0;
        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(StringToHash(name), out var v) && v;
        /// <summary>
        /// No transition consumes a trigger, so it stays set until ResetTrigger.
        /// </summary>
        public void SetTrigger(string name) => m_Bools[StringToHash(name)] = true;
        public void ResetTrigger(string name) => m_Bools.Remove(StringToHash(name));
        public void Rebind() { m_NormalizedTime = 0f; }
    }
}

namespace UnityEngine
{
    // The legacy Animation component: plays its default clip; time is not sampled.
    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, even after a clip that does not loop would end in
        /// Unity.
        /// </summary>
        public bool Play() { isPlaying = clip != null; return isPlaying; }
        public void Stop() { isPlaying = false; }
    }
}
