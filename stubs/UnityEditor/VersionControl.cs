// Stand-in for Unity's UnityEditor.VersionControl namespace, only imported by the project: no provider is active.
namespace UnityEditor.VersionControl
{
    public static class Provider
    {
        public static bool enabled => false;
    }
}
