// The start's stage: the folders, paths and modules that Unity would set up before a scene loads.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityStandIn;

namespace IveStart
{
    public static class Stage
    {
        /// <summary>The checkout's top folder (the one holding 001_LMPvariables).</summary>
        public static string RepoRoot
        {
            get
            {
                string dir = AppContext.BaseDirectory;
                while (dir != null && !Directory.Exists(Path.Combine(dir, "001_LMPvariables")))
                    dir = Path.GetDirectoryName(dir);
                return dir ?? Directory.GetCurrentDirectory();
            }
        }

        public static string WorkDir { get; private set; }

        /// <summary>Clears the engine and makes WORKDIR the player's working folder (seeded from example/ when new).</summary>
        public static void Open(string workDir)
        {
            Close();
            Runtime.Reset();
            WorkDir = Path.GetFullPath(workDir);
            if (!Directory.Exists(WorkDir)) CopyTree(Path.Combine(RepoRoot, "example"), WorkDir);
            Directory.CreateDirectory(WorkDir);
            Directory.SetCurrentDirectory(WorkDir);
            Application.dataPath = Path.Combine(WorkDir, "Assets");
            Application.persistentDataPath = Path.Combine(WorkDir, "persistent");
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.streamingAssetsPath = Path.Combine(WorkDir, "StreamingAssets");
            Application.productName = "IVE";
            Application.companyName = "Brilenor";
            Resources.Roots.Clear();
            Resources.Roots.Add(Path.Combine(RepoRoot, "001_LMPvariables", "Resources"));
            // The scripts' statics begin in the working folder, as the player's do in the folder it starts from.
            ResetPlayer();
            // The native message box of WindowManager answers from the start's input.
            NativeMessageBox.Install(typeof(WinMessageBox).Assembly, Path.Combine(AppContext.BaseDirectory, "libuser32_standin.so"));
            // Each UI module registers itself with the start's commands when its assembly initializes.
            foreach (Type t in new[] { typeof(UnityEngine.UIElements.VisualElement), typeof(UnityEngine.UI.Button),
                                       typeof(TMPro.TMP_Text), typeof(GUI), typeof(UnityEditor.EditorWindow) })
                RuntimeHelpers.RunModuleConstructor(t.Module.ModuleHandle);
        }

        /// <summary>Stops what a scene started beside the engine (the site stand-in).</summary>
        public static void Close()
        {
            Scenes.Site?.Dispose();
            Scenes.Site = null;
        }

        // The scripts' static state as a new process has it: Unity reloads the scripts' domain before it plays. The
        // editor's [InitializeOnLoad] classes are left to the editor scene, which runs them.
        private static void ResetPlayer()
        {
            EditorRunner.Reload(typeof(Engine).Assembly.GetTypes()
                .Where(t => !t.ContainsGenericParameters && !t.IsDefined(typeof(UnityEditor.InitializeOnLoadAttribute), false))
                .ToArray());
        }

        private static void CopyTree(string from, string to)
        {
            if (!Directory.Exists(from)) return;
            foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(d.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(f, f.Replace(from, to));
        }
    }
}
