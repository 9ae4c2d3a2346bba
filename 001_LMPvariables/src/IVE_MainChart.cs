using System.Collections;

/// <summary>
/// The player of a scene with charts: it starts like IVE_Main, then loads every scene's charts once the
/// scenes exist. ChartDataManager is the scene's chart manager (none in a scene without charts), ChartData
/// the charts of the current scene (null when it has none).
/// </summary>
public class IVE_MainChart : IVE_Main
{
    public static ChartDataManager ChartDataManager { get; protected set; }

    public static BelneTec.ChartData ChartData => ChartDataManager ? ChartDataManager.GetChartData() : null;

    protected override IEnumerator Init()
    {
        ChartDataManager = FindObjectOfType<ChartDataManager>();
        yield return StartCoroutine(base.Init());
        if (Initialized && ChartDataManager)
        {
            yield return StartCoroutine(ChartDataManager.Init());
            // The scenes' timelines were linked before the charts existed, and a chart event
            // finds its chart among the current scene's: those with chart tracks are linked
            // again when their scene's charts are in force, after a scene is shown or the charts
            // (or another environment) are loaded (once, however often the player starts).
            ChartDataManager.OnInizialized -= LinkChartTimelines;
            ChartDataManager.OnInizialized += LinkChartTimelines;
            LinkChartTimelines();
        }
    }

    static void LinkChartTimelines()
    {
        if (!ChartDataManager.Inizialized) return;
        IVE_Settings.Scene s = manager.GetCurrentScene();
        foreach (IVE_Settings.Timeline t in s.Timelines.FindAll(x => x.Tracks.Exists(k => k.Type == IVE_Settings.TrackType.Chart)))
            t.Init(s, false);
    }
}
