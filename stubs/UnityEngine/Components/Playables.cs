// Stand-in for Unity's UnityEngine.Playables.PlayableDirector and UnityEngine.Timeline.TimelineAsset (engine core): time advances while playing.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }
    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public interface IPlayableAsset { double duration { get; } }
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : Behaviour
    {
        public event Action<PlayableDirector> played, paused, stopped;
        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public double time { get; set; }
        public double initialTime { get; set; }
        public double duration => playableAsset?.duration ?? 0;

        void Awake() { if (playOnAwake && playableAsset != null) Play(); }
        void OnDisable() { if (state == PlayState.Playing) Stop(); }
        void Update()
        {
            if (state != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual) return;
            time += timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (time < duration) return;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop: time = duration > 0 ? time % duration : 0; break;
                case DirectorWrapMode.Hold: time = duration; break;
                default: Stop(); break;
            }
        }
        public void Play() { state = PlayState.Playing; played?.Invoke(this); }
        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
        public void Pause() { state = PlayState.Paused; paused?.Invoke(this); }
        public void Resume() { state = PlayState.Playing; }
        public void Stop() { state = PlayState.Paused; time = initialTime; stopped?.Invoke(this); }
        /// <summary>
        /// Does nothing, whereas Unity evaluates the playable graph at the current time.
        /// </summary>
        public void Evaluate() { }
        /// <summary>
        /// Does nothing, whereas Unity rebuilds the playable graph from the asset.
        /// </summary>
        public void RebuildGraph() { }
    }
}

namespace UnityEngine.Timeline
{
    public class TimelineAsset : Playables.PlayableAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }
        [Serializable]
        public struct EditorSettings
        {
            public double frameRate { get; set; }
            public double fps { get => frameRate; set => frameRate = value; }
        }
        public EditorSettings editorSettings { get; set; } = new EditorSettings { frameRate = 60 };
        public DurationMode durationMode { get; set; } = DurationMode.FixedLength;
        public double fixedDuration { get; set; }
        /// <summary>
        /// Always the fixed length, whatever durationMode says, whereas Unity uses the end of the
        /// last clip when the mode is BasedOnClips.
        /// </summary>
        public override double duration => fixedDuration;
    }
}
