/*
 * Two Unity components: a help window that lists, in a scroll view, each setting with a key
 * binding, and an input listener that turns keyboard and mouse GUI events into names passed to
 * Engine.setting.ProcessSettingEvent. The window is built by Init and then disabled at start.
 * While it runs, its Update turns Engine.camera off while mouseOver is true. The listener records
 * the latest event name and its source, and a key press ends that OnGUI call before any mouse
 * handling.
 */
using UnityEngine;

public class HelpWindow : Window
{
    Vector2 scrollSetting;

    void Start()
    {
        gui_callback = Gui;
        CloseButton = true;
        CloseButtonOffset = 10;

        startWindowSize = new Vector2(Screen.width * 0.4f, 300);

        // The callback, close button and size are set before Init; afterwards the component is
        // disabled, so Unity stops calling Update until it is enabled again.
        Init();

        enabled = false;
    }

    void Gui()
    {
        SettingGUI.guiLayoutLabel label = new SettingGUI.guiLayoutLabel("Impostazioni Correnti");
        // The label object is reused as the style for every row, so its original color is kept and
        // restored after the white, centered header.
        Color color2 = label.Color;

        label.Color = Color.white;
        label.style.alignment = TextAnchor.MiddleCenter;
        label.width = windowRect.width - CloseButtonOffset;

        Engine.gui.GuiLayoutLabel(label);

        label.Color = color2;
        label.style.alignment = TextAnchor.MiddleLeft;
        label.Text = "";

        scrollSetting = GUILayout.BeginScrollView(scrollSetting);
        foreach (SettingManager.settingBase settingB in Engine.setting.SettingsList)
        {
            // Only settings whose keyCode resolves to a non-null binding get a row.
            if (Engine.setting.GetKeyCode(settingB.keyCode) != null)
            {
                GUILayout.BeginHorizontal();

                Engine.gui.GuiLayoutTextField(settingB.keyCode, label, 17);

                string label3 = settingB.label;
                // The NextStepHelp row gets an extra tab-indented line showing DelayForNextStep; a
                // value of 2 appends "(ogni 2 secondi)".
                if (settingB.id == "NextStepHelp")
                {
                    label3 += "\n\t\t\t\t(ogni " + Engine.setting.getFloatVal("DelayForNextStep").ToString() + " secondi)";
                }

                Engine.gui.GuiLayoutTextField(label3, label);

                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndScrollView();
    }

    protected void Update()
    {
        // Until Initialized is true, both base.Update and the camera toggle are skipped.
        if (!Initialized)
            return;

        base.Update();

        //block the camera interaction thru mouse when mouseOver is true
        Engine.camera.enabled = !mouseOver;
    }

}

public class KeyboardMouseManager : MonoBehaviour
{
    public bool KeyboardEnabled = true;
    public bool MouseEnabled = true;

    /// <summary>
    /// Index 0 holds the last event name and index 1 its source, "Keyboard" or "Mouse".
    /// </summary>
    string[] KeyboardMouseEvent = new string[2];

    void Start()
    {
        KeyboardMouseEvent[0] = KeyboardMouseEvent[1] = "";
    }

    void OnGUI()
    {
        if (!Engine.HasStarted)
            return;

        var e = Event.current;

        if (e == null)
            return;

        string keyCode = "";
        string mouseEvet = "";

        //keyboard
        if (KeyboardEnabled)
        {
            if (e.type == EventType.KeyDown)
            {
                if (e.keyCode != KeyCode.None)
                    keyCode = e.keyCode.ToString();
            }

            // keyCode stays empty for events that are not KeyDown and for KeyCode.None, so those
            // fall through to mouse handling.
            if (keyCode.Length > 0)
            {
                KeyboardMouseEvent[0] = keyCode;
                KeyboardMouseEvent[1] = "Keyboard";

                Engine.setting.ProcessSettingEvent(keyCode, "Keyboard");

                return;
            }
        }

        //mouse
        if (MouseEnabled)
        {
            if (e.type == EventType.MouseDown)
            {
                // The button index is appended to the prefix, so a left press (0) gives "Mouse0"
                // and its release gives "MouseUp0".
                mouseEvet = "Mouse" + e.button.ToString();
            }
            else if (e.type == EventType.MouseUp)
            {
                mouseEvet = "MouseUp" + e.button.ToString();
            }

            if (mouseEvet.Length > 0)
            {
                KeyboardMouseEvent[0] = mouseEvet;
                KeyboardMouseEvent[1] = "Mouse";

                Engine.setting.ProcessSettingEvent(mouseEvet, "Mouse");
            }
        }
    }

}
