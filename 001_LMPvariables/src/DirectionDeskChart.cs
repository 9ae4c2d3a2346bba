/*
 * Adds a chart control panel to the direction desk. An immediate-mode GUI lets the operator pick
 * which chart content to show, choose fade-in and fade-out effects and durations, trigger a score
 * animation, dim or restore the side-light materials, and edit each stand's score. Start builds
 * the effect selectors and sliders, subscribes to the chart manager's initialization event, and
 * then waits in Init for the environment and the chart data before the base desk setup runs.
 * OnInizialized rebuilds the content selector and copies the saved options into the controls.
 * ShowAll then draws the panel on every GUI pass, in a wide or a stacked layout depending on the
 * desk camera's viewport width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DirectionDeskChart : DirectionDesk
{
    #region VARIABLE

    /// <summary>
    /// Materials dimmed and restored by SwitchQuinteLigth. QuinteColors holds their original
    /// colors, captured in Init at matching indices, so both lists must keep the same length and
    /// order.
    /// </summary>
    public List<Material> QuinteMaterials = new List<Material>();
    public List<Color> QuinteColors = new List<Color>();
    /// <summary>
    /// True while the side lights are at full color. It is flipped only when a fade coroutine
    /// finishes, so the button label reflects the last completed switch.
    /// </summary>
    private bool QuinteLight = true;

    SettingManager.settingSlider animationTime;
    SettingManager.settingSlider fadeInTime;
    SettingManager.settingSlider fadeOutTime;

    SettingManager.settingSelection ContentList;
    SettingManager.settingSelection EffectInList;
    SettingManager.settingSelection EffectOutList;

    /// <summary>
    /// Index of ContentList before the selection widget runs in the current GUI pass. It is used to
    /// detect a change and to roll that change back.
    /// </summary>
    int lastContentIndex;

    /// <summary>
    /// Rect1 and Rect2 are captured only on Repaint events, because GUILayoutUtility.GetLastRect
    /// gives real values only then. Layout passes reuse the values from the previous repaint.
    /// </summary>
    Rect Rect1;
    Rect Rect2;
    string Text3d = "";
    #endregion

    #region UNITY METHODS

    void Start()
    {
        // Both effect selectors list every FadeEffect name and default to SCALE, which is also the
        // fallback when parsing a selection fails.
        var effectNameList = Enum.GetNames(typeof(BelneTec.FadeEffect)).ToList();

        EffectInList = new SettingManager.settingSelection();
        EffectInList.Init(effectNameList, BelneTec.FadeEffect.SCALE.ToString());

        EffectOutList = new SettingManager.settingSelection();
        EffectOutList.Init(effectNameList, BelneTec.FadeEffect.SCALE.ToString());

        animationTime = new SettingManager.settingSlider("animationTime")
        {
            MinValue = 0,
            MaxValue = 10,
            Accuracy = 1,
            CurrentValue = 2.0f
        };

        fadeInTime = new SettingManager.settingSlider("fadeInTime")
        {
            MinValue = 0,
            MaxValue = 5,
            Accuracy = 1,
            CurrentValue = 1.0f
        };

        fadeOutTime = new SettingManager.settingSlider("fadeOutTime")
        {
            MinValue = 0,
            MaxValue = 5,
            Accuracy = 1
        };

        // The handler replaces ContentList each time the chart manager reports initialization, and
        // ShowAll reads ContentList, so that event must have fired before the panel is drawn.
        ChartDataManager.OnInizialized += OnInizialized;
        script = GetComponent<DirectionDeskChart>();

        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        // Original colors are copied before any dimming. The three-component constructor sets
        // alpha to 1, so a restore gives full opacity.
        foreach (var q in QuinteMaterials)
        {
            QuinteColors.Add(new Color(q.color.r, q.color.g, q.color.b));
        }

        // InitComponent and InitFinalize from the base desk run only after both the environment
        // and the chart data report ready.
        yield return new WaitUntil(() => IVE_Main.EnvironmentLoaded);
        yield return new WaitUntil(() => IVE_MainChart.ChartDataManager.Inizialized);

        InitComponent();

        yield return StartCoroutine(InitFinalize());
    }

    protected override void ShowAll(bool showCarousel = true, bool showNextCarousel = true)
    {
        // With one or no content entry there is nothing to choose, so the base desk is drawn with
        // both carousels and the chart panel is skipped.
        if (ContentList.Length() <= 1)
        {
            base.ShowAll(true, true);
            return;
        }
        BelneTec.ChartData cdata = IVE_MainChart.ChartDataManager.GetChartData();

        // When the current carousel is in the chart's carousel set, its visibility follows whether
        // the selected content name is also listed there. Otherwise the carousel is shown. The
        // next-carousel strip is always suppressed while the chart panel is active.
        if (currentCarousel != null && cdata.Option.Carousels.Contains(currentCarousel.id))
        {
            showCarousel = cdata.Option.Carousels.Contains(ContentList.CurrentValue);
        }
        else
        {
            showCarousel = true;
        }
        base.ShowAll(showCarousel, false);

        // The panel is not drawn while the file browser is open or the camera is still moving, and
        // it is drawn only after the chart data has initialized.
        if (SimpleFileBrowser.FileBrowser.IsOpen) return;

        if (Engine.camera.MovementTimeLeft == 0 && IVE_MainChart.ChartDataManager.Inizialized)
        {
            ShowData(label, box);
        }
    }

    /// <summary>
    /// Draws the controls block and then the per-cluster score editors. In the full-width layout
    /// the controls go into three side-by-side GUILayout areas, and clusters are dealt into three
    /// columns; otherwise everything stacks. BeginArea content does not consume layout space, so
    /// explicit GUILayout.Space calls reserve the height the areas cover.
    /// </summary>
    void ShowData(SettingGUI.guiLayoutLabel label, SettingGUI.guiLayoutBox box)
    {
        box.Show(Screen.width, "Postazioni Dati");
        label.width = 0;

        float spaceOffset = 10;
        float baseX = 8;
        float dirDeskWidth = Screen.width - baseX * 2;
        float textHeigh = label.style.CalcSize(new GUIContent("Oggetti da Visualizzare ")).x;

        float textWidth1 = label.style.CalcSize(new GUIContent("Esegui Score Animation in XX secondi")).x;
        float textWidth2 = label.style.CalcSize(new GUIContent("Esegui Score Animation in XX secondi")).x;

        VisualizzaTitolo(textHeigh * 2);
        GUILayout.Space(spaceOffset);
        if (Event.current.type == EventType.Repaint)
            Rect1 = GUILayoutUtility.GetLastRect();

        // The exact comparison with 1.0 picks the wide layout only when the desk camera's viewport
        // spans the whole screen width.
        if (DeskCamera.rect.width == 1.0)
        {
            // The area must fit an opened drop-down, so its height is the taller of the content
            // and effect list heights plus one button height.
            float yOffset = Mathf.Max(ContentList.comboBoxControl.getListHeight(), EffectInList.comboBoxControl.getListHeight());
            Rect rect = new Rect(
                0,
                Rect1.yMax + 4,
                dirDeskWidth * 0.36f,
                yOffset + ContentList.comboBoxControl.getButtonRect().height
           );
            GUILayout.BeginArea(rect);

            SelezionaOggetti(textHeigh);
            GUILayout.Space(spaceOffset);
            // Lower selectors are not drawn while an upper drop-down is open, so its list is not
            // covered. The effect-out selector comes before effect-in.
            if (!ContentList.comboBoxControl.isOpened())
            {
                SelezionaEffettoTransizione(textHeigh, "Effetto in Uscita ", EffectOutList);
                GUILayout.Space(spaceOffset);

                if (!EffectOutList.comboBoxControl.isOpened())
                {
                    SelezionaEffettoTransizione(textHeigh, "Effetto in Entrata ", EffectInList);
                }
            }

            GUILayout.EndArea();

            // The second column starts one margin after the first and is 30% of the desk width.
            // The third keeps that width after a 3% gap.
            rect.x += rect.width + baseX;
            rect.width = dirDeskWidth * 0.30f;

            GUILayout.BeginArea(rect);
            DurataAnimazioneSlider(textWidth1 * 0.8f);
            GUILayout.Space(spaceOffset);
            DurataEffettoUscita(textWidth1 * 0.8f);
            GUILayout.Space(spaceOffset);
            LuciButton(textWidth1);
            GUILayout.EndArea();

            rect.x += rect.width + dirDeskWidth * 0.03f;

            GUILayout.BeginArea(rect);
            EseguiAnimazioneButton(textWidth2 * 2);
            GUILayout.Space(spaceOffset);
            DurataEffettoEntrata(textWidth2 * 0.8f);
            GUILayout.Space(spaceOffset);
            ResetButton(textWidth2);
            GUILayout.EndArea();

            // Open drop-downs extend below their area, so the space they cover is reserved. The
            // rest of the panel, including the cluster scores, is then skipped for this pass.
            if (ContentList.comboBoxControl.isOpened())
            {
                GUILayout.Space(ContentList.comboBoxControl.getListHeight() + ContentList.comboBoxControl.getButtonRect().height);
            }
            if (EffectInList.comboBoxControl.isOpened())
            {
                GUILayout.Space(EffectInList.comboBoxControl.getListHeight() + EffectInList.comboBoxControl.getButtonRect().height);
            }

            if (EffectOutList.comboBoxControl.isOpened())
            {
                GUILayout.Space(EffectOutList.comboBoxControl.getListHeight() + EffectOutList.comboBoxControl.getButtonRect().height);
            }

            if (ContentList.comboBoxControl.isOpened() || EffectInList.comboBoxControl.isOpened() || EffectOutList.comboBoxControl.isOpened()) return;

            // Reserves about three control rows plus two gaps, the height of the side-by-side
            // columns.
            GUILayout.Space((label.textSize.y + 8) * 3 + spaceOffset * 2);
        }
        else
        {
            SelezionaOggetti(textWidth2);

            // In the stacked layout, each open drop-down reserves its list height and ends the
            // pass early so later controls cannot overlap it.
            if (ContentList.comboBoxControl.isOpened())
            {
                GUILayout.Space(ContentList.comboBoxControl.getListHeight() + ContentList.comboBoxControl.getButtonRect().height);
                return;
            }

            DurataAnimazioneSlider(textWidth2);
            EseguiAnimazioneButton(textWidth2);
            GUILayout.Space(spaceOffset);
            SelezionaEffettoTransizione(textWidth2, "Effetto in Uscita ", EffectOutList);
            if (EffectOutList.comboBoxControl.isOpened())
            {
                GUILayout.Space(EffectOutList.comboBoxControl.getListHeight() + EffectOutList.comboBoxControl.getButtonRect().height);
                return;
            }

            SelezionaEffettoTransizione(textWidth2, "Effetto in Entrata ", EffectInList);
            if (EffectInList.comboBoxControl.isOpened())
            {
                GUILayout.Space(EffectOutList.comboBoxControl.getListHeight() + EffectInList.comboBoxControl.getButtonRect().height);
                return;
            }

            DurataEffettoUscita(textWidth2);
            DurataEffettoEntrata(textWidth2);
            GUILayout.Space(spaceOffset);
            LuciButton(textWidth2);

            ResetButton(textWidth2);
        }

        GUILayout.Space(spaceOffset * 3f);

        BelneTec.ChartData cdata = IVE_MainChart.ChartDataManager.GetChartData();
        if (cdata == null) return;

        List<BelneTec.Cluster> clusters = cdata.GetInfostandCluster();

        if (DeskCamera.rect.width == 1.0)
        {
            // Clusters are dealt into three columns: indices 0,3,6… then 1,4,7… then 2,5,8…. Each
            // column's height is estimated as 3 per cluster plus (2 + stand count) rows of
            // label.textSize.y + 8, and the tallest estimate is reserved after the areas. Example:
            // one cluster with 4 stands and a row height of 20 gives 3 + 6×20 = 123.
            int div = 3;
            if (Event.current.type == EventType.Repaint)
                Rect2 = GUILayoutUtility.GetLastRect();

            float maxHeighCount = 0f;
            int pixelCount = 0;
            int lineCount = 0;

            Rect rect = new Rect(
                0,
                Rect2.yMax + 4,
                dirDeskWidth / div,
                Screen.height
           );


            GUILayout.BeginArea(rect);
            for (int i = 0; i < clusters.Count; i = i + div)
            {
                ShowScore(clusters[i]);

                //number of line * size of line
                lineCount += 2 + clusters[i].Stands.Count;

                GUILayout.Space(spaceOffset * 3f);
                pixelCount += 3;
            }
            GUILayout.EndArea();

            maxHeighCount = pixelCount + lineCount * (label.textSize.y + 8);
            pixelCount = 0;
            lineCount = 0;


            rect.x += rect.width + baseX;

            GUILayout.BeginArea(rect);
            for (int i = 1; i < clusters.Count; i = i + div)
            {
                ShowScore(clusters[i]);

                //number of line * size of line
                lineCount += 2 + clusters[i].Stands.Count;

                GUILayout.Space(spaceOffset * 3f);
                pixelCount += 3;
            }
            GUILayout.EndArea();
            maxHeighCount = Mathf.Max(maxHeighCount, pixelCount + lineCount * (label.textSize.y + 8));
            pixelCount = 0;
            lineCount = 0;


            rect.x += rect.width + baseX;
            GUILayout.BeginArea(rect);
            for (int i = 2; i < clusters.Count; i = i + div)
            {
                ShowScore(clusters[i]);

                //number of line * size of line
                lineCount += 2 + clusters[i].Stands.Count;

                GUILayout.Space(spaceOffset * 3f);
                pixelCount += 3;
            }
            GUILayout.EndArea();

            maxHeighCount = Mathf.Max(maxHeighCount, pixelCount + lineCount * (label.textSize.y + 8));

            GUILayout.Space(maxHeighCount + spaceOffset);
        }
        else
        {
            // The stacked layout lists all clusters in one column, where normal layout flow takes
            // care of height.
            for (int i = 0; i < clusters.Count; i++)
            {
                ShowScore(clusters[i]);
                GUILayout.Space(spaceOffset * 3f);
            }
        }
    }

    /// <summary>
    /// The button pushes the text area's current contents to the 3D text controller and stores them
    /// in the chart options. The text area edits Text3d directly, so typing alone does not change
    /// the scene.
    /// </summary>
    void VisualizzaTitolo(float labelWidth)
    {

        GUILayout.BeginHorizontal();

        label.width = labelWidth;
        label.Text = "Visualizza il seguente Titolo";

        if (Engine.gui.GuiLayoutButton(label))
        {
            ChartDataManager.TextController.Text(Text3d);

            BelneTec.ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
            if (chartData != null) chartData.Option.Text3d = Text3d;
        }

        GUIStyle textStyle = SettingGUI.getTextStyle(label.Color, label.textSize.y);
        textStyle.alignment = TextAnchor.UpperLeft;
        Text3d = GUILayout.TextArea(Text3d, textStyle);

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Detects a new choice by comparing the selected index before and after the widget. The change
    /// is reverted while the gesture carousel is detached; otherwise it starts the fade coroutine.
    /// </summary>
    void SelezionaOggetti(float labelWidth)
    {
        GUILayout.BeginHorizontal();

        label.width = labelWidth;
        label.Text = "Oggetti da Visualizzare ";
        Engine.gui.GuiLayoutLabel(label);

        label.width = 0;
        label.Text = "";

        lastContentIndex = ContentList.CurrentIndex;

        ContentList.CurrentValue = Engine.gui.GuiLayoutSelection(label, ContentList);

        GUILayout.EndHorizontal();

        if (lastContentIndex != ContentList.CurrentIndex)
        {
            if (IVE_Gesture.carousel != null && IVE_Gesture.carousel.detached)
            {
                ContentList.CurrentIndex = lastContentIndex;
                return;
            }

            StartCoroutine(OnSelezionaOggetti());
        }

    }

    /// <summary>
    /// If the timeline chosen in the base desk's timeline selector is playing, this waits for it to
    /// stop, then fades to the selected content. Effect names are parsed ignoring case, and
    /// unparseable names fall back to SCALE.
    /// </summary>
    IEnumerator OnSelezionaOggetti()
    {
        List<IVE_Settings.Timeline> multipleTimelines = IVE_Main.manager.GetCurrentScene().Timelines;

        if (multipleTimelines.Count > 0)
        {
            IVE_Settings.Timeline tl = multipleTimelines.Find(x => x.id == timelineSelector.CurrentValue);
            if (tl != null && tl.playing)
            {
                yield return StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(tl));
            }
        }

        if (!Enum.TryParse(EffectInList.CurrentValue, true, out BelneTec.FadeEffect fEffectIn))
        {
            fEffectIn = BelneTec.FadeEffect.SCALE;
        }

        if (!Enum.TryParse(EffectOutList.CurrentValue, true, out BelneTec.FadeEffect fEffectOut))
        {
            fEffectOut = BelneTec.FadeEffect.SCALE;
        }

        // The fade is started without being awaited, so this coroutine ends right after launching
        // it.
        StartCoroutine(IVE_MainChart.ChartDataManager.FadeObjects(
            ContentList.CurrentValue,
            fadeInTime.CurrentValue,
            fadeOutTime.CurrentValue,
            fEffectIn,
            fEffectOut
        ));
    }

    void SelezionaEffettoTransizione(float labelWidth, string text, SettingManager.settingSelection selection)
    {
        GUILayout.BeginHorizontal();

        label.width = labelWidth;
        label.Text = text;
        Engine.gui.GuiLayoutLabel(label);

        label.width = 0;
        label.Text = "";

        selection.CurrentValue = Engine.gui.GuiLayoutSelection(label, selection, true);

        GUILayout.EndHorizontal();
    }

    void DurataAnimazioneSlider(float labelWidth)
    {
        label.width = labelWidth;
        label.Text = "Durata Score Animation";
        animationTime.CurrentValue = Engine.gui.GuiLayoutSlider(label, animationTime, 4);
    }

    void EseguiAnimazioneButton(float labelWidth)
    {
        label.width = labelWidth;
        // The label shows the current slider value, and the button passes that same value as the
        // animation duration.
        label.Text = "Esegui Score Animation in " + animationTime.CurrentValue.ToString() + " secondi";
        if (Engine.gui.GuiLayoutButton(label))
        {
            StartCoroutine(IVE_MainChart.ChartDataManager.Play(animationTime.CurrentValue));
        }
    }

    void DurataEffettoUscita(float labelWidth)
    {
        label.width = labelWidth;
        label.Text = "Durata Effetto di Uscita";
        fadeOutTime.CurrentValue = Engine.gui.GuiLayoutSlider(label, fadeOutTime, 4);
    }
    void DurataEffettoEntrata(float labelWidth)
    {
        label.width = labelWidth;
        label.Text = "Durata Effetto di Entrata";
        fadeInTime.CurrentValue = Engine.gui.GuiLayoutSlider(label, fadeInTime, 4);
    }

    void LuciButton(float labelWidth)
    {
        label.width = labelWidth;
        // The label offers the opposite of the current light state.
        label.Text = QuinteLight ? "Abbassa Luci Quinte" : "Alza Luci Quinte";
        if (Engine.gui.GuiLayoutButton(label))
        {
            // Each press starts a new two-second fade; QuinteLight flips only when that coroutine
            // ends.
            StartCoroutine(SwitchQuinteLigth(2.0f));
        }
    }
    void ResetButton(float labelWidth)
    {
        label.width = labelWidth;
        label.Text = "Reset Postazioni Dati";
        if (Engine.gui.GuiLayoutButton(label))
        {
            IVE_MainChart.ChartDataManager.Reset();
        }
    }

    /// <summary>
    /// Draws the cluster name centered in white, then one text field per stand. The font size is
    /// lowered by 6 and the color cached for the block, then both are restored, because label is
    /// shared by every control in the panel.
    /// </summary>
    void ShowScore(BelneTec.Cluster ln)
    {
        label.FontSize -= 6;

        GUILayout.BeginVertical();

        label.width = 0;
        label.Text = ln.Name;
        Color cacheColor = label.Color;
        label.Color = Color.white;
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        Engine.gui.GuiLayoutLabel(label);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        label.Color = cacheColor;

        foreach (InfoStand stand in ln.Stands)
        {
            if (stand == null) continue;

            GUILayout.BeginHorizontal();

            label.Text = " " + stand.Title.Replace('\n', ' ');
            label.style.alignment = TextAnchor.MiddleRight;
            // Each field is named after its stand id so focus can be checked. While the field has
            // focus, the typed text is kept as is; once focus moves away, SetValue parses and
            // clamps it and rewrites ScoreText in formatted form.
            GUI.SetNextControlName("value" + stand.Id());
            stand.ScoreText = Engine.gui.GuiLayoutTextField(stand.ScoreText, label);
            if (GUI.GetNameOfFocusedControl() != "value" + stand.Id())
            {
                stand.SetValue();
            }

            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
        label.FontSize += 6;
    }

    /// <summary>
    /// Fades the side materials between their captured colors and a 0.1 floor over duration seconds
    /// of frame time, multiplying each original color by t. Multiplying a Color scales its alpha
    /// too. Brightening ends by writing the exact original colors. Example: with duration 2 at 60
    /// fps, t moves about 0.0083 per frame, so covering 0.9 takes about 108 frames.
    /// </summary>
    IEnumerator SwitchQuinteLigth(float duration)
    {
        float MinColor = 0.1f;

        if (QuinteLight)
        {
            //spegni luci
            float t = 1;
            while (t >= MinColor)
            {
                for (int i = 0; i < QuinteMaterials.Count; i++)
                {
                    QuinteMaterials[i].color = QuinteColors[i] * t;
                }
                yield return null;

                foreach (var q in QuinteMaterials)
                {
                    q.color = new Color(MinColor, MinColor, MinColor);
                }

                t -= Time.deltaTime / duration;
            }
        }
        else
        {
            //accendi luci
            float t = MinColor;
            while (t < 1)
            {
                for (int i = 0; i < QuinteMaterials.Count; i++)
                {
                    QuinteMaterials[i].color = QuinteColors[i] * t;
                }
                yield return null;

                t += Time.deltaTime / duration;
            }

            for (int i = 0; i < QuinteMaterials.Count; i++)
            {
                QuinteMaterials[i].color = QuinteColors[i];
            }
        }

        QuinteLight = !QuinteLight;
    }

    /// <summary>
    /// Rebuilds ContentList from the manager's content names. When chart data and content exist, it
    /// restores the saved title, selected content, durations and effects into the controls.
    /// Otherwise the selector is left empty and the title is cleared. Fading is then reset with
    /// SCALE.
    /// </summary>
    void OnInizialized()
    {
        BelneTec.ChartData cdata = IVE_MainChart.ChartDataManager.GetChartData();

        ContentList = new SettingManager.settingSelection();
        List<string> content = IVE_MainChart.ChartDataManager.Content();
        if (cdata != null && content.Count > 0)
        {
            Text3d = cdata.Option.Text3d;
            ContentList.Init(content, cdata.CurrentContent.Label);

            animationTime.CurrentValue = cdata.Option.AnimationTime;
            fadeInTime.CurrentValue = cdata.Option.FadeTimeIn;
            fadeOutTime.CurrentValue = cdata.Option.FadeTimeOut;
            EffectInList.CurrentValue = cdata.Option.FadeEffectIn.ToString();
            EffectOutList.CurrentValue = cdata.Option.FadeEffectOut.ToString();
        }
        else
        {
            Text3d = "";
            ContentList.Init();
        }

        IVE_MainChart.ChartDataManager.ResetFading(BelneTec.FadeEffect.SCALE);
    }

    /// <summary>
    /// After the base reload, this also restarts the chart manager's Init coroutine.
    /// </summary>
    protected override void Reload()
    {
        base.Reload();
        StartCoroutine(IVE_MainChart.ChartDataManager.Init());
    }

    /// <summary>
    /// Restores the original colors on quit. Changing a material asset's color at runtime can
    /// persist into the asset in the editor.
    /// </summary>
    private void OnApplicationQuit()
    {
        for (int i = 0; i < QuinteMaterials.Count; i++)
        {
            QuinteMaterials[i].color = QuinteColors[i];
        }
    }
    #endregion
}
