// Stand-in for Unity's UnityEngine.Video (engine core): VideoPlayer holds its values, reads an MP4's length and size, prepares on the next frame and keeps time.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoTimeReference { Freerun, InternalTime, ExternalTime }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; set; }
        public double length { get; set; }
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30;
        public uint width { get; set; }
        public uint height { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted, started, loopPointReached, seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        string m_Url;
        VideoClip m_Clip;
        int m_PrepareFrame = -1;
        bool m_PlayWhenPrepared;
        double m_Time;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get => m_Url; set { m_Url = value; source = VideoSource.Url; Unprepare(); } }
        public VideoClip clip { get => m_Clip; set { m_Clip = value; source = VideoSource.VideoClip; Unprepare(); } }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public Renderer targetMaterialRenderer { get; set; }
        public string targetMaterialProperty { get; set; } = "_MainTex";
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public float targetCameraAlpha { get; set; } = 1f;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoTimeReference timeReference { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => isPrepared && !isPlaying;
        public bool canSetTime => true;
        public double length { get; private set; }
        public double frameRate { get; private set; }
        public ulong frameCount { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public Texture texture { get; private set; }
        /// <summary>
        /// Seeking completes at once and fires seekCompleted inside the setter. In Unity a seek
        /// finishes later and the event comes afterwards.
        /// </summary>
        public double time { get => m_Time; set { m_Time = Math.Max(0, value); seekCompleted?.Invoke(this); } }
        public long frame { get => (long)(m_Time * frameRate); set => time = frameRate > 0 ? value / frameRate : 0; }
        /// <summary>
        /// This is always 1 here. Unity reports the number of audio tracks in the source.
        /// </summary>
        public ushort audioTrackCount => 1;
        public ushort controlledAudioTrackCount { get; set; } = 1;
        readonly bool[] m_Mute = new bool[8];
        readonly float[] m_Volume = { 1, 1, 1, 1, 1, 1, 1, 1 };
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_Mute[trackIndex] = mute;
        public bool GetDirectAudioMute(ushort trackIndex) => m_Mute[trackIndex];
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_Volume[trackIndex] = volume;
        public float GetDirectAudioVolume(ushort trackIndex) => m_Volume[trackIndex];
        /// <summary>
        /// Both methods are empty and no audio is routed or played, unlike Unity.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        void Unprepare() { isPrepared = false; isPlaying = false; m_PrepareFrame = -1; m_Time = 0; }

        // Preparing takes a frame; a player on an inactive object does not prepare.
        public void Prepare()
        {
            if (isPrepared || m_PrepareFrame >= 0 || !gameObject.activeInHierarchy) return;
            m_PrepareFrame = Runtime.FrameCount;
        }
        public void Play()
        {
            if (isPrepared) { Begin(); return; }
            m_PlayWhenPrepared = true;
            Prepare();
        }
        void Begin()
        {
            bool was = isPlaying;
            isPlaying = true;
            if (!was) started?.Invoke(this);
        }
        public void Pause() { if (!isPrepared) Prepare(); isPlaying = false; }
        public void Stop() { isPlaying = false; isPrepared = false; m_PrepareFrame = -1; m_PlayWhenPrepared = false; m_Time = 0; }
        public void StepForward() { if (frameRate > 0) m_Time += 1 / frameRate; }

        void Awake() { if (playOnAwake && (m_Url != null || m_Clip != null)) Play(); }
        void OnDisable() => Stop();

        void Update()
        {
            if (m_PrepareFrame >= 0 && Runtime.FrameCount > m_PrepareFrame) FinishPrepare();
            if (!isPlaying) return;
            m_Time += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
            if (length > 0 && m_Time >= length)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) m_Time %= length; else { m_Time = length; isPlaying = false; }
            }
        }

        void FinishPrepare()
        {
            m_PrepareFrame = -1;
            string error = null;
            if (source == VideoSource.VideoClip)
            {
                if (m_Clip == null) error = "No video clip set";
                else { length = m_Clip.length; frameRate = m_Clip.frameRate; width = m_Clip.width; height = m_Clip.height; }
            }
            else
            {
                string path = m_Url ?? "";
                if (Uri.TryCreate(path, UriKind.Absolute, out var u) && u.IsFile) path = u.LocalPath;
                bool remote = path.StartsWith("http://") || path.StartsWith("https://") || path.StartsWith("rtsp://");
                if (!remote && !File.Exists(path)) error = "Cannot read file.";
                else
                {
                    // URL sources always get 30 frames per second here. Only a local file's MP4
                    // header supplies length and size, and remote addresses are never read. Unity
                    // takes these values from the actual media.
                    frameRate = 30;
                    if (!remote && Mp4Info.Read(path, out var len, out var w, out var h)) { length = len; width = w; height = h; }
                }
            }
            if (error != null)
            {
                m_PlayWhenPrepared = false;
                errorReceived?.Invoke(this, error);
                if (errorReceived == null) Debug.LogError("VideoPlayer: " + error);
                return;
            }
            frameCount = (ulong)(length * frameRate);
            // This texture is never written to, so it stays blank. Unity fills it with decoded
            // frames.
            texture = targetTexture != null ? (Texture)targetTexture : new RenderTexture((int)Math.Max(1, width), (int)Math.Max(1, height), 0);
            isPrepared = true;
            prepareCompleted?.Invoke(this);
            if (m_PlayWhenPrepared) { m_PlayWhenPrepared = false; Begin(); }
        }
    }

    // Duration and picture size from an MP4/MOV file's moov box (mvhd and tkhd).
    static class Mp4Info
    {
        internal static bool Read(string path, out double length, out uint width, out uint height)
        {
            length = 0; width = height = 0;
            try
            {
                using var f = File.OpenRead(path);
                var r = new BinaryReader(f);
                double len = 0; uint w = 0, h = 0;
                bool found = Walk(r, 0, f.Length, ref len, ref w, ref h);
                length = len; width = w; height = h;
                return found;
            }
            catch (Exception) { return false; }
        }
        static uint U32(BinaryReader r) { var b = r.ReadBytes(4); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
        static ulong U64(BinaryReader r) => (ulong)U32(r) << 32 | U32(r);
        static bool Walk(BinaryReader r, long start, long end, ref double len, ref uint w, ref uint h)
        {
            bool found = false;
            long pos = start;
            while (pos + 8 <= end)
            {
                r.BaseStream.Position = pos;
                ulong size = U32(r);
                string type = new string(r.ReadChars(4));
                long header = 8;
                if (size == 1) { size = U64(r); header = 16; }
                else if (size == 0) size = (ulong)(end - pos);
                if (size < (ulong)header) break;
                long body = pos + header, next = pos + (long)size;
                if (type == "moov" || type == "trak") found |= Walk(r, body, next, ref len, ref w, ref h);
                else if (type == "mvhd")
                {
                    r.BaseStream.Position = body;
                    int version = r.ReadByte(); r.ReadBytes(3);
                    if (version == 1) { U64(r); U64(r); uint scale = U32(r); ulong dur = U64(r); len = scale > 0 ? (double)dur / scale : 0; }
                    else { U32(r); U32(r); uint scale = U32(r); uint dur = U32(r); len = scale > 0 ? (double)dur / scale : 0; }
                    found = true;
                }
                else if (type == "tkhd" && w == 0)
                {
                    r.BaseStream.Position = next - 8;
                    uint tw = U32(r) >> 16, th = U32(r) >> 16;
                    if (tw > 0 && th > 0) { w = tw; h = th; }
                }
                pos = next;
            }
            return found;
        }
    }
}
