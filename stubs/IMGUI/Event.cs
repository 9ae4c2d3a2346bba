// Stand-in for Unity's UnityEngine.Event, EventType and FocusType (IMGUI): the event an OnGUI pass handles.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Used = 12, Ignore = 11, Undefined = -1
    }

    public enum FocusType { Passive = 2, Keyboard = 1 }

    public class Event
    {
        // Set by the IMGUI driver during each OnGUI pass; null outside of them.
        public static Event current { get; set; }

        public EventType type = EventType.Layout;
        public KeyCode keyCode;
        public Vector2 mousePosition;
        // The pointer's move since the last event (a MouseDrag or MouseMove), in GUI pixels.
        public Vector2 delta;
        public int button;

        public void Use() { type = EventType.Used; }
        public EventType GetTypeForControl(int controlID) => type;

        public override string ToString() => "Event:" + type;
    }
}
