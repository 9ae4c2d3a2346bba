// Stand-in for Unity's UnityEditor.SceneManagement.EditorSceneManager: scenes are built in code and never
// modified on disk, so there is nothing to save.
namespace UnityEditor.SceneManagement
{
    public static class EditorSceneManager
    {
        public static bool SaveCurrentModifiedScenesIfUserWantsTo() => true;
    }
}
