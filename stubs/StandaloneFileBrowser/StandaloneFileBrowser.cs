// Stand-in for StandaloneFileBrowser (SFB): native file and folder dialogs, answered by the start's `pick`.
using UnityStandIn;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>Each dialog prints its title and takes the next `pick` (none: cancelled, an empty result).</summary>
    public static class StandaloneFileBrowser
    {
        static string Pick(string kind, string title)
        {
            Runtime.Log("[" + kind + "] " + title);
            return Prompts.NextPick();
        }

        static string[] Picked(string kind, string title)
        {
            string path = Pick(kind, title);
            return path == null ? new string[0] : new[] { path };
        }

        /// <summary>
        /// This stub ignores directory, filters and multiselect and returns at most one path; the
        /// real SFB panels honour them.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) =>
            Picked("open file", title);

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            Picked("open file", title);

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) =>
            Picked("open folder", title);

        /// <summary>
        /// defaultName and the filters are ignored here.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions) =>
            Pick("save file", title) ?? "";

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            Pick("save file", title) ?? "";
    }
}
