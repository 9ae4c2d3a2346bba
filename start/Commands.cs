// The start's input: one command a line (shared/DESIGN.md, "How a user drives the start").
using System;
using System.IO;
using UnityStandIn;
using UnityEngine;

namespace IveStart
{
    public static class Commands
    {
        /// <summary>Runs one command line; returns false on quit.</summary>
        public static bool Run(string line, TextWriter output)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string[] words = line.Split(' ', 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (verb)
            {
                case "quit":
                    return false;
                case "frames":
                    Runtime.Frames(rest.Length > 0 ? int.Parse(rest) : 1);
                    break;
                case "show":
                    foreach (IUISystem ui in UISystems.All) ui.Show(output);
                    ShowWorld(output);
                    break;
                case "click":
                    Reach(output, rest, ui => ui.Click(rest));
                    break;
                case "type":
                case "choose":
                    {
                        string[] nv = rest.Split(' ', 2);
                        string value = nv.Length > 1 ? nv[1] : "";
                        Reach(output, nv[0], ui => verb == "type" ? ui.Type(nv[0], value) : ui.Choose(nv[0], value));
                        break;
                    }
                case "key":
                    if (Enum.TryParse(rest, true, out KeyCode key)) { Runtime.PressKey(key); Runtime.Frame(); }
                    else output.WriteLine("no key " + rest);
                    break;
                case "menu":
                    if (!EditorRunner.RunMenu(rest)) output.WriteLine("no menu " + rest);
                    break;
                case "answer":
                    Prompts.Answers.Enqueue(rest);
                    break;
                case "pick":
                    Prompts.Picks.Enqueue(rest);
                    break;
                case "say":
                    Prompts.Speech.Enqueue(rest);
                    Runtime.Frame();
                    break;
                default:
                    output.WriteLine("unknown command " + verb);
                    break;
            }
            return true;
        }

        // The renderer's part: what the main camera looks at, and the player's items that are shown.
        private static void ShowWorld(TextWriter output)
        {
            if (IVE_Main.IVE_ROOT == null || Camera.main == null) return;
            Transform cam = Camera.main.transform;
            output.WriteLine("[3D] camera " + cam.position + " rotation " + cam.eulerAngles + " fov " + Camera.main.fieldOfView);
            foreach (IVE_Item item in IVE_Main.IVE_ROOT.GetComponentsInChildren<IVE_Item>())
            {
                string path = item.name;
                for (Transform t = item.transform.parent; t != null && t != IVE_Main.IVE_ROOT.transform; t = t.parent)
                    path = t.name + "/" + path;
                output.WriteLine("  " + path + " " + (item.Item != null ? item.Item.type.ToString() : "") + " at " + item.transform.position);
            }
        }

        // Acts on the first UI system that has a visible NAME, then runs a frame so the handlers' effects show.
        private static void Reach(TextWriter output, string name, Func<IUISystem, bool> act)
        {
            foreach (IUISystem ui in UISystems.All)
            {
                if (act(ui)) { Runtime.Frame(); return; }
            }
            output.WriteLine("nothing visible is named " + name);
        }
    }
}
