// Stand-in for SimpleFileBrowser (FileBrowser): the in-game file dialog, answered by the start's `pick`.
using UnityStandIn;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string path);
        public delegate void OnCancel();

        static bool showAllFiles = true;
        static string[] filters = new string[0];

        /// <summary>The dialog answers as soon as it is shown, so it is never left open.</summary>
        public static bool IsOpen { get; private set; }

        public static void SetFilters(bool showAllFilesFilter, params string[] filters)
        {
            showAllFiles = showAllFilesFilter;
            FileBrowser.filters = filters;
        }

        /// <summary>Prints the title and filters, then calls onSuccess with the next `pick`, or onCancel when there is none.</summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, bool folderMode = false, string initialPath = null,
            string title = "Load", string loadButtonText = "Select")
        {
            IsOpen = true;
            Runtime.Log("[" + (folderMode ? "open folder" : "open file") + "] " + title
                + (filters.Length > 0 ? " (" + string.Join(", ", filters) + (showAllFiles ? ", all files" : "") + ")" : ""));
            string path = Prompts.NextPick();
            IsOpen = false;
            if (path == null)
                onCancel?.Invoke();
            else
                onSuccess?.Invoke(path);
            return true;
        }
    }
}
