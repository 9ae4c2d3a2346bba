// Stand-in for Unity's UnityEditor.EditorUtility: dialogs answered by the start's `answer`, folder picks by `pick`.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEditor
{
    public static class EditorUtility
    {
        static readonly Dictionary<int, UnityEngine.Object> known = new Dictionary<int, UnityEngine.Object>();

        internal static void Remember(UnityEngine.Object o)
        {
            if ((object)o != null) known[o.GetInstanceID()] = o;
        }

        internal static void Forget() => known.Clear();

        // Objects the editor knows: assets, the selection and assets opened by the start.
        public static UnityEngine.Object InstanceIDToObject(int instanceID) =>
            known.TryGetValue(instanceID, out var o) ? o : null;

        public static bool DisplayDialog(string title, string message, string ok)
        {
            Runtime.Log("[Dialog] " + title + ": " + message + " [" + ok + "]");
            Prompts.NextAnswer(ok);
            return true;
        }

        // No answer queued means the user closes the dialog, which Unity reports as cancel.
        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            string answer = Prompts.NextAnswer(cancel);
            bool yes = string.Equals(answer, ok, StringComparison.OrdinalIgnoreCase) || answer == "yes" || answer == "ok";
            Runtime.Log("[Dialog] " + title + ": " + message + " [" + ok + "/" + cancel + "] -> " + (yes ? ok : cancel));
            return yes;
        }

        public static string OpenFolderPanel(string title, string folder, string defaultName)
        {
            string pick = Prompts.NextPick() ?? "";
            Runtime.Log("[Folder dialog] " + title + " (" + folder + ") -> " + (pick.Length > 0 ? pick : "cancelled"));
            return pick;
        }
    }
}
