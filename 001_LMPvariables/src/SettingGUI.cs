/*
 * Draws an in-game settings window and a file browser with Unity's immediate-mode GUI, and offers
 * layout helpers that other code can call to draw labels, buttons, text fields, sliders, combo
 * boxes and menus. Update handles single-finger drag scrolling with inertia and reads colours and
 * speeds from Engine.setting each frame. OnGUI then draws one of two things: the settings window,
 * which slides horizontally between the list of setting groups and the controls of one group, or a
 * three-page browser of folders, files and file text under Application.persistentDataPath. Inside
 * the window each row helper draws at rowRect and then moves rowRect.y down, so the order of calls
 * fixes the layout. Rows outside the scroll view are skipped but still take their space. Start
 * must run before drawing, because it loads the textures the styles use and sets the window id and
 * the folder list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.IO;
using System.Runtime;
using UnityEngine.SceneManagement;

public class SettingGUI : MonoBehaviour
{
    /// <summary>
    /// Pages of the browser drawn when drawLogReader is set: Cartelle lists the subfolders of the
    /// root directory, Dati lists the files of the chosen folder, and Testo shows the text of the
    /// chosen file. The header's back button steps one page back.
    /// </summary>
    private enum Pagina {
		Cartelle,
		Dati,
		Testo,
	};    
    // GUI outputs
    public bool Initialized { get; protected set; }
    /// <summary>
    /// When true, OnGUI draws the settings window and Update drives its touch scrolling; OnGUI
    /// checks it before drawLogReader.
    /// </summary>
    public bool drawWindow;
    /// <summary>
    /// When true and drawWindow is false, OnGUI draws the browser page in paginaCorrente. The back
    /// button on the Cartelle page clears it and sets drawWindow.
    /// </summary>
    public bool drawLogReader;

    /// <summary>
    /// Alpha used by drawLogo; the setter clamps to 0..1, so 1.4 is stored as 1 and -0.2 as 0.
    /// </summary>
    public float LogoTransparancy
    {
        get { return logoTransparancy; }
        set { logoTransparancy = Mathf.Clamp01(value); }

    }

    /// <summary>
    /// GUI.depth applied during OnGUI; Start sets it to -1, and the previous depth is restored
    /// after drawing.
    /// </summary>
    public int GuiDepht { get; protected set; }

    /// <summary>
    /// Row index under the finger from TouchToRowIndex, or -1 when no tap is in progress; any move,
    /// cancel, touch outside the list or missing touch resets it.
    /// </summary>
    private int selected = -1;
    private float timeTouchPhaseStarted;
    private float timeTouchPhaseEnded;
    /// <summary>
    /// Total finger movement since the touch began; on release it is divided by the touch duration
    /// to get the fling velocity.
    /// </summary>
    private Vector2 deltaAmount;
    private Vector2 previousPos;
    private Vector2 scrollPosition;
    /// <summary>
    /// numRows and rowsHeight come from Engine.setting.EditableRows in SetRowSize: the first
    /// component is the row count that TouchToRowIndex caps at, and the second times rowSize.y
    /// gives the scrollable content height.
    /// </summary>
    private int numRows;
    private float rowsHeight;
    private Vector2 rowSize;

    /// <summary>
    /// Inset of the scroll list inside the window on each side (4 px, set in Start); listSize is
    /// the window size minus twice this.
    /// </summary>
    private Vector2 listMargin;
    /// <summary>
    /// Space kept free at the right end of every row; right-aligned buttons and label widths
    /// subtract it.
    /// </summary>
    private float offsetxMax;

    public Vector2 minWindowSize;
    public RectOffset windowMargin;

    /// <summary>
    /// Fling velocity in pixels per second; touchScroll fades it to zero over inertiaDuration
    /// seconds after the finger lifts.
    /// </summary>
    private Vector2 scrollVelocity = Vector2.zero;
    private float inertiaDuration = 0.75f;
    /// <summary>
    /// All-zero RectOffset shared by the slider, toggle and tag styles to remove margins, borders
    /// and padding.
    /// </summary>
    private RectOffset roZero;
    /// <summary>
    /// Visible scroll frame of the current window page; rectVisible compares row positions against
    /// its height.
    /// </summary>
    private Rect rScrollFrame;
    private Rect windowRect;
    private Vector2 listSize;

    private Texture2D texCheckOn;
    private Texture2D texCheckOff;
    private Texture2D texThumbActive;
    private Texture2D texThumbNormal;
    /// <summary>
    /// Static so that the static style helpers and guiLayoutLabel, which have no SettingGUI
    /// instance, can use the textures Start loads.
    /// </summary>
    private static Texture2D texLabelNormal;
    private static Texture2D texTextFieldNormal;

    private Vector2 sliderSize;
    private Vector2 checkBoxSize;
    private Vector2 textFieldSize;
    private Vector2 buttonSize;
    private Vector2 numberButtonSize;
    /// <summary>
    /// Application.persistentDataPath after Start; the browser builds every folder and file path
    /// from it.
    /// </summary>
    private string rootDirectory = "";
    private string fileCorrente = "";
    /// <summary>
    /// Subfolders of rootDirectory sorted by name, read once in Start and not refreshed afterwards.
    /// </summary>
    List<DirectoryInfo> CartelleInfo;
	/// <summary>
	/// Files of the chosen folder, read again on every Pagina_Dati call.
	/// </summary>
	List<FileInfo> DatiInfo;
	Pagina paginaCorrente = Pagina.Cartelle;
    string cartellaCorrente = "";
    float marginLeft = 10;
    /// <summary>
    /// Top of the browser's scroll area, set by GUI_Header from the header's height plus its font
    /// size.
    /// </summary>
    float marginTop;
    /// <summary>
    /// Scroll offset of the browser page. All three pages share it, so the offset carries over when
    /// the page changes.
    /// </summary>
    Vector2 scrollAreaVector;
    /// <summary>
    /// True while the settings window slides between the group list and a group page; DoWindowRect
    /// ends it once the offset reaches 0 or the full width.
    /// </summary>
    bool horizontalSliding = false;
    /// <summary>
    /// Time the current slide started. DoWindowRect refreshes it every frame while no slide runs,
    /// so elapsed time counts from the slide's first frame.
    /// </summary>
    float mCurrentTime;
    /// <summary>
    /// Slide speed in pixels per second, overwritten from the SlidingVelocity setting in each
    /// Update.
    /// </summary>
    float slidingVelocity = 1000;
    /// <summary>
    /// Gap between the parts of a number widget, used by the width and tag position arithmetic for
    /// Number, Point, Box and Vector rows.
    /// </summary>
    private float numberButtonSpace = 2f; 
    /// <summary>
    /// Index into Engine.setting.SettingsGroups of the open group, or -1 for the group list.
    /// lastGroupIndex keeps the last group that was open, so its page can still be drawn while it
    /// slides away.
    /// </summary>
    private int groupIndex = -1;
    private int lastGroupIndex = -1;
    /// <summary>
    /// Extra height added by open combo box lists in the current frame. rectVisible adds it to row
    /// bottoms, and the group page adds the previous frame's total to its content height.
    /// </summary>
    private float heightOffset = 0f;
    /// <summary>
    /// Upper bound for label font size, refreshed from TextHelpFontSize in SetRowSize; drawLabel
    /// never goes above it.
    /// </summary>
    private static int maxLabelFont = 0;
    /// <summary>
    /// Window id of the group list; group pages use the windowId stored on each settings group.
    /// </summary>
    private int GUIWindowID;
    Color normalButtonTextColor = Color.green;
	Color activeButtonTextColor = Color.white;
    private GUIStyle LabelStyle;
    private GUIStyle SliderThumbStyle;
    private GUIStyle SliderStyle;
    private GUIStyle TextStyle;
    private GUIStyle ToggleStyle;
    private GUIStyle ButtonStyle;
    /// <summary>
    /// Rectangle of the row being drawn inside the scroll view. DoWindow resets it to the top, and
    /// each create helper moves it down by its height.
    /// </summary>
    private Rect rowRect;

    public Texture2D LogoTexture;
    public bool EnableLogo;
    private float logoTransparancy = 0.3f;

    /// <summary>
    /// Loads the GUI textures from Resources by name, sets fixed margins and the minimum window
    /// width, obtains the window id and reads the sorted folder list. Initialized stays false until
    /// all of this has finished.
    /// </summary>
    void Start()
    {
        Initialized = false;

        //caricare immagini solo quando servono con Resources in quella variabile dichiarato come texture da caricare
        texThumbActive = Resources.Load("ThumbActive2", typeof(Texture2D)) as Texture2D;
        texThumbNormal = Resources.Load("ThumbNormal2", typeof(Texture2D)) as Texture2D;
        texCheckOn = Resources.Load("CheckBoxOn", typeof(Texture2D)) as Texture2D;
        texCheckOff = Resources.Load("CheckBoxOff", typeof(Texture2D)) as Texture2D;
        texLabelNormal = Resources.Load("LabelB1", typeof(Texture2D)) as Texture2D;
        texTextFieldNormal = Resources.Load("TextFieldNormal", typeof(Texture2D)) as Texture2D;

        listMargin.x = 4f;
        listMargin.y = 4f;
        minWindowSize.x = 400f;
        // rowSize is still zero at this point; SetRowSize sets this height properly from the font
        // size.
        minWindowSize.y = rowSize.y * 3f;
        offsetxMax = 20f;
        roZero = new RectOffset(0, 0, 0, 0);
        GUIWindowID = Engine.GetWindowID();

        EnableLogo = true;
        GuiDepht = -1;

        rootDirectory = Application.persistentDataPath;
        var dir = new DirectoryInfo(rootDirectory);
		// GetDirectories returns only direct children; sorting by Name gives a stable order for
		// Pagina_Cartelle.
		var lista = dir.GetDirectories().OfType<DirectoryInfo>().ToList();
		CartelleInfo = lista.OrderBy(x => x.Name).ToList();
        Initialized = true;
    }

    /// <summary>
    /// Sets the right-hand space reserved in each row (20 px by default from Start).
    /// </summary>
    public void SetOffsetMaxX(float f) { offsetxMax = f; }

    public void SetWindowMargin(RectOffset v) { windowMargin = v; }

    /// <summary>
    /// Runs only after Engine.HasStarted. Touch scrolling moves both axes for the browser and only
    /// the vertical axis for the settings window. For the settings window the row size is
    /// recomputed first, so touch-to-row mapping uses current sizes. Slide speed, button text
    /// colours and the main camera background colour are then refreshed from settings every frame.
    /// </summary>
    void Update()
    {
        if (!Engine.HasStarted) return;
        if (drawLogReader){ touchScroll(ref scrollAreaVector, true); } 
        if (drawWindow) { SetRowSize(); touchScroll(ref scrollPosition, false); }

        slidingVelocity = Engine.setting.getFloatVal("SlidingVelocity");
        normalButtonTextColor = Engine.setting.getColorVal("NormalButtonTextColor");
        activeButtonTextColor = Engine.setting.getColorVal("ActiveButtonTextColor");
        if (Camera.main) Camera.main.backgroundColor = Engine.setting.getColorVal("CameraBackgroundColor");
    }

    /// <summary>
    /// Applies single-finger drag scrolling to scrollVector, with inertia after release. Each call
    /// handles one touch phase. When xScroll is set, the horizontal offset also moves, in the
    /// opposite direction to the finger.
    /// </summary>
    private void touchScroll(ref Vector2 scrollVector, bool xScroll)
    {
        // With zero or several fingers no tap is possible, so the selection clears and any
        // remaining fling decays. t goes from 0 to 1 over inertiaDuration; for example, 0.375 s
        // after release with a 0.75 s duration the speed is half the release speed.
        if (Input.touchCount != 1)
        {
            selected = -1;
            if (scrollVelocity != Vector2.zero)
            {
                float t = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
                // The vertical fling stops as soon as the offset reaches the top or the bottom of
                // the content, which is rowsHeight minus the visible list height.
                if (scrollVector.y <= 0 || scrollVector.y >= (rowsHeight - listSize.y)) scrollVelocity.y = 0;
                float velocity = Mathf.Lerp(scrollVelocity.y, 0, t);
                scrollVector.y += velocity * Time.deltaTime;
                if (xScroll)
                {
                    velocity = Mathf.Lerp(scrollVelocity.x, 0, t);
                    scrollVector.x -= velocity * Time.deltaTime *1;
                }
                // After the full inertia duration the fling is cleared, so this branch stops
                // running.
                if (t >= 1f) scrollVelocity = Vector2.zero;
            }
            return;
        }

        // Touch positions are in screen space with y growing upward, so moving the finger up
        // increases scrollVector.y and advances the list.
        Touch touch = Input.touches[0];
        bool isInside = IsTouchInsideList(touch.position);

        // A touch that starts inside the list records the row under it as a tap candidate and
        // stops any fling.
        if (touch.phase == TouchPhase.Began && isInside)
        {
            selected = TouchToRowIndex(touch.position);
            scrollVelocity = Vector2.zero;
            deltaAmount = Vector2.zero;
            previousPos = touch.position;
            timeTouchPhaseStarted = Time.time;
        }
        else if (touch.phase == TouchPhase.Canceled || !isInside)
        {
            // This branch is checked before Moved and Ended, so a touch that moves or ends outside
            // the list only clears the selection and never produces a fling.
            selected = -1;
        }
        else if (touch.phase == TouchPhase.Moved && isInside)
        {
            // Any movement turns the tap into a drag.
            selected = -1;
            deltaAmount += touch.position - previousPos;
            scrollVector.y += (touch.position.y - previousPos.y);
            if(xScroll) scrollVector.x -= (touch.position.x - previousPos.x) * 1;
            previousPos = touch.position;
        }
        else if(touch.phase == TouchPhase.Ended)
        {
            // A touch released inside the list without moving keeps its row selection and starts
            // no fling.
            if (selected > -1 && isInside) return;
            timeTouchPhaseEnded = Time.time;
            // Velocity is the total drag over the time since the finger went down; for example,
            // 300 px in 0.2 s gives 1500 px/s.
            scrollVelocity.y = deltaAmount.y / (timeTouchPhaseEnded - timeTouchPhaseStarted);
            scrollVelocity.x = deltaAmount.x / (timeTouchPhaseEnded - timeTouchPhaseStarted);
        }
    }
    
    /// <summary>
    /// Computes windowRect and listSize for this frame, including the horizontal offset of a
    /// running slide. Width is the screen minus the margins. When that falls below minWindowSize.x,
    /// the margins are reset to centre a window of minimum width, or to zero when even that does
    /// not fit; for example, a 360 px screen with a 400 px minimum gives margins of 0 and a width
    /// of 360.
    /// </summary>
    void DoWindowRect()
    {
        float w = Screen.width - windowMargin.horizontal;

        if (w < minWindowSize.x)
        {
            windowMargin.left = windowMargin.right = (int)(Screen.width - minWindowSize.x) / 2;
            if (windowMargin.left < 0) windowMargin.left = windowMargin.right = 0;
            w = Screen.width - windowMargin.horizontal;
        }

        float h = Screen.height - windowMargin.vertical;

        // Height never goes below the three-row minimum, even if the window then extends past the
        // screen.
        if (h < minWindowSize.y) h = minWindowSize.y;

        float offset = 0;
        if (horizontalSliding)
        {
            // Going back to the list (groupIndex -1): the offset starts at the full width and
            // shrinks, so the list page moves in from the left. For example, a width of 400 at
            // SlidingVelocity 1000 finishes after 0.4 s.
            if (groupIndex < 0)
            {
                offset = w - (Time.time - mCurrentTime) * slidingVelocity;
                if (offset <= 0)
                {
                    offset = 0;
                    horizontalSliding = false;
                }
            }
            else
            {
                // Opening a group: the offset grows from 0 to the width, pushing the list page
                // left while OnGUI draws the group page just to its right.
                offset += (Time.time - mCurrentTime) * slidingVelocity;
                if (offset >= w)
                {
                    offset = w;
                    horizontalSliding = false;
                }
            }
        }
        else
        {
            mCurrentTime = Time.time;
        }

        // windowRect.x is shifted left by the slide offset; listSize is the inner area left after
        // listMargin on both sides.
        windowRect = new Rect(windowMargin.left - offset, windowMargin.top, w, h);
        listSize = new Vector2(windowRect.width - (float)(2 * listMargin.x), windowRect.height - (float)(2 * listMargin.y));
    }

    /// <summary>
    /// Draws LogoTexture at its own size in the bottom-right screen corner with the alpha from
    /// LogoTransparancy, then restores GUI.color so later controls are not faded. It does nothing
    /// when the logo is disabled or no texture is assigned.
    /// </summary>
    public void drawLogo()
    {
        if (!EnableLogo || LogoTexture == null) return;

        var w = LogoTexture.width;
        var h = LogoTexture.height;

        var initialColor = GUI.color;
        GUI.color = new Color(initialColor.r, initialColor.g, initialColor.b, logoTransparancy);
        GUI.DrawTexture(new Rect(Screen.width - w, Screen.height - h, w, h), LogoTexture, ScaleMode.ScaleToFit);
        GUI.color = initialColor;
    }

    /// <summary>
    /// Derives row metrics from the TextHelpFontSize setting. Row height is (font + 10) × 3 on
    /// Android and half that elsewhere, in integer arithmetic; for example, font 21 gives 93 on
    /// Android and 46 elsewhere. It also refreshes the label font cap, the row count, the content
    /// height and the three-row minimum window height for the current groupIndex. The row width of
    /// 100 is replaced by the list width in OnGUI.
    /// </summary>
    public void SetRowSize()
    {
        rowSize.x = 100f;
        if (Application.platform == RuntimePlatform.Android) rowSize.y = (Engine.setting.getIntVal("TextHelpFontSize") + 10) * 3;
        else rowSize.y = (Engine.setting.getIntVal("TextHelpFontSize") + 10) * 3 / 2;
        maxLabelFont = Engine.setting.getIntVal("TextHelpFontSize");
        Vector2 editableRows = Engine.setting.EditableRows(groupIndex);
        numRows = (int)editableRows[0];
        rowsHeight = rowSize.y * editableRows[1];
        minWindowSize.y = rowSize.y * 3f;
    }

    /// <summary>
    /// Draws the logo, then either the settings window or the current browser page at depth
    /// GuiDepht; the previous GUI.depth is restored in every branch.
    /// </summary>
    void OnGUI()
    {
        int depth = GUI.depth;
        GUI.depth = GuiDepht;

        drawLogo();

        if (drawWindow)
        {
            SetRowSize();
            DoWindowRect();

            // Content height is the rows plus the top and bottom list margins, plus one row for
            // the fixed back header when a group page is open.
            float contentHeight = rowsHeight + (float)listMargin.y * 2f;
            int nextWindowId = -1;
            if (groupIndex >= 0)
            {
                lastGroupIndex = groupIndex;
                nextWindowId = Engine.setting.SettingsGroups[groupIndex].windowId;
                contentHeight += rowSize.y;
            }

            // When the content does not fit, 16 px are left for the vertical scrollbar; for
            // example, a list width of 392 gives rows 376 px wide.
            if (windowRect.height >= contentHeight) rowSize.x = listSize.x;
            else rowSize.x = listSize.x - 16f;

            // During a slide both pages are drawn side by side, 8 px apart, and the incoming one
            // gets focus. When going back, nextWindowId stays -1. DoWindow treats any id other
            // than GUIWindowID as a group page and draws lastGroupIndex, so the group being left
            // stays visible as it slides out.
            if (horizontalSliding)
            {
                GUI.Window(GUIWindowID, windowRect, DoWindow, "");
                Rect nextWindowRect = windowRect;
                nextWindowRect.x += windowRect.width + 8f;
                GUI.Window(nextWindowId, nextWindowRect, DoWindow, "");
                GUI.FocusWindow(nextWindowId);
            }
            else
            {
                // Without a slide only one window is drawn: the list under GUIWindowID, or the
                // open group's page under that group's window id.
                nextWindowId = GUIWindowID;
                if (groupIndex >= 0) nextWindowId = Engine.setting.SettingsGroups[lastGroupIndex].windowId;
                GUI.Window(nextWindowId, windowRect, DoWindow, "");
                GUI.FocusWindow(nextWindowId);
            }
            GUI.depth = depth;
        }
        else if (drawLogReader)
        {	
            switch (paginaCorrente) {
          		case Pagina.Cartelle:
		        	Pagina_Cartelle ();
		        	break;
		      	case Pagina.Dati:
			        Pagina_Dati ();
			        break;
		      	case Pagina.Testo:
		        	Pagina_Testo ();
			        break;
	        }
            GUI.depth = depth;
        }
        else GUI.depth = depth;
    }

    /// <summary>
    /// Draws the browser header row, a back button and the page title, and returns the label so the
    /// page can reuse its font and style for its entries. It sets the TextHelp setting to false on
    /// every draw. On the Cartelle page the back button closes the browser, reopens the settings
    /// window and sets TextHelp back to true; on the other pages it steps back one page. It also
    /// stores in marginTop where the page's scroll area must start.
    /// </summary>
    guiLayoutLabel GUI_Header(string text) 
    {
        Engine.setting.setSettingVal("TextHelp", "false");
	    // Width 0 makes GuiLayoutButton size the button to its text and turn the surrounding
	    // spaces into padding.
	    var label =	new guiLayoutLabel(" <<< ");
        label.width = 0f;
        label.style.alignment = TextAnchor.MiddleCenter;
        label.FontSize = Engine.setting.getIntVal("TextHelpFontSize");
        GUILayout.BeginHorizontal("Box");
	    switch(paginaCorrente) {
			case Pagina.Cartelle:
			if(GuiLayoutButton(label)) {
				drawLogReader = false;
				drawWindow = true;
				Engine.setting.setSettingVal("TextHelp", "true");
			}
			break;
			case Pagina.Dati:
			if(GuiLayoutButton(label)){
				paginaCorrente = Pagina.Cartelle;
			}
			break;
			case Pagina.Testo:
			if(GuiLayoutButton(label)){
				paginaCorrente = Pagina.Dati;
			}
			break;
	    }
        // The title label spans the screen width; its measured height plus its font size gives the
        // top of the page content.
        label.width = Screen.width;
        label.Text = text;
        var rect = GuiLayoutLabel(label);
        marginTop = rect.height + label.FontSize;
	    GUILayout.EndHorizontal();
        return label;
    }

    /// <summary>
    /// Lists the folders read in Start as full-width buttons, separated by FontSize - 4 pixels,
    /// inside a scroll area below the header. Pressing one stores its name and switches to the Dati
    /// page.
    /// </summary>
    void Pagina_Cartelle()
	{
        var label = GUI_Header("Scegli una Cartella");
        label.width = Screen.width;
        label.style.alignment = TextAnchor.MiddleCenter;
        float space = label.FontSize - 4;

        float blockWidth = Screen.width - marginLeft * 2;
        float blockHeight = Screen.height - marginTop - space;
		GUILayout.BeginArea (new Rect (marginLeft, marginTop, blockWidth, blockHeight));
		scrollAreaVector = GUILayout.BeginScrollView(scrollAreaVector);
	    foreach(var oggetto in CartelleInfo)
	    {
            GUILayout.Space(space);
            label.Text = oggetto.Name;
            if (GuiLayoutButton(label))
            {
                paginaCorrente = Pagina.Dati;
                cartellaCorrente = oggetto.Name;
            }
	    }
        GUILayout.EndScrollView ();
	    GUILayout.EndArea ();
	}

	/// <summary>
	/// Lists the files in the chosen folder, newest creation time first. The folder is read again
	/// on every GUI event, so files added while the page is open show up. Pressing a file stores
	/// its name and opens the Testo page.
	/// </summary>
	void Pagina_Dati()
	{
        var label = GUI_Header("Scegli un File di " + cartellaCorrente);
        label.width = Screen.width;
        label.style.alignment = TextAnchor.MiddleCenter;
        float space = label.FontSize - 4;

        float blockWidth = Screen.width - marginLeft * 2;
        float blockHeight = Screen.height - marginTop - space;
        GUILayout.BeginArea (new Rect (marginLeft, marginTop, blockWidth, blockHeight));
		scrollAreaVector = GUILayout.BeginScrollView(scrollAreaVector);
		// Path.GetFullPath normalises the path built from the root and the folder name.
		var directorySelected = new DirectoryInfo(Path.GetFullPath(rootDirectory + "/" + cartellaCorrente));	
		var filesInfo = directorySelected.GetFiles("*.*").OfType<FileInfo>().ToList();
		var newList = filesInfo.OrderByDescending(x => x.CreationTime); 
        DatiInfo = newList.ToList();
	    foreach(var oggetto in DatiInfo)
	    {
            GUILayout.Space(space);
            label.Text = oggetto.Name;
            if (GuiLayoutButton(label))
            {
                paginaCorrente = Pagina.Testo;
                fileCorrente = oggetto.Name;
            }
	    }
        GUILayout.EndScrollView();
        GUILayout.EndArea();
	}

	/// <summary>
	/// Shows the whole text of the chosen file in a non-wrapping box inside a scroll area, reading
	/// the file again on every GUI event. If opening or reading fails, the exception message is
	/// shown in place of the text.
	/// </summary>
	void Pagina_Testo()
	{
        string percorso = cartellaCorrente + "/" + fileCorrente;
	    var label = GUI_Header(percorso);
        label.width = Screen.width;
        label.style.alignment = TextAnchor.MiddleCenter;
        float space = label.FontSize - 4;
        float blockWidth = Screen.width - marginLeft * 2;
        float blockHeight = Screen.height - marginTop - space;
        GUILayout.BeginArea (new Rect (marginLeft, marginTop, blockWidth, blockHeight));
		scrollAreaVector = GUILayout.BeginScrollView(scrollAreaVector);
		string testo = "";
        try
        {
            using (var textToRead = new StreamReader(Path.GetFullPath(rootDirectory + "/" + percorso)))
            {
                // Peek returns -1 at the end of the stream, so each remaining line is appended
                // with a newline; an empty file gives an empty box.
                while (textToRead.Peek() >= 0)
                {
                    testo += textToRead.ReadLine() + "\n";
                }
            }
        }
        catch (Exception e)
        {
            testo = "The file could not be read: " + e.Message;
        }
        var textStyle = new GUIStyle(GUI.skin.textArea);
        // The text is 4 points smaller than the header font and does not wrap, so long lines widen
        // the scroll area instead.
        textStyle.fontSize = label.FontSize - 4;
        textStyle.wordWrap = false;
        GUILayout.Box(testo, textStyle);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
	}

    /// <summary>
    /// Window callback for both pages of the settings window. Control sizes are recomputed from
    /// rowSize first, and rowRect starts at the top, so every row helper below lays out from y = 0
    /// within the scroll view. The list page shows one row per settings group. Any other window id
    /// shows the editable settings of lastGroupIndex, with a fixed back header above a shorter
    /// scroll frame.
    /// </summary>
    void DoWindow(int windowID)
    {
        // Sliders are half the row width and height. Checkbox, button and text field heights are
        // 80% of the row, and buttons are 18% of its width; for example, a 600×48 row gives 300×24
        // sliders and 108×38.4 buttons.
        sliderSize.x = rowSize.x * 0.5f;
        sliderSize.y = rowSize.y * 0.5f;
        checkBoxSize.x = checkBoxSize.y = rowSize.y * 0.8f;
        buttonSize.y = rowSize.y * 0.8f;
        buttonSize.x = rowSize.x * 0.18f;
        textFieldSize.y = rowSize.y * 0.8f;
        numberButtonSize.x = numberButtonSize.y = rowSize.y * 0.8f;
        rowRect = new Rect(0, 0f, rowSize.x, rowSize.y);

        if (windowID == this.GUIWindowID) // il gruppo principale
        {
            // The list page has no combo boxes, so it clears the combo height carried over from a
            // group page.
            heightOffset = 0;
            rScrollFrame = new Rect(listMargin.x, listMargin.y, listSize.x, listSize.y);
            Rect scrollerContent = new Rect(0, 0, rowSize.x, rowsHeight);
            scrollPosition = GUI.BeginScrollView(rScrollFrame, scrollPosition, scrollerContent, false, false);
            for (int j = 0; j < Engine.setting.SettingsGroups.Count; j++)
            {
                createLabelMenu(Engine.setting.SettingsGroups[j].id, ">>>", j);
            }
        }
        else // gruppo delle impostazioni
        {
            // Drawn before the scroll view so the header stays fixed; the scroll frame then starts
            // one row lower and is one row shorter.
            createLabelBack(Engine.setting.SettingsGroups[lastGroupIndex].id, "<<<");
            float height = rowRect.height;
            rScrollFrame = new Rect(listMargin.x, listMargin.y + height, listSize.x, listSize.y - height);
            // Uses the combo height gathered in the previous frame, then resets it so this frame's
            // createSelection calls can gather it again.
            Rect scrollerContent = new Rect(0, 0, rowSize.x, rowsHeight + heightOffset);
            heightOffset = 0;
            scrollPosition = GUI.BeginScrollView(rScrollFrame, scrollPosition, scrollerContent, false, false);
            foreach (int sIndex in Engine.setting.SettingsGroups[lastGroupIndex].sBaseIdx)
            {
                var sBase = Engine.setting.SettingsList[sIndex];
                // Settings flagged as not editable take no row at all.
                if (!sBase.editable) continue;
                // Unrecognised guiType values draw nothing and do not move rowRect. Both slider
                // types use the horizontal slider row.
                switch (sBase.guiType)
                {
                    case "ColorPicker":
                        createColorPicker(sBase);
                        break;
                    case "Button":
                        createButton(sBase);
                        break;
                    case "Toggle":
                        createToggle(sBase);
                        break;
                    case "SelectionGrid":
                        createSelection(sBase);
                        break;
                    case "VerticalSlider":
                    case "HorizontalSlider":
                        createSlider(sBase);
                        break;
                    case "Number":
                        createNumber(sBase);
                        break;
                    case "Text":
                        createText(sBase);
                        break;
                    case "FileBrowser":
                        createFileBrowser(sBase);
                        break;
                    case "Point":
                        createPoint(sBase);
                        break;
                    case "Box":
                        createBox(sBase);
                        break;
                    case "Vector":
                        createVector(sBase);
                        break;
                }
            }
        }
        // Closes whichever BeginScrollView branch ran.
        GUI.EndScrollView();
    }

    /// <summary>
    /// Tells whether the current row overlaps the visible part of the scroll view. Its bottom,
    /// extended by heightOffset, must be at or below the scroll position, and its top at or above
    /// the scroll position plus heightFactor frame heights. Callers skip drawing rows that fail,
    /// but still advance rowRect.y so later rows keep their place.
    /// </summary>
    bool rectVisible(float heightFactor)
    {
        if(rowRect.yMax + heightOffset >= scrollPosition.y && 
            rowRect.yMin <= scrollPosition.y + 
            rScrollFrame.height * heightFactor)
            return true;
        return false;
    }

    /// <summary>
    /// Draws one group row in the list page: the group id as a label and a button at the right. The
    /// button opens the group only when it has at least one editable setting and the platform is
    /// not iPhone; it then starts the slide and scrolls the new page to the top.
    /// </summary>
    void createLabelMenu(string labelMenu, string labelButton, int index)
    {
        if (rectVisible(1f))
        {
            float maxWidth = rowSize.x - offsetxMax - buttonSize.x;
            drawLabel(labelMenu, maxWidth);

            if (drawButton(labelButton))
                if (Application.platform != RuntimePlatform.IPhonePlayer && Engine.setting.EditableCount(index) > 0)
                {
                    groupIndex = index;
                    horizontalSliding = true;  
                    scrollPosition = Vector2.zero;
                }
        }
        // Advances even when the row was culled, keeping each row's position tied to its index.
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws the fixed header of a group page: a back button at the left with a 10 px inset, the
    /// group id beside it and a 2 px separator line below. Pressing back, except on iPhone, returns
    /// to the list with a slide and resets the scroll and the combo height. It does not advance
    /// rowRect; DoWindow moves the scroll frame down instead.
    /// </summary>
    void createLabelBack(string labelMenu, string labelButton)
    {
        float fixedSpace = 10;
        float buttonPosY = rowRect.y + (rowSize.y / 2 - buttonSize.y / 2f);
        Rect backButtonRect = new Rect(fixedSpace, buttonPosY, buttonSize.x, buttonSize.y);
        float maxWidth = rowSize.x - offsetxMax - buttonSize.x - 2 * fixedSpace;

        // The label style's background texture draws the separator; it is then removed so the
        // group title itself has no background.
        GUIStyle lineStyle = getLabelStyle();
        Rect lineRect = new Rect(0f, rowRect.y + rowRect.height, rowRect.width, 2);
        lineStyle.border.top = -2;
        lineStyle.border.bottom = 2;
        GUI.Label(lineRect, "", lineStyle);

        lineStyle.normal.background = null;
        Rect labelRect = new Rect(fixedSpace * 2 + buttonSize.x, rowRect.y, maxWidth, rowRect.height);
        drawLabel(labelMenu, labelRect, lineStyle);
        if (drawButton(labelButton, backButtonRect))
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                groupIndex = -1;
                heightOffset = 0;
                horizontalSliding = true;
                scrollPosition = Vector2.zero;
            }
    }

    /// <summary>
    /// Draws a number control at X: a '&lt;' button, a text field and a '&gt;' button, vertically
    /// centred in the row. X advances past the first button and the field, each plus 2 px; callers
    /// add the width of '&gt;' and the gap themselves. Returns number.Executable when the value
    /// changed in this call, otherwise false.
    /// </summary>
    private bool createNumberWidget(SettingManager.settingNumber number, ref float X, float textWidth, string converter)
    {
        Rect up = new Rect(X, rowRect.y + rowRect.height / 2f - numberButtonSize.y / 2f, numberButtonSize.x, numberButtonSize.y);
        bool upActive = drawButton("<", up);
        X += numberButtonSize.x + 2f;

        Rect field = new Rect(X, rowRect.y + rowRect.height / 2f - textFieldSize.y / 2f, textWidth, textFieldSize.y);
        GUIStyle textStyle = getTextStyle();
        float lastValue = number.CurrentValue;
        // Typed text is parsed back with SettingManager.ConvertToFloat and shown with the
        // converter format; for example, "F2" shows 3.14159 as 3.14.
        var stringValue = GUI.TextField(field, number.CurrentValue.ToString(converter), textStyle);
        number.CurrentValue = SettingManager.ConvertToFloat(stringValue);
        GUI.TextField(field, number.CurrentValue.ToString(converter), textStyle);
        X += textWidth + 2f;

        Rect down = new Rect(X, rowRect.y + rowRect.height / 2f - numberButtonSize.y / 2f, numberButtonSize.x, numberButtonSize.y);
        bool downActive = drawButton(">", down);

        // A change made by typing takes precedence over button handling for this call.
        if (lastValue != number.CurrentValue) 
            return number.Executable;

        Event M = Event.current;
        // EventType.Used means a control, here one of the buttons, consumed the mouse event; the
        // pointer position decides which one.
        if (M.type == EventType.Used)
        {
            // For '<': the first press, while the button has not yet reported a click, sets the
            // number active and steps the value down once. The click reported on release, while
            // the number is active, sets it inactive again.
            if (up.Contains(M.mousePosition))
            {
                // Cambiamento di stato pulsante >>>>>>>>
                if (number.Active && upActive) number.SetStatus(false);
                
                // Primo click, il sistema cambia valore e si attiva
                if (!number.Active && !upActive)
                {
                    number.SetStatus(true);
                    number.Decrease();
                    return number.Executable;
                }
            }

            // Same handling for '>', which steps the value up.
            if (down.Contains(M.mousePosition))
            {
                // Cambiamento di stato pulsante >>>>>>>>
                if (number.Active && downActive) number.SetStatus(false);

                // Primo click, il sistema cambia valore e si attiva
                if (!number.Active && !downActive)
                {
                    number.SetStatus(true);
                    number.Increase();
                    return number.Executable;
                }
            }
        }

        // Sistema attivo, clona il click se il pulsante è ancora premuto
        if (number.Active)
        {
            // While the number stays active, each GUI event with the pointer over a button calls
            // the time-based step; moving the pointer off both buttons deactivates it.
            if (up.Contains(M.mousePosition))
            {
                number.DecreaseByTime();
                return number.Executable;
            }

            if (down.Contains(M.mousePosition))
            {
                number.IncreaseByTime();
                return number.Executable;
            }

            number.SetStatus(false);
        }
        return false;
    }

    /// <summary>
    /// Draws a labelled Number setting when its row is visible. A negative accuracy counts as 0.
    /// Unbounded limits (float.MinValue or float.MaxValue) are replaced by 0 and 1000, only for
    /// sizing the text field. The label takes the width left of the widget.
    /// </summary>
    void createNumber(SettingManager.settingBase opt) 
    {
        if (rectVisible(1f))
        {
            var number = (SettingManager.settingNumber)opt.o;
            int accuracy = number.Accuracy > 0 ? number.Accuracy : 0;
            // Accuracy 2 gives the format "F2", two fixed decimals.
            string converter = "F" + accuracy.ToString();
            float minValue = number.MinValue > float.MinValue ? number.MinValue : 0f;
            float maxValue = number.MaxValue < float.MaxValue ? number.MaxValue : 1000f;
            float textWidth = getTextFieldWidth(minValue, maxValue, accuracy);
            float maxWidth = getMaxLabelWidthFor("Number") - textWidth;
            drawLabel(opt.label, maxWidth);
            float X = maxWidth;
            createNumberWidget(number, ref X, textWidth, converter);
        }
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws a Text setting as a label and a centred text field sized to the current value plus 8
    /// px, so the field width follows the text as it is edited. Changes are stored in the setting
    /// without raising a setting event.
    /// </summary>
    void createText(SettingManager.settingBase opt)
    {
        if (rectVisible(1f))
        {
            var text = (SettingManager.settingText)opt.o;
            float textWidth = getLabelStyle().CalcSize(new GUIContent(text.CurrentValue)).x;
            float maxWidth = rowSize.x - offsetxMax - textWidth - 8;
            drawLabel(opt.label, maxWidth);
            Rect rect = new Rect(maxWidth, rowRect.y + rowRect.height / 2f - textFieldSize.y / 2f, textWidth + 8, textFieldSize.y);
            GUIStyle textStyle = this.getTextStyle();
            textStyle.alignment = TextAnchor.MiddleCenter;

            text.CurrentValue = GUI.TextField(rect, text.CurrentValue, textStyle);
        }
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws a FileBrowser setting: a label, an editable path field and a Browse button, which
    /// raises the setting's event except on iPhone. The path field is at most 70% of the row width.
    /// For this row buttonSize.x is narrowed to the larger of 60 px and the usual width minus 60,
    /// then restored after the button is drawn.
    /// </summary>
    void createFileBrowser(SettingManager.settingBase opt)
    {
        if (rectVisible(1f))
        {
            var fileBrowser = (SettingManager.settingFileBrowser)opt.o;
            var labelStyle = getLabelStyle();
            labelStyle.alignment = TextAnchor.MiddleLeft;
            string label = opt.label + fileBrowser.CurrentValue + "   Browse   ";
            // The wrapped text is discarded. The call is made for its side effect of shrinking
            // labelStyle's font until the combined text fits, and that font size is then copied to
            // the path field.
            getWrappedString(label, rowRect.width - offsetxMax - buttonSize.x, ref labelStyle);
            float textWidth = labelStyle.CalcSize(new GUIContent(fileBrowser.CurrentValue)).x;
            if (textWidth > rowRect.width * 0.7f) textWidth = rowRect.width * 0.7f;
            float tempWidth = buttonSize.x;
            buttonSize.x = Mathf.Max(buttonSize.x - 60f, 60f);
            float maxWidth = rowRect.width - offsetxMax - textWidth - 32f - buttonSize.x;
            drawLabel(opt.label, maxWidth);

            Rect rect = new Rect(maxWidth, rowRect.y + rowRect.height / 2f - textFieldSize.y / 2f, textWidth + 8, textFieldSize.y);
            GUIStyle textStyle = getTextStyle();
            textStyle.fontSize = labelStyle.fontSize;
            textStyle.alignment = TextAnchor.MiddleLeft;
            textStyle.wordWrap = true;
            fileBrowser.CurrentValue = GUI.TextField(rect, fileBrowser.CurrentValue, textStyle);
            
            bool browse = drawButton("Browse");
            buttonSize.x = tempWidth;
            if (browse)
                if (Application.platform != RuntimePlatform.IPhonePlayer)
                    Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
        }
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws a Point setting over three rows: a header with the setting label and X, Y and Z tags,
    /// then Position and Rotation rows of three number widgets each. Each text field is as wide as
    /// eight '#' characters, and the label width is what remains after three fields and their
    /// buttons. The header row is tested for visibility separately from each value row.
    /// </summary>
    void createPoint(SettingManager.settingBase opt)
    {
        var point = (SettingManager.settingPoint)opt.o;
        SettingManager.settingVector vector = point.position;
        string label = "Position";
        int accuracy = point.PositionAccuracy > 0 ? point.PositionAccuracy : 0;

        GUIContent intPlaceHolder = new GUIContent(new string('#', 8));
        var textWidth = getTextStyle().CalcSize(intPlaceHolder).x;
        var maxLabelWidth = getMaxLabelWidthFor("Point") - textWidth * 3f;

        if (rectVisible(1f))
        {
            drawLabel(opt.label, maxLabelWidth);

            GUIStyle tagStyle = getLabelStyle();
            tagStyle.border = roZero;
            tagStyle.normal.background = null;
            tagStyle.alignment = TextAnchor.MiddleCenter;

            var tagWidth = tagStyle.CalcSize(new GUIContent("##")).x;
            // Centres the X tag over the first text field. Each further tag moves by 2 × (button +
            // 2 + 8) + field width. With numberButtonSpace = 2 this equals the widget step of
            // button + 2 + field + 2 + button + 16, so the tags stay aligned with the fields.
            float X = maxLabelWidth + numberButtonSize.x + numberButtonSpace + (textWidth / 2f) - (tagWidth / 2f);

            Rect xTagrect = new Rect(X, rowRect.y, tagWidth, rowRect.height);
            GUI.Label(xTagrect, "X", tagStyle);
            xTagrect.x += ((numberButtonSize.x + numberButtonSpace + 8f) * 2f + textWidth);
            GUI.Label(xTagrect, "Y", tagStyle);
            xTagrect.x += ((numberButtonSize.x + numberButtonSpace + 8f) * 2f + textWidth);
            GUI.Label(xTagrect, "Z", tagStyle);
        }
        rowRect.y += rowRect.height;

        SettingManager.settingVector[] settings = { point.position, point.rotation };
        int[] accuracies = { point.PositionAccuracy, point.RotationAccuracy };
        string[] labels = { "Position", "Rotation" };

        for (int i = 0; i < 2; i++)
        {
            if (rectVisible(1f))
            {
                vector = settings[i];
                label = labels[i];
                accuracy = accuracies[i] > 0 ? accuracies[i] : 0;
                string converter = "F" + accuracy.ToString();

                drawLabel(label, maxLabelWidth);

                float X = maxLabelWidth;
                // Draws exactly three widgets, for indices 0, 1 and 2 of the vector's values.
                for (int j = 0; ; j++)
                {
                    var number = vector.values[j];                    
                    createNumberWidget(number, ref X, textWidth, converter);

                    // Skips past the '>' button plus a 16 px gap to reach the next widget.
                    X += numberButtonSize.x + (16);
                    if (j == 2) break;
                }
            }
            rowRect.y += rowRect.height;
        }
    }

    /// <summary>
    /// Draws a Box setting the same way as a Point, with Min and Max rows instead of Position and
    /// Rotation; both rows share the box's single Accuracy.
    /// </summary>
    void createBox(SettingManager.settingBase opt)
    {
        var point = (SettingManager.settingBox)opt.o;
        SettingManager.settingVector vector = point.min;
        string label = "Min";
        int accuracy = point.Accuracy > 0 ? point.Accuracy : 0;

        GUIContent intPlaceHolder = new GUIContent(new string('#', 8));
        var textWidth = getTextStyle().CalcSize(intPlaceHolder).x;
        var maxLabelWidth = getMaxLabelWidthFor("Point") - textWidth * 3f;

        if (rectVisible(1f))
        {
            drawLabel(opt.label, maxLabelWidth);

            GUIStyle tagStyle = getLabelStyle();
            tagStyle.border = roZero;
            tagStyle.normal.background = null;
            tagStyle.alignment = TextAnchor.MiddleCenter;

            var tagWidth = tagStyle.CalcSize(new GUIContent("##")).x;
            float X = maxLabelWidth + numberButtonSize.x + numberButtonSpace + (textWidth / 2f) - (tagWidth / 2f);

            Rect xTagrect = new Rect(X, rowRect.y, tagWidth, rowRect.height);
            GUI.Label(xTagrect, "X", tagStyle);
            xTagrect.x += ((numberButtonSize.x + numberButtonSpace + 8f) * 2f + textWidth);
            GUI.Label(xTagrect, "Y", tagStyle);
            xTagrect.x += ((numberButtonSize.x + numberButtonSpace + 8f) * 2f + textWidth);
            GUI.Label(xTagrect, "Z", tagStyle);
        }
        rowRect.y += rowRect.height;

        SettingManager.settingVector[] settings = { point.min, point.max };
        string[] labels = { "Min", "Max" };

        for (int i = 0; i < 2; i++)
        {
            if (rectVisible(1f))
            {
                vector = settings[i];
                label = labels[i];
                string converter = "F" + accuracy.ToString();

                drawLabel(label, maxLabelWidth);

                float X = maxLabelWidth;
                for (int j = 0; ; j++)
                {
                    var number = vector.values[j];
                    createNumberWidget(number, ref X, textWidth, converter);

                    X += numberButtonSize.x + (16);
                    if (j == 2) break;
                }
            }
            rowRect.y += rowRect.height;
        }
    }

    /// <summary>
    /// Draws a Vector setting whose values are laid out in a grid; each cell is a name tag above a
    /// number widget. The column count is 2 for an even count, 3 for a multiple of 3, 5 for a
    /// multiple of 5 and 3 otherwise; for example, 4 values give 2 columns, 9 give 3 and 7 give 3.
    /// Widths, format and field size come from the first value only, and any widget change raises
    /// the setting's event. An empty vector draws nothing and takes no space.
    /// </summary>
    void createVector(SettingManager.settingBase opt)
    {
        SettingManager.settingVector vector = (SettingManager.settingVector)opt.o;
        int count = vector.values.Count;
        if (count <= 0) return;

        int columns = 3;
        if ((count % 2) == 0) columns = 2;
        else if ((count % 3) == 0) columns = 3;
        else if ((count % 5) == 0) columns = 5;

        // Each grid line takes half a row for tags and a full row for widgets, so the label block
        // is 1.5 rows per line; for example, 7 values in 3 columns give 3 lines and 4.5 rows.
        float rows = 1.5f * Mathf.CeilToInt(count / (float)columns);
        // Width left for the label after the buttons and gaps of all columns; the field widths are
        // subtracted once textWidth is known.
        float adjust = rowSize.x - offsetxMax -
                        (numberButtonSize.x + numberButtonSpace) * 2 * columns - 
                        numberButtonSpace * 8 * (columns-1);

        int accuracy = vector.values[0].Accuracy > 0 ? vector.values[0].Accuracy : 0;
        string converter = "F" + accuracy.ToString();
        float minValue = vector.values[0].MinValue > float.MinValue ? vector.values[0].MinValue : 0f;
        float maxValue = vector.values[0].MaxValue < float.MaxValue ? vector.values[0].MaxValue : 1000f;
        float textWidth = getTextFieldWidth(minValue, maxValue, accuracy);
        adjust -= (textWidth * columns);
        GUIStyle tagStyle = getLabelStyle();
        tagStyle.alignment = TextAnchor.UpperLeft;
        // The label is drawn top-aligned across the whole block height, pushed down 12 px.
        tagStyle.contentOffset = new Vector2(0, 12);
        Rect rect = new Rect(0f, rowRect.y, rowRect.xMax, rowRect.height * rows);
        drawLabel(opt.label, rect, adjust, tagStyle);
        tagStyle.contentOffset = new Vector2(0, 4);
        tagStyle.border = roZero;
        tagStyle.normal.background = null;
        tagStyle.alignment = TextAnchor.MiddleCenter;

        // Each pass draws one grid line: first the tags for up to columns values, then, after
        // rewinding index to tempIndex, the widgets for the same values. Tags are drawn without a
        // visibility check.
        int index = 0;
        while (index < count)
        {
            int tempIndex = index;
            float X = adjust + numberButtonSize.x + numberButtonSpace + (textWidth / 2f);
            for (int j = 0; ; j++)
            {
                SettingManager.settingNumber number = vector.values[index];
                var tagWidth = tagStyle.CalcSize(new GUIContent(number.Label)).x;
                // Centres each tag over its field using the same per-column step as createPoint's
                // tags.
                var calcX = X + ((numberButtonSize.x + numberButtonSpace + 8f) * 2 + textWidth) * j - (tagWidth / 2f);

                GUI.Label(new Rect(calcX, rowRect.y, tagWidth, rowRect.height * 0.5f), number.Label, tagStyle);
                if (++index >= count) break;
                if (j == columns - 1) break;
            }
            rowRect.y += rowRect.height * 0.5f;

            index = tempIndex;
            X = adjust;
            for (int j = 0; ; j++)
            {
                if (rectVisible(1f))
                {
                    SettingManager.settingNumber number = vector.values[index];
                    if (createNumberWidget(number, ref X, textWidth, converter))
                        Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
                    X += numberButtonSize.x + (16);
                }
                if (++index >= count) break;
                if (j == columns - 1) break;
            }
            rowRect.y += rowRect.height;
        }
    }

    /// <summary>
    /// Draws a SelectionGrid setting as a label and a combo box at the right. The button width is
    /// the row width split in proportion to the longest item and the label length; for example, a
    /// 600 px row with a 12-character label and an 8-character longest item gives 240 px.
    /// buttonSize.x is reset to 18% of the row afterwards. A change of the selected index raises
    /// the setting's event.
    /// </summary>
    void createSelection(SettingManager.settingBase opt)
    {
        SettingManager.settingSelection sel = (SettingManager.settingSelection)opt.o;
        float dropDown = 0;

        // oltre alla grandezza del pulsante reale la mindrop population espande la grandezza nel momento di 
        // apertura della tendina in modo da rendere cliccabili tutti gli elementi nella tendina 
        if (sel.comboBoxControl.isOpened())
        {
            dropDown = sel.comboBoxControl.getListHeight();
        }

        // se è stato aperto il comboBox, l'altezza della tendina
        // aumenta la grandezza del rect
        heightOffset += dropDown;

        if (rectVisible(1f))
        {
            int strLength = sel.MaxLabelLength();
            buttonSize.x = rowSize.x * strLength / (opt.label.Length + strLength);
            float maxWidth = rowSize.x - offsetxMax - buttonSize.x;
            drawLabel(opt.label, maxWidth);

            float x = rowRect.xMax - offsetxMax - buttonSize.x;
            float y = rowRect.y + (rowSize.y / 2 - buttonSize.y / 2f);
            Rect labelRect = new Rect(x, y, buttonSize.x, buttonSize.y);
            GUIStyle comboStyle = getComboStyle();

            // Wrapping each item text against the button width serves only to shrink comboStyle's
            // font until the longest item fits.
            foreach (var icon in sel.comboBoxControl.listContent)
                getWrappedString(icon.text, buttonSize.x, ref comboStyle);

            var lastIndex = sel.comboBoxControl.SelectedItemIndex;

            sel.comboBoxControl.SetStyle(comboStyle);

            sel.comboBoxControl.SetRect(labelRect);
            // Style and rectangle are set on the control on every draw, before Show draws it.
            sel.comboBoxControl.Reset();
            sel.comboBoxControl.Show();
            if (sel.comboBoxControl.SelectedItemIndex != lastIndex)
            {
                Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
            }
            buttonSize.x = rowSize.x * 0.18f;
        }

        // An open list pushes every following row down by its height.
        rowRect.y += rowRect.height + dropDown;
    }

    /// <summary>
    /// Draws a layout label, wrapping the text to label.width or, when width is 0, to its unwrapped
    /// text width. The style is copied first, so font shrinking done by wrapping leaves label.style
    /// unchanged. Returns the last layout rectangle with its height replaced by the text height in
    /// a text field style of the same font.
    /// </summary>
    public Rect GuiLayoutLabel(guiLayoutLabel label)
    {
        GUIStyle genericLabel = new GUIStyle(label.style);
        float currentWidth = label.width > 0 ? label.width : label.textSize.x;
        string newString = getWrappedString(label.Text, currentWidth, ref genericLabel);
        currentWidth = label.width > 0 ? label.width : label.style.CalcSize(new GUIContent(newString)).x;
        GUILayout.Label(newString, genericLabel, GUILayout.MaxWidth(currentWidth), GUILayout.MinWidth(label.minwidth));
        return GuiLastLabelRect(newString, genericLabel.fontSize);
    }

    public Rect GuiLastLabelRect(string text, int fontSize)
    {
        GUIStyle textStyle = new GUIStyle(GUI.skin.textField);
        textStyle.fontSize = fontSize;
        GUIContent content = new GUIContent(text);
        Rect startRect = GUILayoutUtility.GetLastRect();
        startRect.height = textStyle.CalcSize(content).y;
        return startRect;
    }

    public bool GuiLayoutButton(guiLayoutLabel label)
    {
        return GuiLayoutButton(label, normalButtonTextColor, activeButtonTextColor);
    }

    /// <summary>
    /// Builds a centred button style with one colour for normal text and another for hover and
    /// pressed text, at the label's font size.
    /// </summary>
    public bool GuiLayoutButton(guiLayoutLabel label, Color normalTextColor, Color activeTextColor)
    {
        GUIStyle textStyle = new GUIStyle(GUI.skin.button);
        textStyle.alignment = TextAnchor.MiddleCenter;
        textStyle.normal.textColor = normalTextColor;
        textStyle.hover.textColor = activeTextColor;
        textStyle.active.textColor = activeTextColor;

        textStyle.fontSize = label.style.fontSize;
        return GuiLayoutButton(label, textStyle);
    }

    /// <summary>
    /// With a positive label width, the text is wrapped to it and the button is capped at that
    /// width. Otherwise leading and trailing spaces become padding: half their count in 'X' widths
    /// on each side. For example, " &lt;&lt;&lt; " has two spaces, so one 'X' width is added left
    /// and right and the text drawn is "&lt;&lt;&lt;". A positive label.height sets a minimum
    /// height. The padding change alters the style passed in.
    /// </summary>
    public bool GuiLayoutButton(guiLayoutLabel label, GUIStyle style)
    {
        string newString = label.Text;
        
        if (label.width > 0)
        {
            newString = getWrappedString(newString, label.width, ref style);
            if (label.height > 0f) return GUILayout.Button(newString, style, GUILayout.MaxWidth(label.width), GUILayout.MinHeight(label.height));
            return GUILayout.Button(newString, style, GUILayout.MaxWidth(label.width));

        }

        string trimmedText = newString.Trim();
        int offsetSpace = newString.Length - trimmedText.Length;
        if (offsetSpace > 0)
        {
            GUIContent noSpace = new GUIContent(new string('X', offsetSpace / 2));
            int leftOffset = (int)style.CalcSize(noSpace).x;
            style.padding.left += leftOffset;
            style.padding.right += leftOffset;
        }

        GUIContent content = new GUIContent(newString);
        newString = trimmedText;
        if (label.height > 0f) return GUILayout.Button(newString, style, GUILayout.MaxWidth(style.CalcSize(content).x), GUILayout.MinHeight(label.height));
        return GUILayout.Button(newString, style, GUILayout.MaxWidth(style.CalcSize(content).x));

    }

    /// <summary>
    /// The text field overloads default to no length limit and the label before the field.
    /// </summary>
    public string GuiLayoutTextField(string value, guiLayoutLabel label, bool textArea = false)
    {
        return GuiLayoutTextField(value, label, 0, true, textArea);
    }

    public string GuiLayoutTextField(string value, guiLayoutLabel label, bool labelBefore, bool textArea = false)
    {
        return GuiLayoutTextField(value, label, 0, labelBefore, textArea);
    }

    public string GuiLayoutTextField(string value, guiLayoutLabel label, int maxLenght, bool textArea = false)
    {
        return GuiLayoutTextField(value, label, maxLenght, true, textArea);
    }
    /// <summary>
    /// Passes maxLenght also as maxWidth, so the field is as wide as that many 'X' characters.
    /// </summary>
    public string GuiLayoutTextField(string value, guiLayoutLabel label, int maxLenght, bool labelBefore, bool textArea = false)
    {
        return GuiLayoutTextField(value, label, maxLenght, maxLenght, labelBefore, textArea);
    }

    /// <summary>
    /// Builds a text field style with the label's colour for every state and the label's font,
    /// alignment and wrapping. maxWidth is a character count, turned into the pixel width of that
    /// many 'X' in the label style; for example, 10 gives the width of ten X. With empty label text
    /// only the field is drawn; otherwise label and field share a horizontal group in the order
    /// given by labelBefore.
    /// </summary>
    public string GuiLayoutTextField(string value, guiLayoutLabel label, int maxLenght, float maxWidth, bool labelBefore, bool textArea = false)
    {
        GUIStyle textStyle = new GUIStyle(GUI.skin.textField);
        textStyle.fontSize = label.style.fontSize;
        textStyle.normal.textColor = label.Color;
        textStyle.hover.textColor = label.Color;
        textStyle.onNormal.textColor = label.Color;
        textStyle.active.textColor = label.Color;
        textStyle.onHover.textColor = label.Color;
        textStyle.onActive.textColor = label.Color;
        textStyle.focused.textColor = label.Color;
        textStyle.onFocused.textColor = label.Color;


        textStyle.alignment = label.style.alignment;
        textStyle.wordWrap = label.style.wordWrap;        
        GUIContent noSpace = new GUIContent(new string('X', Mathf.RoundToInt(maxWidth)));
        maxWidth = label.style.CalcSize(noSpace).x;

        if (label.Text.Length == 0)
        {
            return GuiLayoutTextField(value, maxLenght, maxWidth, label.maskChar, textStyle, textArea);
        }

        GUILayout.BeginHorizontal();

        if (labelBefore)
        {
            GuiLayoutLabel(label);
            value = GuiLayoutTextField(value, maxLenght, maxWidth, label.maskChar, textStyle, textArea);
        }
        else
        {
            value = GuiLayoutTextField(value, maxLenght, maxWidth, label.maskChar, textStyle, textArea);
            // When the label follows the field, its style is left-aligned; this changes the
            // caller's label.
            label.style.alignment = TextAnchor.MiddleLeft;
            GuiLayoutLabel(label);
        }
        GUILayout.EndHorizontal();

        return value;
    }

    /// <summary>
    /// A maskChar of ' ' means plain text; any other character draws a password field with that
    /// mask at the height of one line. A maxLenght above 0 limits the characters and caps the
    /// width; 0 leaves both open. textArea only matters for plain text.
    /// </summary>
    public string GuiLayoutTextField(string value, int maxLenght, float maxWidth, char maskChar, GUIStyle textStyle, bool textArea =false)
    {
        GUIContent char_With_Max_Height = new GUIContent("X");
        var height = textStyle.CalcSize(char_With_Max_Height).y;

        if (maxLenght > 0)
        {
            if (maskChar == ' ')
            {
                if(textArea) return GUILayout.TextArea(value, maxLenght, textStyle, GUILayout.MaxWidth(maxWidth));
                return GUILayout.TextField(value, maxLenght, textStyle, GUILayout.MaxWidth(maxWidth));
            }
            return GUILayout.PasswordField(value, maskChar, maxLenght, textStyle, GUILayout.Height(height), GUILayout.MaxWidth(maxWidth));
        }
        if (maskChar == ' ')
        {
            if (textArea) return GUILayout.TextArea(value, textStyle);
            return GUILayout.TextField(value, textStyle);
        }
        return GUILayout.PasswordField(value, maskChar, textStyle, GUILayout.Height(height));
    }

    public bool GuiLayoutToggle(bool value)
    {
        return GuiLayoutToggle(value, new guiLayoutLabel(""));
    }

    /// <summary>
    /// Draws a checkbox beside a copy of the label; the box is square and sized to the label's text
    /// height. The copy gets its own text width, so the caller's label is unchanged.
    /// </summary>
    public bool GuiLayoutToggle(bool value, guiLayoutLabel label, bool labelBefore = true)
    {
        guiLayoutLabel genericLabel = new guiLayoutLabel(label);
        
        genericLabel.width = genericLabel.textSize.x;
        float height = genericLabel.textSize.y;
        GUILayout.BeginHorizontal();
        if (labelBefore)
        {
            GuiLayoutLabel(genericLabel);
            value = GUILayout.Toggle(value, " ", getToggleStyle(), GUILayout.Width(height), GUILayout.Height(height));
        }
        else
        {
            value = GUILayout.Toggle(value, " ", getToggleStyle(), GUILayout.Width(height), GUILayout.Height(height));
            GuiLayoutLabel(genericLabel);
        }
        GUILayout.EndHorizontal();
        return value;
    }

    /// <summary>
    /// Draws a toggle that looks like a button. The normal and active backgrounds of the button
    /// skin are swapped in a local style, so the off state uses the pressed look. Off text is grey
    /// and on text uses normalButtonTextColor; a positive label.width fixes the width.
    /// </summary>
    public bool GuiLayoutToggleButton(bool value, guiLayoutLabel label)
    {
        GUIStyle textStyle = new GUIStyle(GUI.skin.button);
        textStyle.alignment = TextAnchor.MiddleCenter;
        textStyle.onNormal.textColor = normalButtonTextColor;
        textStyle.normal.textColor = Color.gray;
        Texture2D tempBackground = textStyle.active.background;
        Texture2D background = textStyle.normal.background;
        textStyle.normal.background = tempBackground;
        textStyle.active.background = background;

        textStyle.fontSize = label.style.fontSize;
        Vector2 textSize = textStyle.CalcSize(new GUIContent(label.Text));
        if (label.width > 0f) textSize.x = label.width;
        bool result = GUILayout.Toggle(value, label.Text, textStyle, GUILayout.Width(textSize.x), GUILayout.Height(textSize.y));

        textStyle.normal.background = background;
        textStyle.active.background = tempBackground;
        return result;
    }

    /// <summary>
    /// The menu overloads default to an empty label and the whole screen as the area.
    /// </summary>
    public void GuiLayoutMenu(SettingManager.MenuGrid Menu, bool compact = false, int MinWidth = 0)
    {
        GuiLayoutMenu(new guiLayoutLabel(""), Menu, compact, MinWidth);
    }

    public void GuiLayoutMenu(SettingManager.MenuGrid Menu, Rect Area, bool compact = false, int MinWidth = 0)
    {
        GuiLayoutMenu(new guiLayoutLabel(""), Menu, Area, compact, MinWidth);
    }

    public void GuiLayoutMenu(guiLayoutLabel sLabel, SettingManager.MenuGrid Menu, bool compact = false, int MinWidth = 0)
    {
        GuiLayoutMenu(sLabel, Menu, new Rect(0, 0, Screen.width, Screen.height), compact, MinWidth);
    }

    /// <summary>
    /// Draws a MenuGrid as side-by-side columns of selection grids in combo style. In compact mode
    /// the area is grown to fit the compact size plus MinWidth 'X' widths per column, and columns
    /// are at least that wide. Otherwise columns share one width, which is reduced when the grid
    /// would exceed the screen; for example, a 1200 px screen with 4 columns and a 30 px minWidth
    /// gives 1200/4 - 4 - 30 = 266 px. Disabled columns are drawn but their clicks are ignored.
    /// </summary>
    public void GuiLayoutMenu(guiLayoutLabel sLabel, SettingManager.MenuGrid Menu, Rect LayoutArea, bool compact = false, int MinWidth = 0)
    {
        GUIStyle textStyle = getComboStyle(sLabel.textSize.y);
        string minString = "";
        minString = minString.PadLeft(MinWidth, 'X');
        var minWidth = textStyle.CalcSize(new GUIContent(minString)).x;
        Vector2 gridSize = Menu.GetGridSize();
        if (compact)
        {
            Vector2 fixedSize = Menu.GetCompactSize(textStyle);
            Vector2 size = new Vector2(fixedSize.x + (minWidth * gridSize.x), gridSize.y * (fixedSize.y + minWidth));
            if (LayoutArea.width < size.x) LayoutArea.width = size.x;
            if (LayoutArea.height < size.y) LayoutArea.height = size.y;
            GUILayout.BeginArea(LayoutArea);
            GUILayout.BeginHorizontal();
            foreach (var column in Menu.Columns)
            {
                float width = Mathf.Max(Menu.GetAreaSize(column, textStyle).x, minWidth);

                // Passing -1 as the selection means nothing is highlighted, and the call returns
                // -1 unless an entry is clicked this frame.
                var choice = GUILayout.SelectionGrid(-1, column.GetVisible().ToArray(), 1, textStyle, GUILayout.Width(width));
                if (!column.Enabled) continue;
                if (GuiLayoutMenuAction(Menu, column, choice))
                    Menu.SetSelectedItem(column, column.GetVisible()[choice]);
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
        else
        {
            Vector2 areaSize = Menu.GetAreaSize(textStyle);
            if (gridSize.x * (areaSize.x + minWidth) > Screen.width) areaSize.x = -minWidth + (Screen.width / gridSize.x) - gridSize.x;

            GUILayout.BeginHorizontal();
            foreach (var column in Menu.Columns)
            {
                float width = Mathf.Max(Menu.GetAreaSize(column, textStyle).x, areaSize.x);
                var choice = GUILayout.SelectionGrid(-1, column.GetVisible().ToArray(), 1, textStyle, GUILayout.Width(width));
                if (!column.Enabled) continue;
                if (GuiLayoutMenuAction(Menu, column, choice))
                    Menu.SetSelectedItem(column, column.GetVisible()[choice]);
            }
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Interprets a click in a column. Entry 0 toggles the column, opening its submenu when it is
    /// not visible and resetting the menu otherwise, and returns false. An entry above 0 returns
    /// true so the caller selects it; -1 (no click) returns false.
    /// </summary>
    private bool GuiLayoutMenuAction(SettingManager.MenuGrid Menu, SettingManager.MenuColumn menu, int selected)
    {
        if (selected == 0)
        {
            if (!menu.Visible)
                Menu.ActivateSubMenu(menu);
            else
                Menu.Reset();
            return false;
        }
        if (selected > 0) return true;
        return false;
    }

    public string GuiLayoutSelection(SettingManager.settingSelection selection)
    {
        return GuiLayoutSelection(new guiLayoutLabel(""), selection, false);
    }

    /// <summary>
    /// Draws a label and a combo box directly to its right, placed from the label's layout
    /// rectangle shifted by sLabel.width or the measured label width. The combo box is drawn at an
    /// absolute rectangle, so spaceOnRightSide reserves its width plus 32 px in the layout. An open
    /// list adds its height to heightOffset.
    /// </summary>
    public string GuiLayoutSelection(guiLayoutLabel sLabel, SettingManager.settingSelection selection, bool spaceOnRightSide = false)
    {
        // oltre alla grandezza del pulsante reale la mindrop population espande la grandezza nel momento di 
        // apertura della tendina in modo da rendere cliccabili tutti gli elementi nella tendina 
        if(selection.comboBoxControl.isOpened())
        {
            heightOffset += selection.comboBoxControl.getListHeight();
        }

        guiLayoutLabel label = new guiLayoutLabel(sLabel);
        Rect centerRect = GuiLayoutLabel(label);
        centerRect.x += ((sLabel.width > 0) ? sLabel.width : centerRect.width);

        var boxsize = DrawSelectionBox(label.textSize.y, selection);
        centerRect.width = boxsize.x;
        centerRect.height = boxsize.y;
        selection.comboBoxControl.SetRect(centerRect);
        selection.comboBoxControl.Reset();
        selection.comboBoxControl.Show();
        if (spaceOnRightSide)
            GUILayout.Space(centerRect.width + 32);
        return selection.CurrentValue;
    }

    /// <summary>
    /// Variant that places the label and combo box within Area. The spare width, Area width minus
    /// label and box, goes before them in full for Right, half for Center and not at all otherwise.
    /// </summary>
    public string GuiLayoutSelection(guiLayoutLabel sLabel, SettingManager.settingSelection selection, Rect Area, TextAlignment alignment)
    {
        // oltre alla grandezza del pulsante reale la mindrop population espande la grandezza nel momento di 
        // apertura della tendina in modo da rendere cliccabili tutti gli elementi nella tendina 
        if (selection.comboBoxControl.isOpened())
        {
            heightOffset += selection.comboBoxControl.getListHeight();
        }

        guiLayoutLabel label = new guiLayoutLabel(sLabel);
        float minLabelWidth = label.width > 0 ? label.width : label.textSize.x;


        var persorspective = DrawSelectionBox(label.textSize.y, selection);
        var extraWidth = Area.width - minLabelWidth - persorspective.x;

        GUILayout.BeginHorizontal();

        switch (alignment)
        {
            case TextAlignment.Center:
                GUILayout.Space(extraWidth / 2);
                break;
            case TextAlignment.Right:
                GUILayout.Space(extraWidth);
                break;
            default:
                break;
        }

        Rect centerRect = GuiLayoutLabel(label);
        Rect boxRect = new Rect(centerRect.x + centerRect.width, centerRect.y, persorspective.x, persorspective.y);
        selection.comboBoxControl.SetRect(boxRect);
        selection.comboBoxControl.Reset();
        selection.comboBoxControl.Show();

        GUILayout.EndHorizontal();
        return selection.CurrentValue;
    }

    public Color GuiLayoutColor(guiLayoutLabel sLabel, SettingManager.settingColor colorPicker)
    {
        return GuiLayoutColor(sLabel, colorPicker, 2);
    }

    /// <summary>
    /// Draws a label, a colour preview square three slider-heights wide and sliders for R, G and B
    /// in 0..1 with the given accuracy; alpha has no slider and keeps its value. Each slider writes
    /// its channel back to colorPicker.CurrentValue before the next one reads it.
    /// </summary>
    public Color GuiLayoutColor(guiLayoutLabel sLabel, SettingManager.settingColor colorPicker, int accuracy)
    {
        Vector2 sliderSize = sLabel.style.CalcSize(new GUIContent(" X "));
        // The preview uses texColor[4] filled with the current colour.
        Color currentColor = new Color(colorPicker.CurrentValue[0], colorPicker.CurrentValue[1], colorPicker.CurrentValue[2], colorPicker.CurrentValue[3]);
        setBackgroundColor(colorPicker.texColor[4], currentColor); // Old update color 
        GUIStyle textstyle = getTextStyle();
        Texture2D background = new Texture2D(16, 16);
        background.SetPixels(colorPicker.texColor[4].GetPixels());
        background.Apply();
        textstyle.normal.background = background;
        UnityEngine.Object.Destroy(background);

        GUILayout.BeginHorizontal();
        GuiLayoutLabel(sLabel);
        GUILayout.Label("", textstyle, GUILayout.Width(sliderSize.y * 3), GUILayout.Height(sliderSize.y * 3));

        Color[] pixelColor = new Color[] { Color.red, Color.green, Color.blue, Color.grey };
        string[] colorString = new string[] { "R", "G", "B", "A" };

        SettingManager.settingSlider slider = new SettingManager.settingSlider();

        GUILayout.BeginVertical();
        for (int i = 0; i < 3; i++)
        {

            GUILayout.BeginHorizontal();
            Color tempColor = colorPicker.CurrentValue;

            slider.Init(accuracy, tempColor[i], 0, 1);

            GUILayout.Label(colorString[i], getTextStyle(pixelColor[i], sliderSize.y), GUILayout.Width(sliderSize.x));

            tempColor[i] = GuiLayoutSlider(slider);

            colorPicker.CurrentValue = tempColor;
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        return colorPicker.CurrentValue;
    }


    /// <summary>
    /// Measures the combo items in a style fitted to height and returns the largest item width and
    /// height plus 4 px, the size of the closed box. The wrapping loop may shrink the style's font
    /// before the style is set on the control.
    /// </summary>
    private Vector2 DrawSelectionBox(float height, SettingManager.settingSelection selection)
    {
        GUIStyle comboStyle = getComboStyle(height);
        float maxIconWidth = 0, maxIconHeight = 0;
        foreach (var iconText in selection.comboBoxControl.listContent)
        {
            Vector2 iconSize = comboStyle.CalcSize(iconText);
            if (iconSize.x > maxIconWidth) maxIconWidth = iconSize.x;
            if (iconSize.y > maxIconHeight) maxIconHeight = iconSize.y;
            getWrappedString(iconText.text, maxIconWidth, ref comboStyle);
        }
        selection.comboBoxControl.SetStyle(comboStyle);

        // Return only show text box size ignoring drop down height
        return new Vector2(maxIconWidth + 4, maxIconHeight + 4);
    }

    public float GuiLayoutSlider(SettingManager.settingSlider slider)
    {
        return GuiLayoutSlider(new guiLayoutLabel(""), slider, Color.green);
    }

    public float GuiLayoutSlider(SettingManager.settingSlider slider, float sliderWidth)
    {
        return GuiLayoutSlider(new guiLayoutLabel(""), slider, Color.green, sliderWidth);
    }

    public float GuiLayoutSlider(SettingManager.settingSlider slider, Color styleColor)
    {
        return GuiLayoutSlider(new guiLayoutLabel(""), slider, styleColor);
    }

    public float GuiLayoutSlider(guiLayoutLabel label, SettingManager.settingSlider slider)
    {
        return GuiLayoutSlider(label, slider, Color.green);
    }

    /// <summary>
    /// textFieldChars is turned into the pixel width of that many '#' characters and used as the
    /// slider's minimum width.
    /// </summary>
    public float GuiLayoutSlider(guiLayoutLabel label, SettingManager.settingSlider slider, int textFieldChars)
    {
        GUIContent noSpace = new GUIContent(new string('#', textFieldChars));
        float maxWidth = label.style.CalcSize(noSpace).x;
        return GuiLayoutSlider(label, slider, Color.green, maxWidth);
    }

    public float GuiLayoutSlider(guiLayoutLabel label, SettingManager.settingSlider slider, float sliderWidth)
    {
        return GuiLayoutSlider(label, slider, Color.green, sliderWidth);
    }

    /// <summary>
    /// Sizes the value field from the slider's range and accuracy at the label's text height.
    /// </summary>
    public float GuiLayoutSlider(guiLayoutLabel label, SettingManager.settingSlider slider, Color styleColor)
    {        
        float fieldWidth = getTextFieldWidth(slider.MinValue, slider.MaxValue, slider.Accuracy, label.textSize.y);
        return GuiLayoutSlider(label, slider, styleColor, fieldWidth);
    }

    public float GuiLayoutSlider(guiLayoutLabel label, SettingManager.settingSlider slider, Color styleColor, float sliderWidth)
    {
        float fieldWidth = getTextFieldWidth(slider.MinValue, slider.MaxValue, slider.Accuracy, label.textSize.y);
        return GuiLayoutSlider(label, slider, styleColor, fieldWidth, sliderWidth);
    }

    /// <summary>
    /// Draws an optional label, an optional value field and a horizontal slider in one layout row.
    /// Typed values are clamped to the slider's range. While the FineTuning key is held, a slider
    /// move is passed through slider.FineTune with the new and previous values instead of being
    /// applied directly. Returns the resulting CurrentValue.
    /// </summary>
    float GuiLayoutSlider(guiLayoutLabel label, SettingManager.settingSlider slider, Color styleColor, float fieldWidth, float sliderWidth = 0)
    {
        float textHeight = label.textSize.y;
        GUIStyle textStyle = getTextStyle(styleColor, textHeight);
        GUIStyle sliderStyle = getSliderStyle(textHeight);

        GUILayout.BeginHorizontal();

        if (slider.enableLabel) GuiLayoutLabel(label);

        if (slider.enableValue)
        {
            string stringValue = GUILayout.TextField(slider.CurrentValue.ToString("n" + slider.Accuracy.ToString()),
                                                 textStyle, GUILayout.MaxWidth(fieldWidth));
            slider.CurrentValue = Mathf.Clamp(SettingManager.ConvertToFloat(stringValue), slider.MinValue, slider.MaxValue);
        }


        Texture2D background = new Texture2D(16, 16);
        // The slider track shows the filled fraction in green whatever styleColor is.
        setSliderBackground(background, slider.CurrentValue, slider.MinValue, slider.MaxValue, Color.green); // Old update color 
        sliderStyle.normal.background = background;
        sliderStyle.normal.background.Apply();
        UnityEngine.Object.Destroy(background);
        GUILayout.BeginVertical();
        GUILayout.Space(4);
        GUIStyle thumb = getSliderThumbStyle(textHeight, textHeight);
        float lastValue = slider.CurrentValue;
        float newValue;
        if (sliderWidth > 0)
            newValue = GUILayout.HorizontalSlider(slider.CurrentValue, slider.MinValue, slider.MaxValue, sliderStyle, thumb, GUILayout.MinWidth(sliderWidth));
        else
            newValue = GUILayout.HorizontalSlider(slider.CurrentValue, slider.MinValue, slider.MaxValue, sliderStyle, thumb);
        if (lastValue != newValue)
        {
            if (Input.GetKey(Engine.setting.FineTuning))
            {
                slider.CurrentValue = slider.FineTune(newValue, lastValue);
            }
            else slider.CurrentValue = newValue;
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        return slider.CurrentValue;
    }

    /// <summary>
    /// Draws a labelled 'Esegui' button; pressing it raises the setting's event, except on iPhone.
    /// </summary>
    void createButton(SettingManager.settingBase opt)
    {
        if(rectVisible(1f))
        {            
            float maxWidth = rowSize.x - offsetxMax - buttonSize.x;
            drawLabel(opt.label, maxWidth);
            if (drawButton("Esegui"))
                if (Application.platform != RuntimePlatform.IPhonePlayer)
                    Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
        }
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws a labelled checkbox just after the label width, vertically centred; a change raises
    /// the setting's event.
    /// </summary>
    void createToggle(SettingManager.settingBase opt)
    {
        if (rectVisible(1f))
        {
            SettingManager.settingToggle toggle = (SettingManager.settingToggle)opt.o;

            float maxWidth = rowSize.x - offsetxMax - checkBoxSize.x;
            drawLabel(opt.label, maxWidth);

            float x = maxWidth;
            float y = rowRect.y + (rowSize.y / 2 - checkBoxSize.y / 2f);

            Rect labelRect = new Rect(x, y, checkBoxSize.x, checkBoxSize.y);
            bool oldVal = toggle.CurrentValue;
            toggle.CurrentValue = GUI.Toggle(labelRect, toggle.CurrentValue, "", getToggleStyle());
            if(oldVal != toggle.CurrentValue) Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
        }
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws a labelled slider row; the label width leaves room for the value field and the slider.
    /// The event is raised only when drawSlider returns a different value, whether typed or
    /// dragged.
    /// </summary>
    void createSlider(SettingManager.settingBase opt)
    {
        if (rectVisible(1f))
        {
            SettingManager.settingSlider slider = ((SettingManager.settingSlider)opt.o);
            float textWidth = getTextFieldWidth(slider.MinValue, slider.MaxValue, slider.Accuracy);
            float maxWidth = getMaxLabelWidthFor("VerticalSlider") - textWidth;
            drawLabel(opt.label, maxWidth);
            float lastValue = slider.CurrentValue;
            float newValue = drawSlider(lastValue, slider.MinValue, slider.MaxValue, slider.Accuracy, slider.texSliderNormal);
            if (lastValue != newValue)
            {
                slider.CurrentValue = newValue;
                Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
            }
        }
        rowRect.y += rowRect.height;
    }

    /// <summary>
    /// Draws a Color setting over four rows: the label at the top left, a preview square below it,
    /// and one row each for R, G, B and A, with a channel tag and a 0..1 slider with two decimals.
    /// The square is 1.5 rows wide but no larger than the space under the label or the label width.
    /// The setting's event is raised once, after all four channels, if the colour changed.
    /// </summary>
    void createColorPicker(SettingManager.settingBase opt)
    {
        SettingManager.settingColor colorPicker = ((SettingManager.settingColor)opt.o);
        GUIStyle textstyle = getTextStyle();
        float min = 0f;
        float max = 1;
        float textWidth = getTextFieldWidth(min, max, 2);

        GUIContent char_With_Max_Height = new GUIContent("R");
        Vector2 labelSize = textstyle.CalcSize(char_With_Max_Height);
        float maxWidth = getMaxLabelWidthFor("VerticalSlider") - textWidth - labelSize.x * 1.2f;

        GUIStyle tagStyle = getLabelStyle();
        tagStyle.alignment = TextAnchor.UpperLeft;
        tagStyle.contentOffset = new Vector2(0, 12);
        Rect rect = new Rect(0f, rowRect.y, rowRect.xMax, rowRect.height * 4);
        drawLabel(opt.label, rect, maxWidth, tagStyle);
        // Height the wrapped label takes, used to place the square below it.
        float labelHeight = tagStyle.CalcHeight(new GUIContent(opt.label), maxWidth);
        float squareHeight = rowRect.height * 4 - labelHeight;
        float squareY = rowRect.y + labelHeight;

        Color currentColor = new Color(colorPicker.CurrentValue[0], colorPicker.CurrentValue[1], colorPicker.CurrentValue[2], colorPicker.CurrentValue[3]);
        setBackgroundColor(colorPicker.texColor[4], currentColor); 
        textstyle = getTextStyle();
        Texture2D background = new Texture2D(16, 16);
        background.SetPixels(colorPicker.texColor[4].GetPixels());
        background.Apply();
        textstyle.normal.background = background;
        UnityEngine.Object.Destroy(background);
        float squareSize = rowRect.height * 1.5f;
        if (squareHeight < squareSize) squareSize = squareHeight;
        if (maxWidth < squareSize) squareSize = maxWidth;
        // The square is centred horizontally in the label column and placed half a square below
        // the label.
        GUI.Label(new Rect((maxWidth - squareSize) / 2, squareY + squareSize / 2, squareSize, squareSize), "", textstyle);

        Color[] pixelColor = new Color[] { Color.red, Color.green, Color.blue, Color.grey };
        string[] colorString = new string[] { "R", "G", "B", "A" };
        Color oldValue = colorPicker.CurrentValue;
        for (int i = 0; i < 4; i++)
        {
            if (rectVisible(1f))
            {
                GUI.Label(new Rect(maxWidth, rowRect.y + rowRect.height / 2f - textFieldSize.y / 2f, labelSize.x, textFieldSize.y), colorString[i], getTextStyle(pixelColor[i]));
                Color tempColor = colorPicker.CurrentValue;

                tempColor[i] = drawSlider(tempColor[i], min, max, 2, colorPicker.texColor[i], pixelColor[i]); // Old update color 

                colorPicker.CurrentValue = tempColor;
            }
            // Each channel row advances even when culled, so the picker always takes four rows.
            rowRect.y += rowRect.height;
        }
        if (oldValue != colorPicker.CurrentValue)
        {
            Engine.setting.ProcessSettingEvent(opt.keyCode, "GUITouchScroll");
        }
    }

    /// <summary>
    /// The drawLabel overloads default the rectangle to the full current row, the width limit to
    /// the rectangle width and the style to getLabelStyle().
    /// </summary>
    private void drawLabel(string label)
    {
        Rect labelRect = new Rect(0f, rowRect.y, rowRect.xMax, rowRect.height);
        drawLabel(label, labelRect);
    }

    private void drawLabel(string label, GUIStyle labelStyle)
    {
        Rect labelRect = new Rect(0f, rowRect.y, rowRect.xMax, rowRect.height);
        drawLabel(label, labelRect, labelRect.width, labelStyle);
    }

    private void drawLabel(string label, float maxWidth)
    {
        Rect labelRect = new Rect(0f, rowRect.y, rowRect.xMax, rowRect.height);
        drawLabel(label, labelRect, maxWidth, getLabelStyle());
    }

    private void drawLabel(string label, Rect labelRect)
    {
        drawLabel(label, labelRect, labelRect.width, getLabelStyle());
    }

    private void drawLabel(string label, Rect labelRect, float maxWidth)
    {
        drawLabel(label, labelRect, maxWidth, getLabelStyle());
    }

    private void drawLabel(string label, float maxWidth, GUIStyle labelStyle)
    {
        Rect labelRect = new Rect(0f, rowRect.y, rowRect.xMax, rowRect.height);
        drawLabel(label, labelRect, maxWidth, labelStyle);
    }

    private void drawLabel(string label, Rect labelRect, GUIStyle labelStyle)
    {
        drawLabel(label, labelRect, labelRect.width, labelStyle);
    }

    /// <summary>
    /// Wraps the text to maxWidth, possibly shrinking the style's font, then caps the font at
    /// maxLabelFont. The rectangle itself is not narrowed, so maxWidth only limits where lines
    /// break.
    /// </summary>
    private void drawLabel(string label, Rect labelRect, float maxWidth, GUIStyle labelStyle)
    {
        label = getWrappedString(label, maxWidth, ref labelStyle);
        if (labelStyle.fontSize > maxLabelFont) labelStyle.fontSize = maxLabelFont;
        GUI.Label(labelRect, label, labelStyle);
    }

    /// <summary>
    /// Places a button of buttonSize at the right end of the row, offsetxMax from the edge and
    /// vertically centred.
    /// </summary>
    private bool drawButton(string label)
    {
        var x = rowRect.xMax - offsetxMax - buttonSize.x;
        var y = rowRect.y + (rowSize.y / 2 - buttonSize.y / 2f);
        Rect buttonRect = new Rect(x, y, buttonSize.x, buttonSize.y);
        return drawButton(label, buttonRect);
    }

    /// <summary>
    /// The text is wrapped to the current buttonSize.x even when a different rectangle is given.
    /// </summary>
    private bool drawButton(string label, Rect buttonRect)
    {
        GUIStyle textStyle = getButtonStyle();        
        string newString = getWrappedString(label, buttonSize.x, ref textStyle);
        return GUI.Button(buttonRect, newString, textStyle);
    }

    public float drawSlider(float currentVal, float min, float max, int accuracy, Texture2D bgTexture)
    {
        return drawSlider(currentVal, min, max, accuracy, bgTexture, Color.green);
    }

    /// <summary>
    /// Draws the value field and slider for a row at fixed positions to the right of the label area
    /// and returns the new value. The typed value is parsed and clamped to min..max before the
    /// slider draws. The track texture bgTexture is refilled to show the current fraction in
    /// styleColor.
    /// </summary>
    public float drawSlider(float lastValue, float min, float max, int accuracy, Texture2D bgTexture, Color styleColor)
    {
        float textWidth = getTextFieldWidth(min, max, accuracy);
        float maxWidth = getMaxLabelWidthFor("VerticalSlider") - textWidth;
        Rect rect = new Rect(maxWidth, rowRect.y + rowRect.height / 2f - textFieldSize.y / 2f, textWidth, textFieldSize.y);
        GUIStyle textStyle = getTextStyle(styleColor);
        GUIStyle sliderStyle = getSliderStyle(sliderSize.y);

        float newValue = SettingManager.ConvertToFloat(GUI.TextField(rect, lastValue.ToString("n" + accuracy.ToString()), textStyle));
        GUI.TextField(rect, newValue.ToString("n" + accuracy.ToString()), textStyle);
        lastValue = inRange(newValue, min, max);
        Rect sliderRect = new Rect(maxWidth + textWidth + sliderSize.y / 2f,
                                     rowRect.y + rowRect.height / 2f - sliderSize.y / 2f,
                                     sliderSize.x,
                                     sliderSize.y);

        setSliderBackground(bgTexture, lastValue, min, max, styleColor);
        Texture2D background = new Texture2D(16,16);
        background.SetPixels(bgTexture.GetPixels());
        sliderStyle.normal.background = background;
        sliderStyle.normal.background.Apply();
        UnityEngine.Object.Destroy(background);
        newValue = GUI.HorizontalSlider(sliderRect, lastValue, min, max, sliderStyle, getSliderThumbStyle(sliderSize.y, sliderSize.y));
        // Fino a un determinato punto decimale restituisce il valore precedente
        if (newValue != lastValue)
            if (Input.GetKey(Engine.setting.FineTuning))
            {
                // With the FineTuning key held, a drag moves the value by one step of 10^-accuracy
                // in its direction only; for example, accuracy 2 with 0.50 dragged to 0.73 gives
                // 0.51, and accuracy 0 steps by 1.
                float accuracyStep = (accuracy == 0) ? 1f : 1f / Mathf.Pow(10f, (float)accuracy);
                newValue = lastValue + accuracyStep * (newValue - lastValue) / Mathf.Abs(newValue - lastValue);
            }
        return newValue;
    }

    public static GUIStyle getLabelStyle(Color color)
    {
        return getLabelStyle(GUI.skin.label.fontSize, Color.yellow);
    }

    public static GUIStyle getLabelStyle(int fontSize)
    {
        return getLabelStyle(fontSize, Color.yellow);
    }

    /// <summary>
    /// Base label style: left-aligned, text in the given colour for normal, hover and active, a 7
    /// px bottom border and the given font size.
    /// </summary>
    public static GUIStyle getLabelStyle(int fontSize, Color color)
    {
        GUIStyle tagStyle = new GUIStyle(GUI.skin.label);
        tagStyle.alignment = TextAnchor.MiddleLeft;
        tagStyle.normal.textColor = color;
        tagStyle.hover.textColor = color;
        tagStyle.active.textColor = color;
        tagStyle.border.left = tagStyle.border.right = 10000;
        tagStyle.border.top = 0;
        tagStyle.border.bottom = 7;
        tagStyle.fontSize = fontSize;
        return tagStyle;
    }

    public GUIStyle getLabelStyle(float maxHeight)
    {
        return getLabelStyle(maxHeight, Color.yellow);
    }

    /// <summary>
    /// Label style whose font is lowered until a capital A fits maxHeight, with the label
    /// background texture loaded in Start.
    /// </summary>
    public static GUIStyle getLabelStyle(float maxHeight, Color color)
    {
        GUIStyle tagStyle = getLabelStyle(color);
        getFontSize(tagStyle, maxHeight);
        tagStyle.normal.background = texLabelNormal;
        return tagStyle;
    }

    /// <summary>
    /// Default row label style, with the font fitted to the row height minus 4 px.
    /// </summary>
    private GUIStyle getLabelStyle()
    {
        return getLabelStyle(rowSize.y - 4f);
    }

    private GUIStyle getComboStyle()
    {
        return getComboStyle(buttonSize.y);
    }

    /// <summary>
    /// Combo box style built on the skin's button: left-aligned white text, green when hovered,
    /// pressed or selected, with the font fitted to height.
    /// </summary>
    public GUIStyle getComboStyle(float height)
    {
        GUIStyle comboStyle = new GUIStyle(GUI.skin.button)
        {
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = Color.white },
            hover = { textColor = Color.green },
            active = { textColor = Color.green },
            onNormal = { textColor = Color.green },
        };

        getFontSize(comboStyle, height);
        return comboStyle;
    }

    /// <summary>
    /// Thumb style with all offsets zero and a fixed size, textured with the active and normal
    /// thumb images.
    /// </summary>
    public GUIStyle getSliderThumbStyle(float fixedWidth, float fixedHeight)
    {
        return new GUIStyle(GUI.skin.horizontalSliderThumb)
        {
            margin = roZero,
            border = roZero,
            padding = roZero,
            overflow = roZero,

            fixedWidth = fixedWidth,
            fixedHeight = fixedHeight,
            active = { background = texThumbActive },
            normal = { background = texThumbNormal },
            hover = { background = texThumbNormal }
        };
    }

    private GUIStyle getSliderStyle(float fixedHeight)
    {
        return new GUIStyle(GUI.skin.horizontalSlider)
        {
            margin = roZero,
            border = roZero,
            padding = roZero,
            overflow = roZero,
            fixedHeight = fixedHeight
        };
    }

    /// <summary>
    /// Right-aligned, non-wrapping text field style with one colour for all states, the font fitted
    /// to Height and the text field background texture.
    /// </summary>
    public static GUIStyle getTextStyle(Color textColor, float Height)
    {
        GUIStyle textStyle = new GUIStyle(GUI.skin.textField)
        {
            alignment = TextAnchor.MiddleRight,
            normal = { textColor = textColor },
            hover = { textColor = textColor },
            active = { textColor = textColor },
            focused = { textColor = textColor },
            wordWrap = false

        };
        getFontSize(textStyle, Height);
        textStyle.normal.background = texTextFieldNormal;
        return textStyle;
    }

    public static GUIStyle getTextStyle(float Height)
    {
        return getTextStyle(Color.green, Height);
    }

    private GUIStyle getTextStyle()
    {
        return getTextStyle(Color.green, textFieldSize.y);
    }

    private GUIStyle getTextStyle(Color textColor)
    {
        return getTextStyle(textColor, textFieldSize.y);
    }

    /// <summary>
    /// Checkbox style using the CheckBoxOff texture for the off states and CheckBoxOn for the on
    /// states, with no spacing except 6 px of left padding.
    /// </summary>
    private GUIStyle getToggleStyle()
    {
        GUIStyle toggleStyle = new GUIStyle(GUI.skin.toggle);
        toggleStyle.normal.background = texCheckOff;
        toggleStyle.active.background = texCheckOff;
        toggleStyle.hover.background = texCheckOff;
        toggleStyle.onActive.background = texCheckOn;
        toggleStyle.onNormal.background = texCheckOn;
        toggleStyle.onHover.background = texCheckOn;
        toggleStyle.margin = roZero;
        toggleStyle.border = roZero;
        toggleStyle.padding = roZero;
        toggleStyle.padding.left = 6;
        toggleStyle.overflow = roZero;
        return toggleStyle;
    }

    /// <summary>
    /// Button style with green text that turns white when hovered or pressed, with the font fitted
    /// to maxHeight.
    /// </summary>
    public GUIStyle getButtonStyle(float maxHeight)
    {
        GUIStyle style = new GUIStyle(GUI.skin.button)
        {
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = Color.green },
            hover = { textColor = Color.white },
            active = { textColor = Color.white }
        };
        getFontSize(style, maxHeight);
        return style;
    }

    private GUIStyle getButtonStyle()
    {
        return getButtonStyle(buttonSize.y);
    }

    /// <summary>
    /// Overwrites every pixel of tex with one colour and uploads it; a null texture is ignored.
    /// </summary>
    private void setBackgroundColor(Texture2D tex, Color color)
    {
        if (tex == null) return;
        Color[] pix = tex.GetPixels();
        for (int i = 0; i < pix.Length; i++) pix[i] = color;
        tex.SetPixels(pix);
        tex.Apply();
    }

    /// <summary>
    /// Draws a fill bar into rows 6 to 9 of a texture at least 16×10: the first filling of 16
    /// columns in color and the rest black, over a transparent background. Fractions up to 0.5
    /// round up and larger ones round down; for example, 0.3 gives 5 columns and 0.7 gives 11.
    /// Equal min and max count as empty.
    /// </summary>
    private void setSliderBackground(Texture2D tex, float currVal, float min, float max, Color color)
    {
        if (tex == null) return;
        setBackgroundColor(tex, new Color(0, 0, 0, 0));
        float value = (max == min) ? 0 : ((currVal - min) / (max - min));
        int filling = (int)Math.Ceiling(value * 16);
        if (value > 0.5f) filling = (int)Math.Floor((value) * 16);
        Color[] pix = new Color[16 * 4];
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < filling; j++) pix[i * 16 + j] = color;
            for (int j = filling; j < 16; j++) pix[i * 16 + j] = Color.black;
        }
        tex.SetPixels(0, 6, 16, 4, pix);
        tex.Apply();
    }

    /// <summary>
    /// Same fill bar, drawn into the slider's own texture from its current value and range.
    /// </summary>
    private void setSliderBackground(SettingManager.settingSlider slider, Color color)
    {
        setBackgroundColor(slider.texSliderNormal, new Color(0, 0, 0, 0));
        float value = (slider.CurrentValue - slider.MinValue) / (slider.MaxValue - slider.MinValue);
        int filling = (int)Math.Ceiling(value * 16);
        if (value > 0.5f) filling = (int)Math.Floor((value) * 16);
        Color[] pix = new Color[16 * 4];
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < filling; j++) pix[i * 16 + j] = color;
            for (int j = filling; j < 16; j++) pix[i * 16 + j] = Color.black;
        }
        slider.texSliderNormal.SetPixels(0, 6, 16, 4, pix);
        slider.texSliderNormal.Apply();
    }

    /// <summary>
    /// Wraps each line of source separately and joins them with newlines again. The newline added
    /// after the last line is removed, so a one-line text comes back without one.
    /// </summary>
    private string getWrappedString(string source, float maxWidth, ref GUIStyle style)
    {
        // Raccogli le stringhe
        var lines = source.Split('\n');
        source = "";
        foreach(var line in lines)
        {
            source += wrapLabel(line, maxWidth, ref style, false) + "\n";
        }

        return source.Substring(0, source.Length - 1);
    }

    /// <summary>
    /// Fits the last line of label into maxWidth by first shrinking the style's font by 3 points,
    /// then breaking the line at the last space before the point of overflow, and repeating on the
    /// new last line. For example, an overflowing font of 20 tries 17; if that still overflows the
    /// line breaks, and the next round may try 14. Once the reduced font is below 10, the label is
    /// returned unchanged and the smaller font stays on the style. A line with no space before the
    /// overflow only keeps shrinking the font.
    /// </summary>
    private string wrapLabel(string label, float maxWidth, ref GUIStyle style, bool fontSizeReduced)
    {
        string testString = label;

        int index = label.LastIndexOf('\n');
        if (index >= 0) testString = label.Substring(index + 1);


        GUIContent content = new GUIContent(testString);
        if (style.CalcSize(content).x > maxWidth)
        {
            if (!fontSizeReduced)
            {
                style.fontSize -= 3;
                if (style.fontSize < 10) return label;
                return wrapLabel(label, maxWidth, ref style, true);
            }
            for (int i = 1; i < testString.Length; i++)
            {
                content.text = testString.Substring(0, i);
                if (style.CalcSize(content).x > maxWidth)
                {
                    int subIndex = testString.Substring(0, i).LastIndexOf(' ');
                    if (subIndex >= 0)
                    {
                        var newString = testString.Substring(0, subIndex) + "\n" + testString.Substring(subIndex + 1);
                        label = label.Substring(0, index + 1) + newString;
                    }
                    return wrapLabel(label, maxWidth, ref style, false);
                }
            }
        }
        return label;
    }

    /// <summary>
    /// Starts at the TextHelpFontSize setting and lowers the font one point at a time until a
    /// capital A is no taller than maxHeight, stopping at 1.
    /// </summary>
    private static void getFontSize(GUIStyle style, float maxHeight)
    {
        GUIContent char_With_Max_Height = new GUIContent("A");
        style.fontSize = Engine.setting.getIntVal("TextHelpFontSize");
        while (style.fontSize > 1 && style.CalcSize(char_With_Max_Height).y > maxHeight)
            style.fontSize--;
    }

    /// <summary>
    /// Larger count of characters before the decimal point in the default string forms of min and
    /// max; for example, -5 and 100 give 3.
    /// </summary>
    private int getMaxIntPlace(float min, float max)
    {
        int a = getIntPlace(min.ToString());
        int b = getIntPlace(max.ToString());
        if (a <= b) return b;
        return a;
    }

    private int getMaxDecimalPlace(float min, float max)
    {
        int a = getDecimalPlace(min.ToString());
        int b = getDecimalPlace(max.ToString());
        if (a <= b) return b;
        return a;
    }

    /// <summary>
    /// Characters after the last '.', or 0 when there is none.
    /// </summary>
    private int getDecimalPlace(string s)
    {
        int indexOfDecimalSeparator = s.LastIndexOf('.');
        if (indexOfDecimalSeparator < 0) return 0;
        return s.Length - indexOfDecimalSeparator - 1;
    }

    /// <summary>
    /// Characters before the last '.', or the whole length when there is none; a minus sign counts.
    /// </summary>
    private int getIntPlace(string s)
    {
        int indexOfDecimalSeparator = s.LastIndexOf('.');
        if (indexOfDecimalSeparator < 0) return s.Length;
        return indexOfDecimalSeparator;
    }

    /// <summary>
    /// Clamps val to min..max; if min exceeds max, the result is always max.
    /// </summary>
    public float inRange(float val, float min, float max)
    {
        float result = val;
        if (result < min) result = min;
        if (result > max) result = max;
        return result;
    }

    /// <summary>
    /// Width left for a label in a row holding the given control type; ColorPicker and unknown
    /// types get the whole row.
    /// </summary>
    private float getMaxLabelWidthFor(string guiType)
    {
        switch (guiType)
        {
            case "Button":
            case "SelectionGrid":
                return rowSize.x - offsetxMax - buttonSize.x;
            case "VerticalSlider":
                return rowSize.x - offsetxMax - sliderSize.x - sliderSize.y / 2f;
            case "Number":
                return rowSize.x - offsetxMax - (numberButtonSize.x + numberButtonSpace) * 2f;
            case "Point":
                return rowSize.x - offsetxMax - (numberButtonSize.x + numberButtonSpace) * 6f - numberButtonSpace * 16;
            case "ColorPicker":
            default:
                return rowSize.x;
        }
    }

    /// <summary>
    /// Pixel width of a value field: one '#' per integer digit of the wider bound, one for the
    /// decimal point, one per decimal and one more for a negative minimum. For example, 0..1000
    /// with accuracy 2 gives 4 + 1 + 2 = 7 characters.
    /// </summary>
    private float getTextFieldWidth(float min, float max, int accuracy)
    {
        int intPlace = getMaxIntPlace(min, max) + 1 + accuracy; 
        if (min < 0f) intPlace++;
        GUIContent intPlaceHolder = new GUIContent(new string('#', intPlace));
        return getTextStyle().CalcSize(intPlaceHolder).x;
    }

    /// <summary>
    /// Same width, measured in a text style fitted to height.
    /// </summary>
    public float getTextFieldWidth(float min, float max, int accuracy, float height)
    {
        int intPlace = getMaxIntPlace(min, max) + 1 + accuracy;
        if (min < 0f) intPlace++;
        GUIContent intPlaceHolder = new GUIContent(new string('#', intPlace));
        return getTextStyle(height).CalcSize(intPlaceHolder).x;
    }

    /// <summary>
    /// Converts a touch to a row index. Screen y is flipped to GUI coordinates, the scroll offset
    /// is added and the window and list margins are removed, then the result is divided by the row
    /// height and capped at numRows. For example, a 1000 px screen, touch y 800, scroll 60, top
    /// margin 20, list margin 4 and 48 px rows give (200 + 60 - 20 - 4) / 48 = 4.9, so row 4.
    /// </summary>
    private int TouchToRowIndex(Vector2 touchPos)
    {
        return Mathf.Min((int)((Screen.height - (float)touchPos.y + scrollPosition.y - windowMargin.top - listMargin.y) / rowSize.y), numRows);
    }

    /// <summary>
    /// Checks a touch against the list area of the current windowRect after flipping its y to GUI
    /// coordinates; the list area moves with the slide offset.
    /// </summary>
    private bool IsTouchInsideList(Vector2 touchPos)
    {
        Vector2 currentTouchPos = new Vector2(touchPos.x, Screen.height - (float)touchPos.y);
        Rect listRect = new Rect(listMargin.x + windowRect.x, listMargin.y + windowRect.y, listSize.x, listSize.y);
         
        return listRect.Contains(currentTouchPos);
    }

    /// <summary>
    /// Layout oriented label component that expand a label on screen to available space
    /// </summary>
    public class guiLayoutLabel
    {
        private string text;
        /// <summary>
        /// The initial font size and colour are read from settings when each instance is created,
        /// so Engine.setting must be available before any label is built, including the one in
        /// guiLayoutBox's field initializer.
        /// </summary>
        private int fontSize = Engine.setting.getIntVal("TextHelpFontSize");
        private Color color = Engine.setting.getColorVal("TextHelpFontColor");

        /// <summary>
        /// minwidth is the layout minimum width. A positive width fixes the wrap and maximum width,
        /// while 0 lets the text size decide; a positive height sets a minimum button height.
        /// </summary>
        public float minwidth;
        public float width;
        public float height;
        public GUIStyle style;
        /// <summary>
        /// Text size measured in the skin's text field style at fontSize, refreshed by SetSize.
        /// </summary>
        public Vector2 textSize;

        /// <summary>
        /// Setting Text or FontSize recomputes textSize; SetSize also copies fontSize into style.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; SetSize(); }
        }

        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; SetSize(); }
        }

        public Color Color
        {
            get { return color; }
            set { SetColor(value); }
        }
        /// <summary>
        /// ' ' means a plain field; any other character masks input in GuiLayoutTextField.
        /// </summary>
        public char maskChar = ' ';
        private Texture2D backgroundTexture;

        public guiLayoutLabel()
        {
            style = getLabelStyle(fontSize, color);
            SetSize();
        }

        public guiLayoutLabel(string text)
        {
            this.text = text;
            style = getLabelStyle(fontSize, color);
            SetSize();
        }

        /// <summary>
        /// background true uses the label texture loaded in SettingGUI.Start for all states.
        /// </summary>
        public guiLayoutLabel(string text, bool background)
        {
            this.text = text;
            style = getLabelStyle(fontSize, color);
            SetSize();
            SetBackground(background);
        }

        /// <summary>
        /// Copies text, colour and font size and clones the style, so changes to the copy leave the
        /// original alone; width, height and maskChar start at their defaults.
        /// </summary>
        public guiLayoutLabel(guiLayoutLabel l)
        {
            text = l.text;
            color = l.color;
            style = new GUIStyle(l.style);
            fontSize = l.FontSize;
            SetSize();
        }

        /// <summary>
        /// normal, active and hover color
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(Color color)
        {
            this.color = color;
            style.normal.textColor = color;
            style.hover.textColor = color;
            style.active.textColor = color;
        }

        /// <summary>
        /// Measures text in a fresh text field style at fontSize and applies the same size to
        /// style.
        /// </summary>
        private void SetSize()
        {
            GUIStyle style = new GUIStyle(GUI.skin.textField);
            this.style.fontSize = style.fontSize = fontSize;
            GUIContent textContent = new GUIContent(text);
            textSize = style.CalcSize(textContent);
        }

        /// <summary>
        /// false restores the skin label background for normal, hover and active; the focused
        /// background is left as it was.
        /// </summary>
        public void SetBackground(bool background)
        {
            if (background)
            {
                style.hover.background = style.active.background = style.normal.background = style.focused.background = texLabelNormal;
            }
            else
            {
                style.hover.background = style.active.background = style.normal.background = GUI.skin.label.normal.background;
            }
        }

        public void SetBackground(Color c)
        {
            // The new texture replaces the one made by the previous call, which is then destroyed.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, c);
            texture.Apply();
            style.hover.background = style.active.background = style.normal.background = style.focused.background = texture;
            if (backgroundTexture != null) UnityEngine.Object.Destroy(backgroundTexture);
            backgroundTexture = texture;
        }
    }

    /// <summary>
    /// A centred box label with an optional button beside it, drawn through Engine.gui's layout
    /// helpers.
    /// </summary>
    public class guiLayoutBox
    {
        /// <summary>
        /// The box style is assigned before FontSize and Color in the initializer, so their setters
        /// apply the font size and white text to the box style.
        /// </summary>
        public guiLayoutLabel option = new guiLayoutLabel("")
        {
            style = new GUIStyle("box") { alignment = TextAnchor.MiddleCenter },
            FontSize = Engine.setting.getIntVal("TextHelpFontSize"),
            Color = Color.white,
        };

        public Rect Rect { get; protected set; }

        /// <summary>
        /// Draws the box at the given width with the text centred between flexible spaces, after
        /// offsetLeft and before offsetRight, followed by a button for label when one is given.
        /// Rect keeps the rectangle returned by GuiLayoutLabel. The text is cleared after drawing,
        /// so it must be passed on every call. Returns true when the button was clicked.
        /// </summary>
        public bool Show(float width, string text = "", guiLayoutLabel label = null, float offsetLeft = 0, float offsetRight = 0)
        {
            option.width = width;
            option.Text = text;
            GUILayout.BeginHorizontal();
            GUILayout.Space(offsetLeft);
            GUILayout.FlexibleSpace();
            Rect = Engine.gui.GuiLayoutLabel(option);
            bool result = false;
            if (label != null) if (Engine.gui.GuiLayoutButton(label)) result = true;
            GUILayout.FlexibleSpace();
            GUILayout.Space(offsetRight);
            GUILayout.EndHorizontal();
            option.Text = "";
            return result;
        }
    }
}
