// Stand-in for Kinect v2 Examples with MS-SDK (KinectManager, KinectInterop, Kinect2Interface): no sensor unless the start plugs one in.
using UnityEngine;
using Windows.Kinect;

/// <summary>
/// The scene's Kinect manager. The sensor and the user in front of it are what the start says:
/// SensorConnected plugs a sensor in, TrackedUserId (0 = nobody) puts a user before it.
/// </summary>
public class KinectManager : MonoBehaviour
{
    public static bool SensorConnected;
    public static long TrackedUserId;
    // A new stage starts with no sensor, as the microphone stand-in starts with no device.
    static KinectManager() => UnityStandIn.Runtime.OnReset += () => { SensorConnected = false; TrackedUserId = 0; };

    public static KinectManager Instance { get; private set; }

    public bool computeColorMap;

    void Awake() => Instance = this;

    public bool IsInitialized() => SensorConnected;

    public int GetUsersCount() => SensorConnected && TrackedUserId != 0 ? 1 : 0;

    public KinectInterop.SensorData GetSensorData() => new KinectInterop.SensorData
    {
        sensorInterface = SensorConnected ? new Kinect2Interface { kinectSensor = new KinectSensor(true, true) } : null,
    };
}

public static class KinectInterop
{
    public class SensorData
    {
        public DepthSensorInterface sensorInterface;
    }
}

public interface DepthSensorInterface { }

public class Kinect2Interface : DepthSensorInterface
{
    public KinectSensor kinectSensor;
}

namespace Windows.Kinect
{
    /// <summary>Stand-in for the Kinect SDK 2.0 sensor (Windows.Kinect): its open and available state.</summary>
    public class KinectSensor
    {
        public bool IsOpen { get; }
        public bool IsAvailable { get; }

        public KinectSensor(bool isOpen, bool isAvailable)
        {
            IsOpen = isOpen;
            IsAvailable = isAvailable;
        }
    }
}
