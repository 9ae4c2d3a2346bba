/*
 * Fills a window listing the voice commands known to VoiceRecognition, along with the first
 * microphone and the grammar file path. Start waits for IVE_Main to initialize before it looks up
 * the labels and container, and only then runs the base Start. Initialize rebuilds the list from
 * VoiceRecognition.Phrases, with a heading for each phrase and one column per rule. Update hides
 * the window once the scene differs from the one seen at Initialize.
 */
using IVE_Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class VoiceCommandController : UIBaseController<bool>
{
    [SerializeField]
    protected UIDocument document;
    public override string Name => "VoiceCommandWindow";
    public override UIDocument Document => document;

    [SerializeField]
    protected WindowController windowController;
    public override WindowController WindowController => windowController;

    Label microphone;
    Label file;
    VisualElement Container;

    protected IEnumerator Start()
    {
        // The element lookups and base.Start are delayed until IVE_Main reports it is initialized.
        yield return new WaitUntil(() => IVE_Main.Initialized);
        microphone = document.rootVisualElement.Q <Label>("microphone-label");
        file = document.rootVisualElement.Q<Label>("file-label");
        Label section = document.rootVisualElement.Q<Label>("template-section");
        Container = document.rootVisualElement.Q<VisualElement>("command-container");
        base.Start();
    }

    private void UpdateContainer()
    {
        // Clearing first keeps repeated Initialize calls from stacking duplicate rows.
        Container.Clear();
        for(int i = 0; i < VoiceRecognition.Phrases.Count; i++)
        {
            VoiceRecognition.Phrase command = VoiceRecognition.Phrases[i];

            Container.Add(GetSection(command.rules));
            VisualElement row = new VisualElement();
            row.style.flexDirection = FlexDirection.Row;
            row.style.justifyContent = Justify.SpaceBetween;
            row.style.alignContent = Align.Stretch;
            // items is read in parallel with rules, so each phrase needs at least as many item
            // lists as rules.
            for(int j = 0; j < command.rules.Count; j++)
            {
                VisualElement column = new VisualElement();
                Label label = new Label(command.rules[j]);
                label.style.color = Color.yellow;
                label.style.unityFontStyleAndWeight = FontStyle.Bold;
                column.Add(label);
                for (int k = 0; k < command.items[j].Count; k++) 
                {
                    // Length is checked before trimming, so an empty item shows "----" but a
                    // whitespace-only item shows as blank text.
                    label = new Label(command.items[j][k].Length == 0 ? "----" : command.items[j][k].Trim());
                    label.style.color = Color.white;
                    label.style.marginBottom = 0;
                    label.style.paddingBottom = 0;
                    column.Add(label);
                }
                row.Add(column);
            }
            Container.Add(row);
        }
    }

    /// <summary>
    /// The checks run in order and a later match overwrites an earlier one. For example, rules with
    /// both "OggettoScena" and "OggettoAnimazione" give "Sezione Animazioni". If no rule matches,
    /// the text is left unset.
    /// </summary>
    private Label GetSection(List<string> rules)
    {
        Label section = new();
        section.style.color = Color.white;
        section.style.borderBottomColor = Color.white;
        section.style.borderBottomWidth = 1;
        section.style.paddingTop = 8;

        if (rules.Contains("OggettoScena"))
            section.text = "Sezione Scena-Vista";

        if(rules.Contains("OggettoCarousel"))
            section.text = "Sezione Carousel";

        if (rules.Contains("OggettoStrumento"))
            section.text = "Sezione Strumenti";

        if (rules.Contains("OggettoAnimazione"))
            section.text = "Sezione Animazioni";

        return section;
    }

    IVE_Settings.Scene currentScene;

    public override void Initialize(bool data = false)
    {
        // Only the first entry of Microphone.devices is shown, even when several are present.
        if(Microphone.devices.Length > 0) 
            microphone.text = "Microfono attivo: " + Microphone.devices[0];
        else
            microphone.text = "Microfono non attivo";

        file.text = "File: " + VoiceRecognition.GrammarPath;

        UpdateContainer();

        // The scene at opening time is remembered so Update can close the window, while shown, when it changes.
        currentScene = IVE_Main.manager.GetCurrentScene();
    }

    private void Update()
    {
        // The check runs only while the window is shown, so a hidden window ignores scene changes.
        if (!IsWindowHide && currentScene != IVE_Main.manager.GetCurrentScene())
            UIManager.HideWindow<VoiceCommandController>();
    }
}
