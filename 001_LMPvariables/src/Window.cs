/*
 * Provides a base MonoBehaviour for an IMGUI window that the user can drag and resize, whose
 * content comes from the gui_callback delegate. Init must run first: it sets windowRect and takes
 * a window ID from Engine, and OnGUI draws nothing until then. Each frame, Update reads the mouse
 * from Input and sets the hover, press, drag and resize flags that Busy reports. OnGUI passes
 * DoWindow to GUILayout.Window. DoWindow runs the callback, draws an optional close button, then
 * the bottom resize handle and the drag behaviour.
 */
using UnityEngine;

public class Window : MonoBehaviour {
    public Vector2 startWindowSize { get; protected set; } = new Vector2(640f, 480f);
    /// <summary>
    /// A negative x makes Init center the window instead of using this position.
    /// </summary>
    protected Vector2 startWindowPos = new Vector2(-1f, -1f);
    protected Vector2 minWindowSize = new Vector2(400f, 300f);
    /// <summary>
    /// Set only when a press starts over the window, so a button held down elsewhere and dragged in
    /// does not count as a press on this window.
    /// </summary>
    private bool mouseActivated = false;

    public delegate void GuiCallback();
    public GuiCallback gui_callback;

    public bool Initialized { get; protected set; } = false;

    public bool isDragging { get; protected set; } = false;

    public bool isResizing { get; protected set; } = false;

    public bool mouseOver { get; protected set; } = false;

    public bool mouseButtonDown { get; protected set; } = false;

    public Rect windowRect { get; protected set; }

    protected static int padding = 10;

    /// <summary>
    /// Static, so every Window instance shares one handle rect: it is written on Repaint and read
    /// on later MouseDown events.
    /// </summary>
    protected static Rect dragArearect;
    private int windowId;

    protected void OnDisable ( ) {
        // Clearing every flag here stops a window that was closed mid-drag from staying Busy.
        isDragging = isResizing = mouseActivated = mouseButtonDown = mouseOver = false;
    }

    public void Init ( ) {
        if ( Initialized ) {
            return;
        }

        if ( startWindowPos.x < 0 ) {
            // Centers the window on screen: on a 1920x1080 screen a 640x480 window starts at (640,
            // 300).
            windowRect = new Rect(( Screen.width - startWindowSize.x ) / 2, ( Screen.height - startWindowSize.y ) / 2, startWindowSize.x, startWindowSize.y );
        }
        else {
            windowRect = new Rect(startWindowPos.x, startWindowPos.y, startWindowSize.x, startWindowSize.y);
        }

        windowId = Engine.GetWindowID();
        Initialized = true;
    }

    /// <summary>
    /// Unlike Init(), this may be called again to replace the rect; the window ID is kept after the
    /// first call.
    /// </summary>
    public void Init ( Rect r ) {
        if ( !Initialized ) {
            windowId = Engine.GetWindowID();
        }
        windowRect = new Rect(r);
        Initialized = true;
    }

    public void MoveTo ( Vector2 pos ) {
        windowRect = new Rect(pos.x, pos.y, windowRect.width, windowRect.height);
    }

    public bool Busy ( ) {
        return isDragging || isResizing || mouseButtonDown;
    }

    protected void Update ( ) {
        // Input.mousePosition counts y from the bottom and GUI rects count from the top, so y is
        // flipped before the hit test.
        Vector2 vector = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        mouseOver = windowRect.Contains(vector);
        if ( ( Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) ) && mouseOver ) {
            mouseActivated = true;
        }

