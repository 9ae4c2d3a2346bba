// The start's stage: the folders, paths and modules that Unity would set up before a scene loads.
using System;
using System.IO;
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
            ResetPlayer();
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

        // The player's static state as a new process has it (Unity reloads the scripts' domain before it plays).
        private static void ResetPlayer()
        {
            foreach (string f in new[] { "started", "startFailed" })
                typeof(Engine).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            foreach (string p in new[] { "Initialized", "EnvironmentLoaded" })
                typeof(IVE_Main).GetProperty(p).SetValue(null, false);
            IVE_Main.IveSceneManager = "";
            IVE_Main.manager = new IVE_Settings.Manager();
            IVE_Main.Components = new IVE_Settings.ComponentManager();
            IVE_Settings.ManagerBase.OnChangeScene = null;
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
