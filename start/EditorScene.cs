// The `editor` scene: the 002_SyreTia editor tool (its [InitializeOnLoad] classes, then menu items).
namespace IveStart
{
    public static partial class Scenes
    {
        private static void Editor()
        {
        }
    }
}
