/*
 * Builds a row hierarchy of every scene and its contents, then passes the root row to the base
 * selection window. Under a "Scenes" root, each scene row gets category rows for 3D objects,
 * views, carousels, timelines, splines and chart clusters, and each category lists the ids or
 * names of its members. Carousels nest one level deeper, with one row per item.
 */
using UnityEngine;

public class TreeWindowController : GenericSelectionWindowController
{
    public override string Name => "TreeWindow";
    public override WindowController WindowController => windowController;

    /// <summary>
    /// The row locals are never read after they are created. The hierarchy is linked only through
    /// the parent row passed as the second constructor argument.
    /// </summary>
    public void InitializeTree()
    {
        FoldoutController.Row all = new FoldoutController.Row("Scenes");

        foreach (IVE_Settings.Scene scene in IVE_Main.manager.GetScenes())
        {
            FoldoutController.Row sceneRow = new FoldoutController.Row(scene.id, all);

            // A category row is created only when its list is non-empty and is null otherwise. The
            // matching loop below then runs zero times, so a null parent is never passed.
            FoldoutController.Row object3ds = scene.object3dList.Count > 0 ? new FoldoutController.Row(TreeAction.Instance.Objects3d, sceneRow) : null;
            FoldoutController.Row views = scene.viewList.Count > 0 ? new FoldoutController.Row(TreeAction.Instance.Views, sceneRow) : null;
            FoldoutController.Row carousels = scene.carouselList.Count > 0 ? new FoldoutController.Row(TreeAction.Instance.Carousels, sceneRow) : null;

            FoldoutController.Row timelines = scene.Timelines.Count > 0 ? new FoldoutController.Row(TreeAction.Instance.Timelines, sceneRow) : null;
            FoldoutController.Row splines = scene.Splines.Count > 0 ? new FoldoutController.Row(TreeAction.Instance.Splines, sceneRow) : null;

            // Find returns the first ChartData whose scene id matches, or null when none does. The
            // Charts row needs that match and at least one cluster.
            BelneTec.ChartData currentChartData = IVE_MainChart.ChartDataManager.ChartData.Find(x => x.Scene.id == scene.id);
            FoldoutController.Row charts = currentChartData != null && currentChartData.Cluster.Count > 0 ? new FoldoutController.Row("Charts", sceneRow) : null;

            foreach (IVE_Settings.Carousel carousel in scene.carouselList)
            {
                FoldoutController.Row carouselRow = new FoldoutController.Row(carousel.id, carousels);

                foreach (IVE_Settings.Item item in carousel.itemList)
                {
                    FoldoutController.Row carouselItemRow = new FoldoutController.Row(item.id, carouselRow);
                }
            }
            foreach (IVE_Settings.View view in scene.viewList)
            {
                FoldoutController.Row viewRow = new FoldoutController.Row(view.id, views);
            }
            foreach (IVE_Settings.Item item in scene.object3dList)
            {
                FoldoutController.Row object3dRow = new FoldoutController.Row(item.id, object3ds);
            }
            foreach (IVE_Settings.Timeline timeline in scene.Timelines)
            {
                FoldoutController.Row timelineRow = new FoldoutController.Row(timeline.id, timelines);
            }

            foreach (IVE_Settings.Spline spline in scene.Splines)
            {
                FoldoutController.Row splineRow = new FoldoutController.Row(spline.id, splines);
            }

            if (currentChartData != null)
            {
                // The null check is needed because when no chart data matches, the loop would
                // otherwise read Cluster from null.
                foreach (BelneTec.Cluster cluster in currentChartData.Cluster)
                {
                    FoldoutController.Row clusterRow = new FoldoutController.Row(cluster.Name, charts);
                }
            }
        }

        // The root row is passed on only after every scene has been added beneath it.
        Initialize(all);
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
