// Stand-in for Unity's audio and capture devices (engine core): AudioSource/AudioClip hold values and keep time; a microphone only when the start plugs one in, no webcam.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool preloadAudioData => true;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        public bool GetData(float[] data, int offsetSamples) { Array.Copy(m_Data, Math.Min(offsetSamples * channels, m_Data.Length), data, 0, Math.Min(data.Length, Math.Max(0, m_Data.Length - offsetSamples * channels))); return true; }
        public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, m_Data, offsetSamples * channels, Math.Min(data.Length, m_Data.Length - offsetSamples * channels)); return true; }

        // A clip from file bytes: a WAV header gives its length; other formats are kept with no length.
        internal static AudioClip FromBytes(string name, byte[] b, AudioType type)
        {
            var clip = new AudioClip { name = name };
            if (b.Length >= 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE")
            {
                int bits = 16;
                for (int i = 12; i + 8 <= b.Length;)
                {
                    string id = Encoding.ASCII.GetString(b, i, 4);
                    int size = BitConverter.ToInt32(b, i + 4);
                    if (id == "fmt " && i + 24 <= b.Length) { clip.channels = BitConverter.ToInt16(b, i + 10); clip.frequency = BitConverter.ToInt32(b, i + 12); bits = BitConverter.ToInt16(b, i + 22); }
                    if (id == "data") { clip.samples = size / Math.Max(1, clip.channels * bits / 8); break; }
                    i += 8 + size + (size & 1);
                }
            }
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        public int timeSamples { get => clip != null ? (int)(time * clip.frequency) : 0; set => time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }

        void Awake() { if (playOnAwake && clip != null) Play(); }
        void Update()
        {
            if (!isPlaying || clip == null || clip.length <= 0f) return;
            time += Time.deltaTime * pitch;
            if (time >= clip.length) { if (loop) time %= clip.length; else { isPlaying = false; time = 0f; } }
        }
        public void Play() { isPlaying = true; }
        /// <summary>
        /// The delay is ignored here and in PlayDelayed: playback starts at once, where Unity
        /// waits.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        /// <summary>
        /// Nothing plays, and isPlaying does not change.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { isPlaying = false; time = 0f; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = true; }
        /// <summary>
        /// No temporary GameObject or AudioSource is created, unlike Unity.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
    }

    // No microphone is attached unless the start plugs one in.
    public static class Microphone
    {
        // The microphones the start plugs in (none by default); a plugged one records as soon as it starts.
        public static readonly System.Collections.Generic.List<string> Plugged = new System.Collections.Generic.List<string>();
        static readonly System.Collections.Generic.HashSet<string> s_Recording = new System.Collections.Generic.HashSet<string>();
        static Microphone() { UnityStandIn.Runtime.OnReset += () => { Plugged.Clear(); s_Recording.Clear(); }; }
        public static string[] devices => Plugged.ToArray();
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!Plugged.Contains(deviceName))
            {
                Debug.LogError("Microphone: no recording device found");
                return null;
            }
            s_Recording.Add(deviceName);
            // The clip holds only silence; recording never fills its samples.
            return AudioClip.Create(deviceName, lengthSec * frequency, 1, frequency, false);
        }
        public static void End(string deviceName) => s_Recording.Remove(deviceName);
        public static bool IsRecording(string deviceName) => s_Recording.Contains(deviceName);
        /// <summary>
        /// Stays at 1 while recording rather than advancing through the clip as Unity's write
        /// position does.
        /// </summary>
        public static int GetPosition(string deviceName) => IsRecording(deviceName) ? 1 : 0;
        /// <summary>
        /// Always zeros, which Unity uses to mean any frequency is supported.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    // No camera is attached: Play finds no device.
    public sealed class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new WebCamDevice[0];
        public WebCamTexture() { }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public WebCamTexture(int requestedWidth, int requestedHeight) { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(requestedWidth, requestedHeight) { this.deviceName = deviceName; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(deviceName, requestedWidth, requestedHeight) { this.requestedFPS = requestedFPS; }
        public string deviceName { get; set; } = "";
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying => false;
        public bool didUpdateThisFrame => false;
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;
        public void Play() => Debug.LogError("Cannot start the web cam: no device found");
        public void Pause() { }
        public void Stop() { }
        public Color32[] GetPixels32() => new Color32[0];
        public Color[] GetPixels() => new Color[0];
    }
}
