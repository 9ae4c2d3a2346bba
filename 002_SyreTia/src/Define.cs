/*
 * Holds the editor menu paths and the dbType strings compared literally in BaseAsset and
 * DbTreeView; Scene, Animation and Object3d also match the root element names CreateXml writes.
 */
namespace SyreTia
{
    public class Define
    {
        public const string MainMenu = "DALTARA/";
        public const string DatabaseMenu = "DALTARA/Database/";
        public const string BundleMenu = "DALTARA/Database/Create Bundle/";
        public const string SceneMenu = "DALTARA/Database/Create Bundle/Scene";
        public const string AnimationMenu = "DALTARA/Database/Create Bundle/Animation";
        public const string Object3dMenu = "DALTARA/Database/Create Bundle/3D Object";
        public const string CustomMenu = "DALTARA/Database/Create Bundle/Custom";
        public const string GameObjectMenu = "DALTARA/GameObject/";

        public const string TypeNone = "None";
        public const string TypeScene = "Scene";
        public const string TypeObject3d = "Object3d";
        public const string TypeAnimation = "Animation";

        /// <summary>
        /// Static and writable, unlike the constants, and starts empty.
        /// </summary>
        public static string DatabasePath = "";
    }
}
