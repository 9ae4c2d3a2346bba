// Stand-in for Unity's UnityEditor.EditorApplication: play-mode flag set by the start, update and delayCall
// run at the start of every frame; Runtime.Reset clears the editor's state.
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEditor
{
    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        public static bool isPlaying { get; set; }
        public static CallbackFunction update, delayCall;

        [ModuleInitializer]
        internal static void Init()
        {
            Runtime.BeforeFrame += () =>
            {
                var once = delayCall;
                delayCall = null;
                once?.Invoke();
                update?.Invoke();
            };
            Runtime.OnReset += () =>
            {
                isPlaying = false;
                update = delayCall = null;
                EditorWindow.CloseAll();
                Selection.objects = null;
                AssetDatabase.Clear();
            };
        }
    }
}
