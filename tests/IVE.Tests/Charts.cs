/*
 * Drives the chart features of the player's Gallery and Showroom scenes the way a user would, then
 * checks what is shown on screen, in memory and in the saved files. The small helpers send a
 * click, a typed text or a choice to each registered UI system in turn, and then run frames so
 * that handlers, coroutines and fades can complete. Most tests reach a loaded Gallery scene, work
 * the chart windows, and then call Reopen, which builds the same working folder again, so that
 * later assertions see only what was written to project.xml, the xlsx tables and the CSV. Until is
 * the common wait.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IveStart;
using BelneTec;
using UnityEngine;
using UnityEngine.UIElements;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>The charts of the example's Gallery scene (Gallery.xlsx, vendite.csv), shown and edited.</summary>
    public class Charts : StageTest
    {
        /// <summary>
        /// Concatenates the text dump of every UI system in UISystems.All order (UI Toolkit, then
        /// uGUI, then IMGUI), so assertions can search one string for element names and quoted
        /// labels from any of them.
        /// </summary>
        static string Show() { var w = new StringWriter(); foreach (var u in UISystems.All) u.Show(w); return w.ToString(); }
        /// <summary>
        /// Any stops at the first system that accepts the name, so an element known to two systems
        /// is clicked once; the name is the assertion message, so a failed lookup reports which
        /// element was missing. The frame count defaults to 2, and callers pass more when a fade or
        /// animation must finish first.
        /// </summary>
        static void Click(string name, int frames = 2) { Assert.True(UISystems.All.Any(u => u.Click(name)), name); Runtime.Frames(frames); }
        /// <summary>
        /// Unlike Click, typing and choosing run only one frame, which is enough for the field's
        /// change to be seen before the next step.
        /// </summary>
        static void Type(string name, string text) { Assert.True(UISystems.All.Any(u => u.Type(name, text)), name); Runtime.Frame(); }
        static void Choose(string name, string value) { Assert.True(UISystems.All.Any(u => u.Choose(name, value)), name); Runtime.Frame(); }

        /// <summary>The player, on the Gallery scene with its charts loaded.</summary>
        static void Gallery()
        {
            // Loaded must come before the key press: the charts of every scene have to be ready
            // before the scene switch that shows them.
            Start("ive", 1);
            Loaded();
            // The key stays queued until the next Runtime.Frame, which makes it down for exactly
            // that one frame; the second frame lets the switch to Gallery settle before the test
            // looks at it.
            Runtime.PressKey(KeyCode.S);
            Runtime.Frames(2);
        }

        /// <summary>Runs frames until DONE (at most 300).</summary>
        static void Until(Func<bool> done)
        {
            // done is checked before each frame, so a condition that already holds runs no frames.
            // With the default step of 1/30 s, 300 frames is ten seconds of game time. The final
            // assert checks again, so a condition that turns true on the last allowed frame still
            // passes.
            for (int i = 0; i < 300 && !done(); i++) Runtime.Frame();
            Assert.True(done());
        }

        /// <summary>Runs frames until the charts of every scene are loaded.</summary>
        static void Loaded() => Until(() => IVE_MainChart.ChartDataManager.Inizialized);

        /// <summary>The player on a new folder whose vendite.csv holds CSV, on the Gallery scene with its charts loaded.</summary>
        static void GalleryWithCsv(string csv)
        {
            Stage.Open(NewFolder());
            // The CSV is written before Scenes.Build, because the charts read it while they load;
            // writing it later would leave the old values on screen.
            File.WriteAllText(Path.Combine(Stage.WorkDir, "vendite.csv"), csv);
            Assert.True(Scenes.Build("ive"));
            Loaded();
            Runtime.PressKey(KeyCode.S);
            Runtime.Frames(2);
        }

        /// <summary>
        /// Looks the data up by scene id rather than taking the current ChartData, so it still
        /// finds Gallery after Reopen, which does not switch scenes; it is null if no such scene
        /// was loaded.
        /// </summary>
        static ChartData GalleryData => IVE_MainChart.ChartDataManager.ChartData.Find(d => d.Scene.id == "Gallery");

        /// <summary>Opens the same working folder again, as a user reopening the project.</summary>
        static void Reopen()
        {
            // Same folder, fresh build: anything an assertion reads afterwards must have come back
            // from the files on disk.
            Stage.Open(Stage.WorkDir);
            Assert.True(Scenes.Build("ive"));
            Loaded();
        }

        static void ShowContent(string label)
        {
            Click("Chart");
            Click("Show");
            // Twenty frames give the Show fade, two thirds of a second at the default step, time
            // to put the new content in place.
            Click(label, 20);
        }

        [Fact]
        public void TheScenesChartsLoadFromTheirTable()
        {
            Gallery();
            ChartData data = IVE_MainChart.ChartData;
            // The cluster order follows the rows of Gallery.xlsx, and later tests index into it: 0
            // is the graph, 1 the pie, 2 the bar and 3 the stands.
            Assert.Equal(new[] { "VENDITE", "QUOTE", "TOTALI", "PUNTI" }, data.Cluster.Select(c => c.Name));
            string shown = Show();
            // The doubled backslash in the C# literal makes a literal backslash followed by n,
            // which is how the dump writes the line break inside the legend title.
            Assert.Contains("Title: TextMeshProUGUI \"Vendite: situazione al\\n31/12/2023\"", shown);
            Assert.Contains("\"Nord: 30\"", shown);
            Assert.Contains("\"Sud: 20\"", shown);
            // The pie's slices share the circle by the last date's values; the stands hold their scores.
            var pie = data.Cluster[1].Go.GetComponentInChildren<ChartAndGraph.WorldSpacePieChart>(true);
            // Worked example: Nord 30 and Sud 20 make 50, so the slices take 30/50 × 360 = 216
            // degrees and 20/50 × 360 = 144 degrees; the spans are rounded so that float error
            // does not fail the comparison.
            Assert.Equal(new[] { 216f, 144f }, pie.GetComponentsInChildren<ChartAndGraph.PieInfo>(true).Select(p => Mathf.Round(p.pieObject.AngleSpan)));
            Assert.Equal(new[] { ("Alfa", 40f), ("Beta", 70f) }, data.Cluster[3].Stands.Select(s => (s.Title, s.Value)));
        }

        [Fact]
        public void ShowSwitchesTheContent()
        {
            Gallery();
            // The options' "try" switch fades to the next content in the Show list.
            Click("opt-chart-btn");
            // Thirty frames, one second at the default step, cover the fade; afterwards the
            // content following VENDITE in the Show list, QUOTE, is current.
            Click("try-animation-switch_btn", 30);
            Assert.Equal("QUOTE", IVE_MainChart.ChartData.CurrentContent.Label);
            ShowContent("PUNTI");
            ChartData data = IVE_MainChart.ChartData;
            Assert.Equal("PUNTI", data.CurrentContent.Label);
            Assert.True(data.Cluster[3].Go.activeSelf);
            Assert.False(data.Cluster[0].Go.activeSelf);
            string shown = Show();
            Assert.Contains("Titolo: TextMeshPro \"Alfa\"", shown);
            Assert.DoesNotContain("Vendite: situazione", shown);
            // A carousel listed with the charts takes the place of every chart.
            ShowContent("Ruota");
            Assert.Equal("Ruota", IVE_Main.manager.GetCurrentCarousel().id);
            // No cluster may stay active once the carousel is shown.
            Assert.DoesNotContain(data.Cluster, c => c.Go.activeSelf);
        }
    
        [Fact]
        public void AddedChartIsSavedInTheTable()
        {
            Gallery();
            Click("chart-add-btn");
            Choose("chart-type_drop", "Bar");
            Type("chart-name_field", "nuovo");
            Type("chart-title_field", "Nuovo grafico");
            Click("add-chart_btn");
            // The typed name "nuovo" comes back upper-cased as the content label. The
            // null-conditional guards the frames in which ChartData is not set while the charts
            // reload.
            Until(() => IVE_MainChart.ChartData?.CurrentContent.Label == "NUOVO");
            Reopen();
            Cluster added = GalleryData.Cluster.Single(c => c.Name == "NUOVO");
            Assert.Equal((DataSetType.Bar, "Nuovo grafico"), (added.Type, added.Title));
        }

        [Fact]
        public void CarouselIsRemovedFromAndAddedToTheCharts()
        {
            Gallery();
            Click("chart-add-btn");
            Choose("chart-type_drop", "Carousel");
            Choose("select-carousel_drop", "Ruota");
            // Choosing an existing carousel turns the add button into one that adds that carousel,
            // which shows that the window recognised it.
            Assert.Contains("Button #add-chart_btn: Add selected Carousel to Data", Show());
            string project = Path.Combine(Stage.WorkDir, "project.xml");
            // Forty frames let the removal reach project.xml and the Show list before either is
            // read.
            Click("remove-chart_btn", 40);
            Assert.DoesNotContain("<Carousel id=\"Ruota\"", File.ReadAllText(project));
            Assert.DoesNotContain("Ruota", IVE_MainChart.ChartDataManager.Content());
            Click("add-chart_btn", 40);
            Assert.Contains("<Carousel id=\"Ruota\"", File.ReadAllText(project));
            Assert.Equal("Ruota", IVE_Main.manager.GetCurrentCarousel().id);
        }

        [Fact]
        public void EditedChartIsSavedInTheTable()
        {
            Gallery();
            Click("chart-edit-btn");
            Type("title_field", "Vendite nuove");
            Click("X_TextField");
            Type("X_TextField", "2");
            // A slider is set through Choose with its value written as a string.
            Choose("font-size_slider", "40");
            Click("apply_btn", 5);
            // The legend takes the new title at once.
            Assert.Contains("Title: TextMeshProUGUI \"Vendite nuove: situazione al\\n31/12/2023\"", Show());
            Reopen();
            Cluster edited = GalleryData.Cluster[0];
            Assert.Equal(("Vendite nuove", 2f, 40), (edited.Title, edited.Position.x, edited.Font.Size));
            // The axis shadow keeps its half-transparent alpha, which the table holds in the fill alone.
            Assert.Equal(128, Mathf.RoundToInt(edited.CommonAxis.ShadowColor.a * 255));
        }

        [Fact]
        public void ChartColourComesBackWhenAnAppliedGradientIsTurnedOff()
        {
            Gallery();
            Click("chart-edit-btn");
            // Sets the colour to pure red through the hex field, then turns the gradient on and
            // applies both changes.
            Click("ColorBox#5");
            Type("HexField", "FF0000");
            Click("Ok-button");
            Click("gradient_check");
            Click("apply_btn", 5);
            // Reset takes the edits back from the applied copy.
            Click("reset_btn");
            Click("gradient_check");
            // ToHtmlStringRGB drops alpha, so only the red, green and blue channels must match.
            Assert.Equal("FF0000", ColorUtility.ToHtmlStringRGB(GalleryData.Cluster[0].Font.Color));
        }

        [Fact]
        public void EditedPointIsSavedInTheTable()
        {
            Gallery();
            ShowContent("PUNTI");
            Click("chart-point-btn");
            Type("title_field", "Gamma");
            Choose("value_slider", "55");
            Click("apply_btn", 5);
            Reopen();
            StandPoint point = GalleryData.Cluster[3].Point[0];
            Assert.Equal(("Gamma", 55f), (point.Title, point.Score));
        }

        [Fact]
        public void PointRemovedAfterAnUnsavedMoveIsTheOneRemoved()
        {
            Gallery();
            ShowContent("PUNTI");
            Click("chart-point-btn");
            // The move is not applied, so the element removed next must still be the one that was
            // picked, the first point, Alfa.
            Click("mv-right_btn");
            // Queued before the click because the confirmation reads its answer while the click's
            // frames run; an empty queue would answer cancel.
            Prompts.Answers.Enqueue("yes");
            Click("remove_btn", 5);
            Reopen();
            Assert.Equal(new[] { "Beta" }, GalleryData.Cluster[3].Point.Select(p => p.Title));
        }

        [Fact]
        public void ChartOptionsAreSavedInTheSceneXml()
        {
            Gallery();
            Click("opt-chart-btn");
            Type("text3d_field", "Fatturato");
            Click("apply_btn", 5);
            // Checks the applied text twice: on the live 3D text component and in project.xml,
            // before any reload.
            Assert.Equal("Fatturato", ChartDataManager.TextController.SimpleHelvetica.Text);
            Assert.Contains("text=\"Fatturato\"", File.ReadAllText(Path.Combine(Stage.WorkDir, "project.xml")));
            Reopen();
            // Opening the window leaves the light's soft shadows as they were.
            Assert.Equal(("Fatturato", LightShadows.Soft), (GalleryData.Option.Text3d, GalleryData.Option.Light.shadowType));
        }

        [Fact]
        public void InfoStandScoresRiseToTheirValue()
        {
            Gallery();
            ShowContent("PUNTI");
            Click("opt-chart-btn");
            // Ten frames into the trial animation the shown score must still be climbing, below
            // the stand's target.
            Click("try-animation-infostand_btn", 10);
            InfoStand stand = GalleryData.Cluster[3].Stands[0];
            Assert.True(float.Parse(stand.RisultatoText.text) < stand.Score);
            Runtime.Frames(60);
            // Sixty more frames end the rise. N0 formats with no decimals in the current culture,
            // so a score of 70 must read "70".
            Assert.Equal(stand.Score.ToString("N0"), stand.RisultatoText.text);
        }

        [Fact]
        public void UnreadableCsvLinkGivesTheCodesError()
        {
            Stage.Open(NewFolder());
            File.Delete(Path.Combine(Stage.WorkDir, "vendite.csv"));
            // Runtime.Log writes to Console.Out, so swapping the writer captures the load's
            // messages; the finally block restores the console even if the build or the wait
            // throws.
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                Assert.True(Scenes.Build("ive"));
                Loaded();
            }
            finally { Console.SetOut(console); }
            // Only the file name followed by ": " is required, whatever the error text that
            // follows it.
            Assert.Contains("vendite.csv: ", log.ToString());
        }
    
        [Fact]
        public void CategoriesAreAddedRenamedAndRemoved()
        {
            Gallery();
            Click("chart-categories-btn");
            // Renames Nord, hides Sud and shows Est, all in one window, then applies every change
            // with a single click.
            Choose("data-col_drop", "Nord");
            Type("legend_field", "Nord-Est");
            Choose("data-col_drop", "Sud");
            Click("show_check");
            Choose("data-col_drop", "Est");
            Click("show_check");
            Click("apply_btn", 5);
            string shown = Show();
            Assert.Contains("\"Nord-Est: 30\"", shown);
            Assert.Contains("\"Est: 12\"", shown);
            Assert.DoesNotContain("\"Sud: 20\"", shown);
            Reopen();
            // Only the categories still shown are compared, each as its table header and its
            // legend label.
            var shownCategories = GalleryData.Cluster[0].LegendCategories.Where(c => c.show).Select(c => (c.Header, c.Label));
            Assert.Equal(new[] { ("Nord", "Nord-Est"), ("Est", "Est") }, shownCategories);
            // The axis line colour comes back as written, not transparent.
            Assert.Equal(1f, GalleryData.Cluster[0].CommonAxis.LineColor.a);
        }

        [Fact]
        public void LabelsAndLegendTitleAreShownAndSaved()
        {
            Gallery();
            Click("chart-categories-btn");
            Click("show-ive-labels_check");
            Choose("ive-labels-setting_drop", "CUSTOM");
            Click("ive-show-value_check");
            Choose("legend-setting_drop", "CUSTOM");
            // The placeholder is kept as typed in the saved legend title, while the shown title
            // replaces it with the cluster's title, Vendite.
            Type("title_field", "Totale <?cluster>");
            Choose("font-size_slider", "40");
            Click("apply_btn", 5);
            string shown = Show();
            Assert.Contains("TMP: TextMeshProUGUI \"Nord 30\"", shown);
            Assert.Contains("Title: TextMeshProUGUI \"Totale Vendite\"", shown);
            Reopen();
            Cluster saved = GalleryData.Cluster[0];
            // The saved label and legend settings are compared as one tuple, so any field that
            // does not survive Reopen fails the test.
            Assert.Equal((true, true, 40, "Totale <?cluster>"), (saved.IveLabel.Show, saved.IveLabel.AddValue, saved.IveLabel.Font.Size, saved.Legend.Title));
        }
    
        [Fact]
        public void PieLabelsWhoseRoundedSharesMakeAHundredAreShown()
        {
            // Worked example: 1 + 8 + 2 = 11, so the shares are 9.09%, 72.73% and 18.18% once
            // rounded to two decimals.
            GalleryWithCsv("Anno,Nord,Sud,Est\n2023,1,8,2\n");
            ShowContent("QUOTE");
            string log = Logged(() =>
            {
                Click("chart-categories-btn");
                // Est starts hidden; showing it makes a third slice whose rounded shares must be
                // balanced against the others.
                Choose("data-col_drop", "Est");
                Click("show_check");
                Click("apply_btn", 5);
            });
            Assert.DoesNotContain("Exception", log);
            // 9.09 + 72.73 + 18.18 make 100 but for the float's last bit: no label needs raising or lowering.
            var pie = GalleryData.Cluster[1].Go.GetComponentInChildren<IVE_Pie_Manager>(true);
            Assert.Equal(new[] { 9.09f, 72.73f, 18.18f }, pie.IveLabelCategories.Select(l => l.RoundedPercentage));
        }

        [Fact]
        public void NegativeValuesGiveANegativeAxisOrigin()
        {
            Stage.Open(NewFolder());
            // Graph rows: 2022 has Nord -35 and Sud 20, 2023 has Nord 30 and Sud -5; the lowest
            // value across all dates is -35.
            File.WriteAllText(Path.Combine(Stage.WorkDir, "vendite.csv"), "Anno,Nord,Sud\n2022,-35,20\n2023,30,-5\n");
            Assert.True(Scenes.Build("ive"));
            Loaded();
            var graph = GalleryData.Cluster[0].Go.GetComponentInChildren<IVE_Graph>(true);
            var bar = GalleryData.Cluster[2].Go.GetComponentInChildren<IVE_Bar>(true);
            // The graph's axis spans every date, the bar's only the last one (-5 rounds down to -6).
            Assert.Equal((-40.0, -6.0), (graph.GraphChart.DataSource.VerticalViewOrigin, bar.BarChart.DataSource.MinValue));
        }
    
        /// <summary>A new folder whose Gallery scene holds TIMELINE, opened in the Timeline window on that scene.</summary>
        static void GalleryTimeline(string timeline)
        {
            Stage.Open(NewFolder());
            // Relative paths resolve in the folder that Stage.Open just made current, so this
            // edits that project's project.xml.
            XElement project = XElement.Load("project.xml");
            // The timeline goes into the last scene element, Gallery's, before the build reads the
            // file.
            project.Elements("scene").Last().Element("Timelines").Add(XElement.Parse(timeline));
            project.Save("project.xml");
            Assert.True(Scenes.Build("ive"));
            Loaded();
            Runtime.PressKey(KeyCode.S);
            Runtime.Frames(2);
            // Opening the window needs one frame before its drop-down takes the timeline's id,
            // which is read back from the given XML.
            ActionManager.Instance.TimeLineAction.Open();
            Runtime.Frame();
            Choose("Open_Drop", XElement.Parse(timeline).Attribute("id").Value);
        }

        [Fact]
        public void TimelineAnimatesTheGraphAndStops()
        {
            GalleryTimeline("<timeline id='Graph'><track type='Chart' item='Chart/VENDITE'>" +
                "<event type='ChartSet' start_time='0' end_time='0' /><event type='ChartAnimation' start_time='0.5' end_time='2.5' component='' field='(0, 0)' value='' />" +
                "</track></timeline>");
            // Forty-five frames are 1.5 s, inside the 0.5 to 2.5 s animation, so the legend still
            // shows the earlier date.
            Click("play_btn", 45);
            Assert.Contains("Title: TextMeshProUGUI \"Vendite: situazione al\\n31/12/2022\"", Show());
            Click("stop_btn", 5);
            // Stop must put back the last date and leave VENDITE as the only active chart.
            Assert.Contains("Title: TextMeshProUGUI \"Vendite: situazione al\\n31/12/2023\"", Show());
            Assert.Equal(new[] { "VENDITE" }, GalleryData.Cluster.Where(c => c.Go.activeSelf).Select(c => c.Name));
        }

        [Fact]
        public void ScrubbedSwitchWithNoFadeInShowsTheNewChart()
        {
            GalleryTimeline("<timeline id='Switch'>" +
                "<track type='Chart' item='Chart/VENDITE'><event type='ChartSet' start_time='0' end_time='0' /></track><track type='Chart' item='Chart/QUOTE'>" +
                "<event type='ChartSwitch' start_time='0' end_time='2' component='(SCALE,SCALE)' field='(1,0)' value='(1.000,1.000)' /></track></timeline>");
            // Past the 1 s fade-out, the pie is shown at once.
            Type("CurrentTimeSec_Field", "1.5");
            // Apply moves the timeline to the typed time without playing it.
            Click("Apply_Btn");
            Assert.Equal(new[] { "QUOTE" }, GalleryData.Cluster.Where(c => c.Go.activeSelf).Select(c => c.Name));
        }

        [Fact]
        public void PieOverTimeAnimationEndsWithASingleDate()
        {
            GalleryWithCsv("Anno,Nord,Sud\n2023,30,20\n");
            ShowContent("QUOTE");
            var pie = GalleryData.Cluster[1].Go.GetComponentInChildren<IVE_Pie_Manager>(true);
            bool ended = false;
            System.Collections.IEnumerator Run()
            {
                // Yielding the Coroutine returned by StartCoroutine waits until Play itself
                // finishes, so ended flips only after the animation's end.
                yield return pie.StartCoroutine(pie.Play(1f, 0, 0, IVE_Pie_Manager.AnimationMode.OverTime));
                ended = true;
            }
            pie.StartCoroutine(Run());
            // Forty frames are about 1.33 s, past the 1 s animation that Play was given.
            Runtime.Frames(40);
            Assert.True(ended);
        }
    
        [Fact]
        public void PieSweepCutShortKeepsMovingItsLabels()
        {
            Gallery();
            ShowContent("QUOTE");
            Click("opt-chart-btn");
            // A 5 s sweep started with only ten frames run is still in progress when the over-time
            // animation is tried.
            Choose("animation-time-chart_slider", "5");
            Choose("pie-mode_drop", "AngleSpan");
            Click("try-animation-chart_btn", 10);
            // Tried again, over time, before the sweep ends.
            Choose("pie-mode_drop", "OverTime");
            Click("try-animation-chart_btn", 100);
            // A later redraw (here a quarter turn) still moves a label on the rim with its slice.
            var pie = GalleryData.Cluster[1].Go.GetComponentInChildren<IVE_Pie_Manager>(true);
            ChartLabel label = pie.IveLabelCategories[0];
            pie.UpdateIveLabelOrigin(label, Vector3.up, 0, 0);
            Vector3 before = label.Point1Offset;
            // A quarter turn of the start angle, then three frames for the pie to redraw and its
            // labels to follow.
            pie.PieChart.StartAngle += 90;
            Runtime.Frames(3);
            Assert.NotEqual(before, label.Point1Offset);
        }

        /// <summary>The player, on Showroom (no table), with the pie "torta" added from the Chart window.</summary>
        static void AddPieToShowroom()
        {
            // No key press here, so the player stays on Showroom, the scene without a table.
            Start("ive", 1);
            Loaded();
            Click("chart-add-btn");
            Choose("chart-type_drop", "Pie");
            Type("chart-name_field", "torta");
            Click("add-chart_btn");
            Until(() => IVE_MainChart.ChartData?.CurrentContent.Label == "TORTA");
        }

        [Fact]
        public void ChartAddedToASceneWithoutATableMakesTheTable()
        {
            AddPieToShowroom();
            // Adding the first chart must have created the scene's workbook next to project.xml.
            Assert.True(File.Exists(Path.Combine(Stage.WorkDir, "Showroom.xlsx")));
            Reopen();
            Assert.Equal("TORTA", IVE_MainChart.ChartDataManager.ChartData.Find(d => d.Scene.id == "Showroom").Cluster.Single().Name);
        }

        [Fact]
        public void RemovingTheOnlyChartLeavesAValidTable()
        {
            AddPieToShowroom();
            Click("chart-edit-btn");
            Prompts.Answers.Enqueue("yes");
            Click("remove_btn", 40);
            // The workbook must still load, with no group left in it, and leave Utils.Error empty.
            Assert.Empty(Utils.Load(Path.Combine(Stage.WorkDir, "Showroom.xlsx")));
            Assert.Equal("", Utils.Error);
        }

        [Fact]
        public void RemovingTheLastGroupClearsEveryRowOfItsSheet()
        {
            Start("ive", 1);
            string table = Path.Combine(Stage.WorkDir, "Gallery.xlsx");
            var groups = Utils.Load(table);
            // The stands' group, removed last, holds more rows than the DataSet sheet then does.
            Utils.SaveAllInfoStand(table, "PUNTI", Enumerable.Range(1, 6).Select(i => new StandPoint { Title = "P" + i }).ToList());
            foreach (Cluster group in groups) Utils.RemoveCluster(table, group);
            using var package = new OfficeOpenXml.ExcelPackage(new FileInfo(table));
            // EPPlus cells are one-based, so this is the first column of row 4, which must be
            // empty once every group is gone.
            Assert.Null(package.Workbook.Worksheets["Cluster"].Cells[4, 1].Value);
        }

        [Fact]
        public void OptionsOfASceneWithoutATableAreSavedAndReadBack()
        {
            Start("ive", 1);
            Loaded();
            Click("opt-chart-btn");
            Type("text3d_field", "Benvenuti");
            Click("apply_btn", 5);
            Reopen();
            Option saved = IVE_MainChart.ChartDataManager.ChartData.Find(d => d.Scene.id == "Showroom").Option;
            // The options come back, and the scene still has no data table, its name read back as
            // empty.
            Assert.Equal(("Benvenuti", ""), (saved.Text3d, saved.DataTable));
        }

        [Fact]
        public void CsvWithAnEmptyLastValueShowsItsCharts()
        {
            // The second data row leaves Sud's cell empty.
            GalleryWithCsv("Anno,Nord,Sud\n2022,15,25\n2023,30,\n");
            // The graph shows, Sud's last cell read as empty.
            CsvColumn sud = GalleryData.Cluster[0].Go.GetComponentInChildren<IVE_Graph_Manager>(true).Reader.Current.Columns[2];
            // Columns[2] is Sud, after Anno and Nord; the empty cell is recorded at index 1, the
            // second data row.
            Assert.Equal(("Sud", 1), (sud.Header, sud.nullValues.Single()));
            Assert.Contains("\"Nord: 30\"", Show());
        }

        [Fact]
        public void CsvWithAnEmptyHeaderCellBeforeTheYearShowsItsCharts()
        {
            // The year column comes last here, after an unnamed empty column.
            GalleryWithCsv("Nord,,Anno\n15,,2022\n30,,2023\n");
            Assert.Contains("\"Nord: 30\"", Show());
        }

        [Fact]
        public void CsvWithAYearPastTheCalendarShowsItsCharts()
        {
            GalleryWithCsv("Anno,Nord,Sud\n2023,30,20\n10000,15,25\n");
            // The year 10000 has no date: the charts show the one year that has.
            Assert.Contains("\"Nord: 30\"", Show());
        }

        [Fact]
        public void OnlyTheContentShownIsTicked()
        {
            Gallery();
            ShowContent("Ruota");
            // Twenty extra frames let each switch finish before the next one starts and before the
            // menu is read.
            Runtime.Frames(20);
            ShowContent("TOTALI");
            Runtime.Frames(20);
            Click("Chart");
            Click("Show");
            var rows = UnityEngine.Object.FindObjectsOfType<UIDocument>()
                .SelectMany(d => d.rootVisualElement.Query<UI_SubMenuRow>().ToList());
            // Exactly one Show row may be checked, the last content shown, named by its menu path.
            Assert.Equal(new[] { "UI_SubMenuRow-Chart/Show/TOTALI" }, rows.Where(r => r.IsChecked).Select(r => r.name));
        }

        [Fact]
        public void AnotherEnvironmentOpenedWhileTheChartsLoadShowsOnlyItsOwn()
        {
            string other = NewFolder();
            Start("ive");
            // The other project: the Gallery scene alone, renamed, with its table and CSV.
            Directory.CreateDirectory(other);
            // The copies come from the first project's folder, the current one after Start.
            foreach (string f in new[] { "Gallery.xlsx", "vendite.csv" }) File.Copy(f, Path.Combine(other, f));
            var project = System.Xml.Linq.XDocument.Load("project.xml");
            // After the first scene element is removed, the next scene element is Gallery's, which
            // is renamed Salone.
            project.Root.Element("scene").Remove();
            project.Root.Element("scene").SetAttributeValue("id", "Salone");
            project.Save(Path.Combine(other, "project.xml"));
            string log = Logged(() =>
            {
                ActionManager.Instance.EnvironmentAction.Open(Path.Combine(other, "project.xml"));
                // The wait ends once the newly opened environment's charts are current.
                Until(() => IVE_MainChart.ChartData?.Scene.id == "Salone");
            });
            Assert.DoesNotContain("Exception", log);
            // Only the new environment's scene data may be left loaded.
            Assert.Equal("Salone", IVE_MainChart.ChartDataManager.ChartData.Single().Scene.id);
            // No chart of the first environment is left behind: the one legend shown is Salone's first chart's.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ChartLegend>());
        }

        [Fact]
        public void ShowOverlappingAReloadKeepsTheChartWindowsOpen()
        {
            Gallery();
            Click("chart-edit-btn");
            Click("Chart");
            Click("Show");
            Click("TOTALI");
            // The charts reload (as the chart windows and the desk reload them) while the Show fades.
            IVE_MainChart.ChartDataManager.StartCoroutine(IVE_MainChart.ChartDataManager.Init());
            Loaded();
            Runtime.Frames(40);
            // The chart edit window opened at the start must still be open after both the reload
            // and the fade.
            Assert.True(ActionManager.Instance.ChartEditAction.IsOpen);
        }
    }
}