        if ( ( Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) ) && mouseActivated && mouseOver ) {
            mouseButtonDown = true;
        }

        if ( Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2) ) {
            // Any button release clears every flag, even when the pointer is outside the window.
            mouseButtonDown = ( mouseActivated = ( isResizing = ( isDragging = false ) ) );
        }
    }

    protected void OnGUI ( ) {
        if ( !Initialized || Engine.gui.drawWindow ) {
            return;
        }

        // Sets the padding on the shared window style on every draw.
        Engine.window.windowStyle.padding.top = Engine.window.windowStyle.padding.bottom = padding;
        windowRect = GUILayout.Window(windowId, windowRect, DoWindow, "", Engine.window.windowStyle);
    }

    protected float CloseButtonOffset = 10;
    protected Vector2 CloseButtonSize = new Vector2(30, 30);

    protected bool CloseButton = false;

    protected void DoWindow ( int windowId ) {
        gui_callback( );

        if ( CloseButton ) {
            if ( GUI.Button(new Rect(windowRect.width - CloseButtonSize.x - CloseButtonOffset, CloseButtonOffset, CloseButtonSize.x, CloseButtonSize.y), "X", Engine.gui.getButtonStyle(CloseButtonSize.y)) ) {
                // Closing disables the component, which also resets the mouse flags through
                // OnDisable.
                enabled = false;
            }
        }

        // Properties can't be passed by ref, so the flag goes through a local and is copied back.
        bool vIsResizing = isResizing;
        windowRect = ResizeWindow(windowRect, ref vIsResizing, ref windowResizeStart, minWindowSize);
        isResizing = vIsResizing;
        GUI.DragWindow( );

        // Takes the control ID just before a newly allocated one; while a press is held and that
        // ID is hot, the window counts as dragging.
        int id = GUIUtility.GetControlID(FocusType.Passive) - 1;
        if ( mouseButtonDown && GUIUtility.hotControl == id ) {
            isDragging = true;
        }
    }

    private Rect windowResizeStart = new Rect(0, 0, 0, 0);

    private static Rect ResizeWindow ( Rect windowRect, ref bool isResizing, ref Rect resizeStart, Vector2 minWindowSize ) {
        // Reserves layout space for the handle. On Repaint its rect is saved and moved to the
        // bottom edge, padding above it.
        Rect rect = GUILayoutUtility.GetRect(WindowManager.gcDrag, "box");
        if ( Event.current.type == EventType.Repaint ) {
            dragArearect = rect;
            dragArearect.y = windowRect.height - padding - dragArearect.height;
        }

        // A press on the handle records the start mouse position and window size. Each later event
        // sizes the window from the mouse offset.
        if ( Event.current.type == EventType.MouseDown && dragArearect.Contains(Event.current.mousePosition) ) {
            isResizing = true;
            resizeStart = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, windowRect.width, windowRect.height);
        }
        else if ( Event.current.type == EventType.MouseUp & isResizing ) {
            isResizing = false;
        }
        else if ( !Input.GetMouseButton(0) ) {
            isResizing = false;
        }
        else if ( isResizing ) {
            // Example: width 640 at start x 100 and mouse now at 150 gives 690; mouse at -200
            // gives 340, raised to the 400 minimum.
            windowRect.width = Mathf.Max(minWindowSize.x, resizeStart.width + ( Event.current.mousePosition.x - resizeStart.x ));
            windowRect.height = Mathf.Max(minWindowSize.y, resizeStart.height + ( Event.current.mousePosition.y - resizeStart.y ));
            // Keeps the right and bottom edges on screen by shrinking the window, not moving it.
            windowRect.xMax = Mathf.Min(Screen.width, windowRect.xMax);
            windowRect.yMax = Mathf.Min(Screen.height, windowRect.yMax);
        }

        GUI.Button(dragArearect, WindowManager.gcDrag, "box");
        return windowRect;
    }

    /// <summary>
    /// Draws one layout button centered in a row, with the label width set to the window width;
    /// returns true on the frame it is clicked.
    /// </summary>
    protected bool ShowButton ( SettingGUI.guiLayoutLabel label ) {
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        label.width = windowRect.width;
        bool result = Engine.gui.GuiLayoutButton(label);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        return result;
    }
}
