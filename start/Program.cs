// The start: plays Unity's part for IVE. It builds the chosen scene in code, then runs frames between the
// commands that it reads from standard input (or from a file given with --script).
using System;
using System.IO;
using UnityStandIn;

namespace IveStart
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "ive", script = null, dir = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--script") script = args[++i];
                else if (args[i] == "--dir") dir = args[++i];
                else scene = args[i];
            }
            Stage.Open(dir ?? Path.Combine(Stage.RepoRoot, "run"));
            if (!Scenes.Build(scene))
            {
                Console.Error.WriteLine("unknown scene " + scene + "; scenes: " + string.Join(", ", Scenes.Names));
                return 2;
            }
            // The player loads over several frames (settings, project, items): they run before the first command.
            if (scene == "ive")
            {
                int frames = 0;
                while (!IVE_Main.Initialized && frames < 300) { Runtime.Frame(); frames++; }
                Runtime.Log("[start] player " + (IVE_Main.Initialized ? "loaded " + IVE_Main.IveSceneManager : "not loaded") + " after " + frames + " frames");
            }
            TextReader input = script != null ? new StringReader(File.ReadAllText(script)) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                // What a script throws on the user's input is logged, as Unity logs it, and the run goes on.
                try { if (!Commands.Run(line, Console.Out)) break; }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
            Stage.Close();
            return 0;
        }
    }
}
