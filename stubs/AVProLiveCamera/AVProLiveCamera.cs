// Stand-in for AVPro Live Camera (RenderHeads.Media.AVProLiveCamera): live camera devices as the start configures them (none by default).
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProLiveCamera
{
    public enum SelectDeviceBy { Default, Name, Index }

    /// <summary>A camera the machine offers; it produces no pictures, only its size and running state.</summary>
    public class AVProLiveCameraDevice
    {
        public string Name { get; }
        public int DeviceIndex { get; internal set; }
        public int CurrentWidth { get; }
        public int CurrentHeight { get; }
        public bool IsRunning { get; private set; }
        public bool FlipX { get; set; }

        public AVProLiveCameraDevice(string name, int width = 1920, int height = 1080)
        {
            Name = name;
            CurrentWidth = width;
            CurrentHeight = height;
        }

        internal void Start() => IsRunning = true;

        /// <summary>Would upload the latest frame; there is none.</summary>
        public void Update() { }
    }

    /// <summary>The machine's cameras. The start adds to Devices; a device's index is its place in the list.</summary>
    public class AVProLiveCameraManager
    {
        public static readonly List<AVProLiveCameraDevice> Devices = new List<AVProLiveCameraDevice>();
        // A new stage starts with no camera, as the microphone stand-in starts with no device.
        static AVProLiveCameraManager() => UnityStandIn.Runtime.OnReset += Devices.Clear;
        public static AVProLiveCameraManager Instance { get; } = new AVProLiveCameraManager();

        public int NumDevices => Devices.Count;

        public AVProLiveCameraDevice GetDevice(int index)
        {
            var device = Devices[index];
            device.DeviceIndex = index;
            return device;
        }
    }

    /// <summary>Shows one device; Begin picks it (by index here) and starts it.</summary>
    public class AVProLiveCamera : MonoBehaviour
    {
        public SelectDeviceBy _deviceSelection = SelectDeviceBy.Default;
        public int _desiredDeviceIndex;
        public int _desiredModeIndex = -1;

        public AVProLiveCameraDevice Device { get; private set; }

        public void Begin()
        {
            var manager = AVProLiveCameraManager.Instance;
            Device = null;
            if (manager.NumDevices == 0)
                return;
            int index = _deviceSelection == SelectDeviceBy.Index ? Mathf.Clamp(_desiredDeviceIndex, 0, manager.NumDevices - 1) : 0;
            Device = manager.GetDevice(index);
            Device.Start();
        }
    }

    /// <summary>Puts the camera picture on a material (held, not drawn).</summary>
    public class AVProLiveCameraMaterialApply : MonoBehaviour
    {
        public Material Material;
    }
}
