// The live-control part of the player's scene: the help window, the voice and gesture components on IVE_Main, the
// Kinect manager with its hand cursor, the microphone loopback and, when the settings turn Voice on (the desk reads
// the grammar without a check), the direction desk on a camera of its own over the whole screen.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace IveStart
{
    public static partial class Scenes
    {
        static partial void DeskObjects(GameObject main, GameObject engine)
        {
            engine.AddComponent<HelpWindow>();
            GameObject.Find("Main Camera").AddComponent<FadeCamera>();

            // Kinect: the manager, the interaction manager with its cursor on the canvas, the hand that drives it.
            GameObject kinect = Go("KinectController");
            kinect.AddComponent<KinectManager>();
            InteractionManager interaction = kinect.AddComponent<InteractionManager>();
            GameObject cursor = Go("HandCursor", engine.transform.parent);
            cursor.AddComponent<RectTransform>();
            interaction.guiHandCursor = cursor.AddComponent<Image>();
            interaction.normalHandTexture = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            interaction.gripHandTexture = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            interaction.releaseHandTexture = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);

            // The gestures of IVE_Main: keyboard carousel, mouse manipulation, the tool that follows the hand.
            IVE_GestureGreenBox gesture = main.AddComponent<IVE_GestureGreenBox>();
            gesture.toolSnap = Go("ToolSnap", main.transform).transform;
            gesture.Hand.Manager = kinect.AddComponent<KinectHandManager>();
            // Off, as the Hand switch starts, until the gesture command turns it on.
            gesture.Hand.Manager.enabled = false;
            main.AddComponent<VoiceGui>();
            main.AddComponent<IVE_Grammar>();

            GameObject microphone = Go("Microphone");
            microphone.AddComponent<AudioSource>();
            microphone.AddComponent<MicrophoneInput>();

            if (!VoiceOn()) return;
            GameObject desk = Go("DirectionDesk");
            desk.AddComponent<Camera>();
            desk.AddComponent<DirectionDeskChart>();
        }

        /// <summary>The Voice switch of the settings that SettingManager will read: the first file in the Setting
        /// folder, else IVE.xml in the working folder, else the IVE_PLAYER resource.</summary>
        static bool VoiceOn()
        {
            string folder = Path.Combine(Application.persistentDataPath, "Setting");
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").FirstOrDefault() : null;
            file ??= File.Exists(Application.productName + ".xml") ? Application.productName + ".xml"
                : Path.Combine(Stage.RepoRoot, "001_LMPvariables", "Resources", "IVE_PLAYER.xml");
            var components = new IVE_Settings.ComponentManager();
            components.Init(XElement.Load(file));
            return components.Enabled("Voice");
        }
    }
}
