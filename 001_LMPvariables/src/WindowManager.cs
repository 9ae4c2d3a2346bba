/*
 * Shows one message window at a time and calls back with the button the user picked. In
 * AttivaMessaggio, Informazione and Richiesta go to a native Win32 message box through
 * WinMessageBox; it blocks, and the callback runs at once. Other types set windowActive, so each
 * OnGUI draws a modal IMGUI window through ShowMessage and DoWindow until a button calls Close,
 * which clears the flag and runs the stored callback. The first OnGUI call only builds
 * windowStyle. Update recolors the window background texture when the WindowsBackgroundColor
 * setting changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowManager : MonoBehaviour {
    public bool Initialized { get; private set; } = false;

    public string windowText { get; protected set; } = "";

    public bool windowActive { get; protected set; } = false;
    public bool windowShown { get; protected set; } = false;

    public string windowTitle { get; protected set; } = "";
    /// <summary>
    /// Key/value rows shown as buttons for the Lista type; the caller fills this before opening the
    /// window.
    /// </summary>
    public List<KeyValuePair<int, string>> listOption = new List<KeyValuePair<int, string>>();
    /// <summary>
    /// Text bound to the Prompt field; this class never clears it, so the last value carries over
    /// to the next prompt.
    /// </summary>
    public string stringToEdit;

    public delegate void CloseCallback ( WindowButton button, int key=0, string value="" );
    protected CloseCallback m_callback = null;

    private List<int> windowId = new List<int>();
    /// <summary>
    /// Number of window IDs taken in Start; only windowId[0] is used to draw.
    /// </summary>
    private int windowsNumber = 1;

    private bool showAddButton = false;
    private bool showRemoveButton = false;

    public GUIStyle windowStyle;
    private Vector2 scrollPositionMessageWindow;
    private Vector2 scrollOption;

    private bool isResizing = false;
    private Rect windowResizeStart = new Rect(0, 0, 0, 0);
    private Rect windowRect;
    /// <summary>
    /// Static label for the resize handle, also used by Window when it lays out its own handle.
    /// </summary>
    public static GUIContent gcDrag { get; protected set; } = new GUIContent("drag me to resize", "drag me to resize");

    private WindowType nextWindowType;
    private Vector2 minWindowSize = new Vector2(300, 200);

    private WinMessageBox wmb = new WinMessageBox();

    public Texture2D windowBackgroundTex { get; protected set; }
    private Color currentColor;
    private Texture2D originalBackgroundTex;

    private void Start ( ) {
        windowActive = false;
        windowShown = false;

        // Loads the "window" texture from Resources. Recoloring always works on a copy of it,
        // never on this asset.
        originalBackgroundTex = Resources.Load("window", typeof( Texture2D )) as Texture2D;

        windowBackgroundTex = CreateBackgroundTex(out currentColor);

        // Starts as a 400x200 window at the bottom center, e.g. at (760, 880) on 1920x1080.
        windowRect = new Rect(Screen.width / 2 - 200, Screen.height - 200, 400, 200);

        windowId.Clear( );
        for ( int i = 0; i < windowsNumber; i++ ) {
            windowId.Add(Engine.GetWindowID( ));
        }
    }

    private void Update ( ) {
        if ( !Engine.HasStarted ) {
            return;
        }

        // Rounded the same way as the texture pixels, so the comparison is not thrown off by small
        // float differences.
        Color nextColor = Engine.setting.getColorVal("WindowsBackgroundColor");
        RoundColor(ref nextColor);
        if ( currentColor != nextColor ) {
            // GetBackgroundTex edits the given texture in place and returns it, so windowStyle,
            // which already points to it, shows the new color.
            windowBackgroundTex = GetBackgroundTex(nextColor, currentColor, windowBackgroundTex);
            currentColor = nextColor;
            return;
        }
    }

    public Texture2D CreateBackgroundTex ( out Color color ) {
        color = Color.black;
        // If the asset is missing, a blank 2x2 texture is returned and the key color is black.
        if ( originalBackgroundTex == null ) {
            return new Texture2D(2, 2);
        }

        Texture2D Tex = new Texture2D(originalBackgroundTex.width, originalBackgroundTex.height);
        Tex.SetPixels32(originalBackgroundTex.GetPixels32( ));
        Tex.Apply( );
        // The color at pixel (8, 13) is taken as the current background color; GetBackgroundTex
        // replaces only pixels that match it.
        color = Tex.GetPixel(8, 13);
        RoundColor(ref color);

        return Tex;
    }

    public Texture2D GetBackgroundTex ( Color nextColor, Color previousColor = new Color( ), Texture2D tex = null ) {
        if ( tex == null ) {
            // With no texture given, a new copy is made, and its sampled color replaces whatever
            // previousColor was passed in.
            tex = CreateBackgroundTex(out previousColor);
        }
        RoundColor(ref previousColor);

        for ( int i = 0; i < tex.width; i++ ) {
            for ( int j = 0; j < tex.height; j++ ) {
                Color c = tex.GetPixel(i, j);
                RoundColor(ref c);
                // Pixels are compared after rounding to two decimals, so 0.498 and 0.502 both
                // match 0.5.
                if ( c == previousColor ) {
                    tex.SetPixel(i, j, nextColor);
                }
            }
        }
        tex.Apply( );
        return tex;
    }

    /// <summary>
    /// Rounds each channel to the nearest 0.01, e.g. 0.3456 becomes 0.35.
    /// </summary>
    private void RoundColor ( ref Color color ) {
        color.r = Mathf.Round(color.r * 100.0f) / 100.0f;
        color.g = Mathf.Round(color.g * 100.0f) / 100.0f;
        color.b = Mathf.Round(color.b * 100.0f) / 100.0f;
        color.a = Mathf.Round(color.a * 100.0f) / 100.0f;
    }

    /// <summary>
    /// Sets all eight style states, so the background stays the same on hover, focus, press and
    /// toggle.
    /// </summary>
    public void SetBackgroundTex ( Texture2D Tex ) {
        windowStyle.focused.background = Tex;
        windowStyle.active.background = Tex;
        windowStyle.hover.background = Tex;
        windowStyle.normal.background = Tex;
        windowStyle.onFocused.background = Tex;
        windowStyle.onActive.background = Tex;
        windowStyle.onHover.background = Tex;
        windowStyle.onNormal.background = Tex;
    }

    public void SetTextColor ( Color color ) {
        windowStyle.focused.textColor = color;
        windowStyle.active.textColor = color;
        windowStyle.hover.textColor = color;
        windowStyle.normal.textColor = color;
        windowStyle.onFocused.textColor = color;
        windowStyle.onActive.textColor = color;
        windowStyle.onHover.textColor = color;
        windowStyle.onNormal.textColor = color;
    }

    private void OnGUI ( ) {
        if ( !Initialized ) {
            // GUI.skin can only be read inside OnGUI, so the style is built on the first call,
            // which draws nothing.
            windowStyle = new GUIStyle(GUI.skin.window);
            SetBackgroundTex(windowBackgroundTex);
            SetTextColor(Color.white);
            Initialized = true;
            return;
        }

        if ( !Engine.HasStarted ) {
            return;
        }
        ShowMessage( );
    }

    /// <summary>
    /// Hides the IMGUI window without running the callback.
    /// </summary>
    public void DisattivaMessaggio ( ) {
        windowActive = false;
    }

    /// <summary>
    /// Stores title, text, type, button flags and callback. The native types block until dismissed
    /// and call back at once with the mapped button, key 0 and an empty value, leaving windowActive
    /// false. Every other type shows the IMGUI window from the next OnGUI.
    /// </summary>
    public void AttivaMessaggio ( WindowType type, CloseCallback callback, string title, string text, bool showAddButton = false, bool showRemoveButton = false ) {
        windowTitle = title;
        nextWindowType = type;
        windowText = text;
        this.showAddButton = showAddButton;
        this.showRemoveButton = showRemoveButton;
        m_callback = callback;

        switch ( type ) {
            case WindowType.Informazione: {
                WinMessageBox.Result r = wmb.Message_Box(text, title, WinMessageBox.Type.OK);
                if ( callback != null ) {
                    callback(wmb.FromResult(r));
                }
                break;
            }
            case WindowType.Richiesta: {
                WinMessageBox.Result r = wmb.Message_Box(text, title, WinMessageBox.Type.YESNO);
                if ( callback != null ) {
                    callback(wmb.FromResult(r));
                }
                break;
            }
            default: {
                windowActive = true;
                break;
            }
        }
    }

    /// <summary>
    /// Picks a default title: "Avviso:" for Richiesta, "Richiesta" for Prompt, "Messaggio:"
    /// otherwise.
    /// </summary>
    public void AttivaMessaggio ( WindowType type, CloseCallback callback, string text ) {
        string title = "Messaggio:";
        switch ( type ) {
            case WindowType.Richiesta:
                title = "Avviso:";
                break;
            case WindowType.Prompt:
                title = "Richiesta";
                break;
        }
        AttivaMessaggio(type, callback, title, text, false, false);
    }

    protected void Close ( WindowButton button, int key = 0, string value="" ) {
        // Cleared before the callback runs, so a callback that opens a new message leaves that
        // message active.
        windowActive = false;
        if ( m_callback != null ) {
            m_callback(button, key, value);
        }
    }

    private void ShowMessage ( ) {
        // Reset from the setting on every frame and then shrunk, so a shorter title later gets the
        // full size back.
        windowStyle.fontSize = Engine.setting.getIntVal("TextHelpFontSize");

        // riduce il carattere se il titolo è troppo lungo per la finestra
        GUIContent temp_title = new GUIContent(windowTitle);
        // Lowers the font one point at a time, down to 1, until the title fits the current window
        // width.
        while ( windowStyle.fontSize > 1 && windowStyle.CalcSize(temp_title).x > windowRect.width ) {
            windowStyle.fontSize -= 1;
        }

        if ( !windowActive ) {
            windowShown = false;
            return;
        }
        // Modal, so other GUI windows don't take input while it is shown. It is drawn again each
        // frame until Close clears windowActive.
        windowRect = GUI.ModalWindow(windowId[0], windowRect, DoWindow, windowTitle, windowStyle);
    }

    private void DoWindow ( int windowId ) {
        SettingGUI.guiLayoutLabel guiLayoutLabel = new SettingGUI.guiLayoutLabel(windowText);
        guiLayoutLabel.style.alignment = TextAnchor.MiddleLeft;
        // The label asks for the full screen width; the scroll view below limits what is visible.
        guiLayoutLabel.width = Screen.width;

        GUILayout.FlexibleSpace();
        // Empty text skips the scroll view, so the buttons take the space.
        if ( windowText.Length > 0 ) {
            scrollPositionMessageWindow = GUILayout.BeginScrollView(scrollPositionMessageWindow);
            Engine.gui.GuiLayoutLabel(guiLayoutLabel);
            GUILayout.EndScrollView();
        }

        switch ( nextWindowType ) {
            case WindowType.Informazione: {
                if ( GUILayout.Button("Chiudi") ) {
                    Close(WindowButton.Chiudi, 0);
                }
                break;
            }
            case WindowType.Richiesta: {
                GUILayout.BeginHorizontal();
                if ( GUILayout.Button("SI") ) {
                    Close(WindowButton.Si, 0);
                }
                GUILayout.Space(10);
                if ( GUILayout.Button("NO") ) {
                    Close(WindowButton.No, 0);
                }
                GUILayout.EndHorizontal();
                break;
            }
            // Lista: an optional Add button, one button per entry, with optional Remove, and
            // Annulla. Select and Remove pass the entry's key and value to the callback.
            case WindowType.Lista: {
                GUIStyle style = new GUIStyle(GUI.skin.button);
                style.fontSize = guiLayoutLabel.FontSize;
                style.normal.textColor = Engine.setting.getColorVal("TextHelpFontColor");
                style.hover.textColor = Color.white;
                style.active.textColor = Color.white;
                style.onNormal.textColor = Color.white;

                if ( showAddButton ) {
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    if ( GUILayout.Button("Add Element", style, GUILayout.MinWidth(windowRect.width / 2)) ) {
                        Close(WindowButton.Add, 0);
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                scrollOption = GUILayout.BeginScrollView(scrollOption);
                foreach ( KeyValuePair<int, string> item in listOption ) {
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    if ( GUILayout.Button(item.Value, style, GUILayout.MinWidth(windowRect.width / 2)) ) {
                        Close(WindowButton.Select, item.Key, item.Value);
                    }

                    if ( showRemoveButton ) {
                        GUILayout.FlexibleSpace();
                        if ( GUILayout.Button("Remove", style) ) {
                            Close(WindowButton.Remove, item.Key, item.Value);
                        }
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndScrollView();
                GUILayout.FlexibleSpace();
                // Annulla reports the No button, the same as the NO button of Richiesta.
                if ( GUILayout.Button("Annulla") ) {
                    Close(WindowButton.No, 0);
                }
                break;
            }
            case WindowType.Prompt: {
                // The label is reused as the field's style, with its text cleared and its color
                // set to yellow.
                guiLayoutLabel.Text = "";
                guiLayoutLabel.SetColor(Color.yellow);
                GUI.SetNextControlName("MessageWindowsPromptTextField");
                stringToEdit = Engine.gui.GuiLayoutTextField(stringToEdit, guiLayoutLabel);
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                // A width of 0 makes Annulla and Conferma size to their text instead of filling
                // the screen width.
                guiLayoutLabel.width = 0;
                guiLayoutLabel.Text = " Annulla ";
                if ( Engine.gui.GuiLayoutButton(guiLayoutLabel) ) {
                    Close(WindowButton.No, 0);
                }
                GUILayout.FlexibleSpace();
                guiLayoutLabel.Text = " Conferma ";
                if ( Engine.gui.GuiLayoutButton(guiLayoutLabel) ) {
                    // Only Conferma passes the typed text as the callback value.
                    Close(WindowButton.Si, 0, stringToEdit);
                }
                GUILayout.EndHorizontal();

                break;
            }
            default: {
                break;
            }
        }

        // The handle is laid out after all content, so it sits at the bottom of the window.
        windowRect = ResizeWindow(windowRect, ref isResizing, ref windowResizeStart, minWindowSize);
        GUI.DragWindow();
        // Focus is requested on every frame while the setting is on, so the text field keeps
        // focus.
        if ( nextWindowType == WindowType.Prompt && Engine.setting.getBoolVal("FocusMessageWindowsPromptTextField") ) {
            GUI.FocusControl("MessageWindowsPromptTextField");
        }
        // Set true each time the window is drawn; ShowMessage sets it back to false while the
        // window is inactive.
        windowShown = true;
    }

    public static Rect ResizeWindow ( Rect windowRect, ref bool isResizing, ref Rect resizeStart, Vector2 minWindowSize ) {
        // Reads the mouse through Input and converts it to window-local GUI coordinates, the same
        // space as the handle rect.
        Vector2 guiMousePosition = GUIUtility.ScreenToGUIPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        Rect dragArearect = GUILayoutUtility.GetRect(gcDrag, "box");
        if ( Event.current.type == EventType.MouseDown && dragArearect.Contains(guiMousePosition) ) {
            isResizing = true;
            resizeStart = new Rect(guiMousePosition.x, guiMousePosition.y, windowRect.width, windowRect.height);
        }
        else if ( Event.current.type == EventType.MouseUp & isResizing ) {
            isResizing = false;
        }
        else if ( !Input.GetMouseButton(0) ) {
            isResizing = false;
        }
        else if ( isResizing ) {
            // New size is start size plus mouse offset, raised to minWindowSize and then clipped
            // to the screen's right and bottom edges.
            windowRect.width = Mathf.Max(minWindowSize.x, resizeStart.width + ( guiMousePosition.x - resizeStart.x ));
            windowRect.height = Mathf.Max(minWindowSize.y, resizeStart.height + ( guiMousePosition.y - resizeStart.y ));
            windowRect.xMax = Mathf.Min(Screen.width, windowRect.xMax);
            windowRect.yMax = Mathf.Min(Screen.height, windowRect.yMax);
        }
        GUI.Button(dragArearect, WindowManager.gcDrag, "box");
        return windowRect;
    }
}

/// <summary>
/// Shows a native Win32 message box from user32.dll and maps the pressed button to Result, then to
/// WindowButton.
/// </summary>
public class WinMessageBox {
    public enum Type {
        ABORTRETRYIGNORE,
        CANCELTRYCONTINUE,
        HELP,
        OK,
        OKCANCEL,
        RETRYCANCEL,
        YESNO,
        YESNOCANCEL
    }

    public enum Result {
        NONE,
        OK,
        CANCEL,
        ABORT,
        RETRY,
        IGNORE,
        TRY_AGAIN,
        YES,
        NO
    }

    [System.Runtime.InteropServices.DllImport ( "user32.dll" )]
    private static extern IntPtr GetActiveWindow();

    public static IntPtr GetWindowHandle ( ) {
        return GetActiveWindow();
    }

    [System.Runtime.InteropServices.DllImport ( "user32.dll", SetLastError = true )]
    private static extern int MessageBox ( IntPtr hwnd, string lpText, string lpCaption, uint uType );

    public Result Message_Box ( string text, string caption, Type type ) {
        try {
            // Each Type has a fixed set of flags passed as uType; a Type outside the switch uses
            // 0x10 alone.
            uint abortretryignore = 2 | 0x10;
            uint canceltrycontinue = 6 | 0x10 | 32;
            uint help = 0x4000 | 0x40;
            uint ok = 0x40;
            uint okcancel = 1 | 0x40;
            uint retrycancel = 5;
            uint yesno = 4 | 0x40;
            uint yesnocancel = 3 | 0x40;

            int response = -1;
            Result result = Result.NONE;

            switch ( type ) {
                case Type.ABORTRETRYIGNORE:
                    response = MessageBox(GetWindowHandle(), text, caption, abortretryignore);
                    break;
                case Type.CANCELTRYCONTINUE:
                    response = MessageBox(GetWindowHandle(), text, caption, canceltrycontinue);
                    break;
                case Type.HELP:
                    response = MessageBox(GetWindowHandle(), text, caption, help);
                    break;
                case Type.OK:
                    response = MessageBox(GetWindowHandle(), text, caption, ok);
                    break;
                case Type.OKCANCEL:
                    response = MessageBox(GetWindowHandle(), text, caption, okcancel);
                    break;
                case Type.RETRYCANCEL:
                    response = MessageBox(GetWindowHandle(), text, caption, retrycancel);
                    break;
                case Type.YESNO:
                    response = MessageBox(GetWindowHandle(), text, caption, yesno);
                    break;
                case Type.YESNOCANCEL:
                    response = MessageBox(GetWindowHandle(), text, caption, yesnocancel);
                    break;
                default:
                    response = MessageBox(GetWindowHandle(), text, caption, 0x10 );
                    break;
            }
            // Maps the native return code to Result; any unlisted code, including -1, becomes OK.
            switch ( response ) {
                case 1: {
                    result = Result.OK;
                    break;
                }
                case 2: {
                    result = Result.CANCEL;
                    break;
                }
                case 3: {
                    result = Result.ABORT;
                    break;
                }
                case 4: {
                    result = Result.RETRY;
                    break;
                }
                case 5: {
                    result = Result.IGNORE;
                    break;
                }
                case 6: {
                    result = Result.YES;
                    break;
                }
                case 7: {
                    result = Result.NO;
                    break;
                }
                case 10: {
                    result = Result.TRY_AGAIN;
                    break;
                }
                default: {
                    result = Result.OK;
                    break;
                }
            }
            return result;
        }
        catch ( Exception ) {
            return Result.NONE;
        }
    }

    /// <summary>
    /// Only OK and YES become Si and only NO becomes No; every other Result becomes Chiudi.
    /// </summary>
    public WindowButton FromResult ( Result r ) {
        switch ( r ) {
            case Result.NONE:
            case Result.CANCEL:
            case Result.ABORT:
            case Result.IGNORE:
                return WindowButton.Chiudi;
            case Result.OK:
            case Result.YES:
                return WindowButton.Si;
            case Result.NO:
                return WindowButton.No;
        }
        return WindowButton.Chiudi;
    }
}
