// The fit-out part of the player's scene: the environment, scene, view, carousel, item, performer, chroma-key and
// book windows, the movie side window, the carousel pylon and skybox placeholders, the scene's performer and the
// book's text renderer.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace IveStart
{
    public static partial class Scenes
    {
        static partial void FitoutWindows(Transform ui, PanelSettings panel)
        {
            Window<BookNewController>(ui, "UI/BookNew", panel);
            Window<EnvironmentOptionsController>(ui, "UI/EnvironmentOptions", panel);
            Window<FitOutViewEditController>(ui, "UI/FitoutViewEdit", panel);
            Window<FitoutCarouselEditController>(ui, "UI/FitoutCarouselEdit", panel);
            Window<FitoutCarouselItemController>(ui, "UI/FitoutCarouselItem", panel);
            Window<FitoutChromaKeyController>(ui, "UI/FitoutChromaKey", panel);
            Window<FitoutEditItemController>(ui, "UI/FitoutEditItem", panel);
            Window<FitoutEditSceneController>(ui, "UI/FitoutEditScene", panel);
            Window<FitoutPerformerController>(ui, "UI/FitoutPerformer", panel);
            Window<MovieSettingsController>(ui, "UI/MovieSettings", panel);

            // Shown in place of an empty carousel.
            GameObject pylon = Go("Pylon_Carousel");
            pylon.AddComponent<MeshRenderer>();
            Resources.Register("Pylon_Carousel", pylon);
            // The example database's box (DATABASE/Object3d/box): with the collider that carousel items need, and its
            // crate; a movie can play on their material.
            GameObject box = Go("Box");
            box.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            box.AddComponent<BoxCollider>();
            Resources.Register("Box", box);
            GameObject crate = Go("Crate");
            crate.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            Resources.Register("Crate", crate);
            // Blank skyboxes offered by the environment options.
            foreach (string sky in new[] { "Default", "Skybox_01" })
                Resources.Register("Skybox/" + sky, new Material((Shader)null) { name = sky });

            // The scene's performer: a quad showing a live camera, keyed out by its chroma key, or a blank silhouette.
            GameObject performer = Go("Performer");
            performer.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            Performer play = performer.AddComponent<Performer>();
            play._liveCamera = performer.AddComponent<RenderHeads.Media.AVProLiveCamera.AVProLiveCamera>();
            play.ckag = performer.AddComponent<Nexweron.Core.MSK.MSKController>();
            play.Silhouette.Add(new Texture2D(2, 2) { name = "Silhouette" });

            // Draws the placeholder text of empty book pages.
            GameObject offscreen = Go("OffscreenRendering");
            OffscreenRendering rendering = offscreen.AddComponent<OffscreenRendering>();
            rendering.Camera = offscreen.AddComponent<Camera>();
            rendering.Text = Go("Text", offscreen.transform).AddComponent<Text>();
        }
    }
}
