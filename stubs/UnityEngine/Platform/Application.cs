// Stand-in for Unity's UnityEngine.Application (engine core): paths and names set by the start, Quit/OpenURL print.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, Italian = 21, Unknown = 43 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }

    public static class Application
    {
        static string Under(string sub) => Path.Combine(Directory.GetCurrentDirectory(), sub);
        public static string dataPath { get; set; } = Under("Assets");
        public static string persistentDataPath { get; set; } = Under("PersistentData");
        public static string streamingAssetsPath { get; set; } = Under(Path.Combine("Assets", "StreamingAssets"));
        public static string temporaryCachePath { get; set; } = Path.GetTempPath();
        public static string consoleLogPath => "";
        public static string productName { get; set; } = "IVE";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2022.3.0f1";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        /// <summary>
        /// Fixed at true in this stub, so code that checks for batch mode always takes that path;
        /// Unity returns true only when the player was started with -batchmode.
        /// </summary>
        public static bool isBatchMode => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string absoluteURL => "";

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        // The scripts' subscriptions go with them when the engine is reset, as with a new domain.
        static Application() => UnityStandIn.Runtime.OnReset += () => { wantsToQuit = null; quitting = null; };

        // Prints; the start may end the run on `quitting`.
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) { Runtime.Log("[application] quit cancelled"); return; }
            Runtime.Log("[application] quit");
            quitting?.Invoke();
        }
        public static void OpenURL(string url) => Runtime.Log("[browser] " + url);
        public static bool CanStreamedLevelBeLoaded(string levelName) => Runtime.SceneBuilders.ContainsKey(levelName);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static int sleepTimeout { get; set; }
        public static Rect safeArea => new Rect(0, 0, width, height);
        /// <summary>
        /// The new size takes effect at once in this stub; Unity applies a resolution change only
        /// when the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        /// <summary>
        /// preferredRefreshRate is ignored in this stub, and currentResolution always reports 60Hz.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) => SetResolution(w, h, fullscreen);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-" + Environment.MachineName.ToLowerInvariant();
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => "CPU";
        public static int systemMemorySize => 16384;
        public static int graphicsMemorySize => 4096;
        public static string graphicsDeviceName => "Null";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static bool supportsComputeShaders => false;
        public static int maxTextureSize => 16384;
        /// <summary>
        /// Every format is reported as supported in this stub; Unity asks the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class QualitySettings
    {
        public static string[] names { get; set; } = { "Low", "Medium", "High", "Ultra" };
        static int s_Level = 2;
        public static int GetQualityLevel() => s_Level;
        /// <summary>
        /// Only the index is stored in this stub, so shadowDistance, pixelLightCount and the other
        /// settings keep their values; Unity switches them to those of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index) => s_Level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = index;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static int pixelLightCount { get; set; } = 4;
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float lodBias { get; set; } = 1f;
    }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
}
