/*
 * A closeable window that lists the ids of the current scene's carousels as centred buttons;
 * clicking one stores that id in selected and hides the window. Init makes Gui the draw callback
 * and leaves the window disabled, and each enable clears selected, so a caller can enable the
 * window and then wait for selected to become non-empty.
 */
using UnityEngine;
using IVE_Settings;

public class CarouselList : Window
{
    public string selected { get; protected set; } = "";
    SettingGUI.guiLayoutLabel label;
    
    public void Init()
    {
        CloseButton = true;
        CloseButtonOffset = 10f;
        gui_callback = Gui;
        base.Init();
        enabled = false;
    }

    void OnEnable()
    {
        selected = "";
    }

    private void Gui()
    {
        if (!Initialized)
        {
            return;
        }

        label = new SettingGUI.guiLayoutLabel("");

        SettingGUI.guiLayoutBox box = new SettingGUI.guiLayoutBox();
        box.Show(windowRect.width, "Select a Carousel");
        CloseButtonSize.x = CloseButtonSize.y = box.option.textSize.y;

        GUILayout.Space(20);
        foreach(Carousel carousel in IVE_Main.manager.GetCurrentScene().carouselList)
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            label.Text = carousel.id;
            if (Engine.gui.GuiLayoutButton(label))
            {
                selected = label.Text;
                enabled = false;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
        }
    }
}
