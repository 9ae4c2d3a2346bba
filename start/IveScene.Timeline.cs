// The timeline part of the player's scene: the Timeline, Spline, Player, Camera Device, Miscellaneous and tree
// windows, the timeline engine (IVE_Timeline), the show-control player and the spline editor's scene objects.
using BezierSolution;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

namespace IveStart
{
    public static partial class Scenes
    {
        static partial void TimelineWindows(Transform ui, PanelSettings panel)
        {
            Window<TimelineController>(ui, "UI/Timeline", panel);
            Window<TimelineDialogController>(ui, "UI/TimelineDialog", panel);
            Window<SplineController>(ui, "UI/Spline", panel);
            Window<SplineOptionController>(ui, "UI/SplineOption", panel);
            Window<SplineCameraController>(ui, "UI/SplineCameraWindow", panel);
            Window<PlayerCameraDeviceController>(ui, "UI/PlayerCameraDevice", panel);
            Window<MiscellaneousController>(ui, "UI/Miscellaneous", panel);
            Window<TreeWindowController>(ui, "UI/TreeWindow", panel);
            // The Player is a whole panel, shown and hidden by its root, without a window frame; it renders
            // the current view through a camera of its own.
            GameObject player = Go("PlayerController", ui);
            UIDocument playerDoc = Document(player, "UI/Player", panel);
            WindowController playerFrame = player.AddComponent<WindowController>();
            player.AddComponent<Camera>();
            PlayerController playerController = player.AddComponent<PlayerController>();
            Set(playerController, "document", playerDoc);
            Set(playerController, "windowController", playerFrame);

            Go("IVE_Timeline").AddComponent<IVE_Timeline>();
            Go("SplineOptionAction").AddComponent<SplineOptionAction>();
            Go("TreeAction").AddComponent<TreeAction>();
            // The show-control player: its camera draws the Player window's panel.
            GameObject show = Go("Player");
            show.AddComponent<Camera>();
            show.AddComponent<PlayerAction>();

            // The timelines' audio plays on the Environment's AudioSource.
            GameObject.Find("Environment").AddComponent<AudioSource>();
            // The spline editor's objects, under Environment/SplineObjects beside the Sphere.
            Transform splineObjects = GameObject.Find("Environment").transform.Find("SplineObjects");
            Go("SplineCamera", splineObjects).AddComponent<Camera>();
            Go("FilmCamera", splineObjects);
            GameObject lines = Go("BezierLines", splineObjects);
            foreach (string line in new[] { "Red", "Blu" })
            {
                GameObject l = Go(line, lines.transform);
                l.AddComponent<LineRenderer>();
                l.AddComponent<BezierLineRenderer>();
            }

            // A spline point's marker: its number on the root, a pickable sphere as child.
            GameObject point = Go("BezierPoint");
            point.AddComponent<TextMeshPro>();
            GameObject sphere = Go("Sphere", point.transform);
            sphere.AddComponent<MeshRenderer>();
            sphere.AddComponent<SphereCollider>();
            Resources.Register("BezierPoint", point);

            // The Gallery's database object "Windmill": an animator manager over a 2 s animation,
            // for the timeline's Animation tracks.
            GameObject windmill = Go("Windmill");
            windmill.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            windmill.AddComponent<IVE_AnimatorManager>();
            Animator blades = Go("Blades", windmill.transform).AddComponent<Animator>();
            blades.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { length = 2 } } };
            Resources.Register("Windmill", windmill);
        }
    }
}
