/*
 * Shows the voice commands of the currently loaded grammar in a scrollable window and can write
 * the same listing to a text file. Start disables the component, and a coroutine waits for
 * Engine.HasStarted before it sets the GUI callback, the window size and the close button and
 * calls Init. Gui reads the static VoiceRecognition.Phrases and GrammarPath. Each phrase becomes a
 * row, and each of its rules becomes a column headed by the rule name with its items listed below.
 * Print walks the same lists into a file named after the current scene's id.
 */
using UnityEngine;
using System.IO;

public class VoiceGui : Window
{
    void Start()
    {
        // Coroutines keep running on a disabled component, so Inizialize still proceeds while
        // Update is held off.
        enabled = false;
        StartCoroutine(Inizialize());
    }
    System.Collections.IEnumerator Inizialize()
    {
        yield return new WaitUntil(() =>{ return Engine.HasStarted; });
        gui_callback = new GuiCallback(Gui);
        // The window is 80% of the screen in each direction, e.g. 1920x1080 gives 1536x864.
        startWindowSize = new Vector2(0.8f * Screen.width, 0.8f * Screen.height);
        CloseButton = true;
        Init();
    }
    void Update()
    {
        base.Update();
        // Runs every frame, so the camera is switched off while the pointer is over the window and
        // switched back on once it leaves.
        Engine.camera.enabled = !mouseOver;
    }
    Vector2 scrollPosition;
    void Gui()
    {
        SettingGUI.guiLayoutLabel Text = new SettingGUI.guiLayoutLabel("")
        {
            FontSize = Engine.setting.getIntVal("TextHelpFontSize"),
            Color = Color.white
        };
        // With no microphone, only the message label is drawn and no scroll view is opened.
        if (Microphone.devices.Length == 0)
        {
            Text.Text = "Nessun Microfono Collegato!";
            Engine.gui.GuiLayoutLabel(Text);
            return;
        }
        SettingGUI.guiLayoutBox lb = new SettingGUI.guiLayoutBox();
        lb.Show(windowRect.width, VoiceRecognition.GrammarPath+ System.Environment.NewLine + Microphone.devices[0]);
        // Sets the close button to a square whose side is the height of the header text, measured
        // by the Show call just made.
        CloseButtonSize.x = CloseButtonSize.y = lb.option.textSize.y;
        lb.option.FontSize = 4;
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        Text.style.alignment = TextAnchor.MiddleLeft;
        for (int phraseIndex = 0; phraseIndex < VoiceRecognition.Phrases.Count; phraseIndex++)
        {
            GUILayout.BeginHorizontal();
            VoiceRecognition.Phrase phrase = VoiceRecognition.Phrases[phraseIndex];
            for (int ruleIndex = 0; ruleIndex < phrase.rules.Count; ruleIndex++)
            {
                GUILayout.BeginVertical();
                Text.Text = phrase.rules[ruleIndex];
                Text.Color = Engine.setting.getColorVal("TextHelpFontColor");
                // A single label object is reused for every cell, so width, colour and text are
                // reset before each draw. Headers get the window width split by rule count, e.g.
                // 900 with 3 rules gives 300, and items get twice that, 600.
                Text.width = windowRect.width / phrase.rules.Count;
                Engine.gui.GuiLayoutLabel(Text);
                // phrase.items is indexed in step with phrase.rules, because LoadGrammar adds one
                // item list for every rule name.
                for (int itemIndex = 0; itemIndex < phrase.items[ruleIndex].Count; itemIndex++)
                {
                    GUILayout.BeginHorizontal();
                    Text.width = windowRect.width / phrase.rules.Count * 2;
                    Text.Color = Color.white;
                    Text.Text = phrase.items[ruleIndex][itemIndex];
                    // An item whose only content was a tag has empty text after parsing, so it is
                    // shown as a dash placeholder.
                    if (Text.Text.Length == 0)
                    {
                        Text.Text = "----";
                    }
                    Engine.gui.GuiLayoutLabel(Text);
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();
            // Draws an empty box as a separator between phrases, but not after the last one.
            if (phraseIndex < VoiceRecognition.Phrases.Count - 1)
            {
                lb.Show(windowRect.width, "");
            }
            GUILayout.Space(30);
        }
        GUILayout.EndScrollView();
    }
    public void Print()
    {
        string scene = IVE_Main.manager.GetCurrentScene().id;
        // A relative name, so the file lands in the process working directory.
        string path = Path.GetFullPath("VoiceCommand_" + scene + ".txt");
        StreamWriter w = new StreamWriter(path);
        w.WriteLine("-------------------------------------------------------------------------------");
        w.WriteLine("Comandi vocali per la scena " + scene);
        w.WriteLine("-------------------------------------------------------------------------------");
        for (int phraseIndex = 0; phraseIndex < VoiceRecognition.Phrases.Count; phraseIndex++)
        {
            VoiceRecognition.Phrase phrase = VoiceRecognition.Phrases[phraseIndex];
            for (int ruleIndex = 0; ruleIndex < phrase.rules.Count; ruleIndex++)
            {
                // The rule name is padded to 21 columns so the item lists line up.
                w.Write(phrase.rules[ruleIndex].PadRight(21));
                string item = "";
                for (int itemIndex = 0; itemIndex < phrase.items[ruleIndex].Count; itemIndex++)
                {
                    // The check runs before the next item is appended, so a line can exceed 50
                    // characters by one item. The wrapped line then starts with 21 spaces of
                    // indent.
                    if (item.Length > 50)
                    {
                        w.WriteLine(item);
                        item = "";
                        w.Write(item.PadLeft(21));
                    }
                    if (phrase.items[ruleIndex][itemIndex].Length == 0)
                    {
                        item += "----, ";
                        continue;
                    }
                    item += phrase.items[ruleIndex][itemIndex]+", ";
                }
                // Drops the trailing separator, e.g. "a, b, " becomes "a, b".
                if (item.Length > 2)
                {
                    item = item.Substring(0, item.Length - 2);
                }
                w.WriteLine(item);
                w.WriteLine();
            }
            w.WriteLine("-------------------------------------------------------------------------------");
        }
        w.Close();
    }
}
