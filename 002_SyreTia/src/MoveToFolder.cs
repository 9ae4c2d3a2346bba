/*
 * Shows one button for each database category except the "none" type. Clicking one moves every
 * checked bundle to that category, then closes the window. For each bundle, Move gathers its files
 * from its current category folder, asks before overwriting, moves them and writes the new
 * category into the xml. It then refreshes the main menu and reports the moved names.
 */
using System;
using System.IO;
using System.Xml.Linq;
using UnityEditor;
using UnityEngine;

namespace SyreTia
{
    /// <summary>
    /// Window that moves the bundles selected in the database window to another category folder: each one's
    /// bundle file, .xml and .manifest, with the xml's type set to the new category.
    /// </summary>
    class MoveToFolder : EditorWindow
    {
        public static void Open()
        {
            var window = GetWindow<MoveToFolder>();
            window.titleContent = new GUIContent("Move Selected to Folder");
            window.minSize = new Vector2(300, 200);
        }

        void OnGUI()
        {
            GUILayout.Label("Sposta i bundle selezionati nella cartella:");
            GUILayout.Space(10);
            foreach (string folder in Utils.DataBaseType.ToArray())
            {
                if (folder == Define.TypeNone) continue;
                if (GUILayout.Button(folder))
                {
                    // The return stops the remaining buttons from being drawn once the window has
                    // closed.
                    Move(folder);
                    Close();
                    return;
                }
            }
            GUILayout.Space(10);
            if (GUILayout.Button("Annulla")) Close();
        }

        static void Move(string folder)
        {
            string to = Utils.GetDirectory(folder);
            Directory.CreateDirectory(to);
            string log = "Spostati in " + folder + " i seguenti bundle:\n";
            foreach (DbTreeElement item in MainMenu.treeElements)
            {
                // Category nodes and unchecked entries are skipped.
                if (!item.enabled || !item.IsLeaf()) continue;
                string from = Path.Combine(Define.DatabasePath, item.parent.name);
                // Paths are compared after full resolution, so a bundle already in the target
                // folder is left where it is.
                if (!Directory.Exists(from) || Path.GetFullPath(from) == Path.GetFullPath(to)) continue;

                // The bundle file is named in lower case by the build, its xml after the object: matched ignoring case.
                string[] files = Array.FindAll(Directory.GetFiles(from), f => IsPartOf(Path.GetFileName(f), item.name));
                // The question is asked once per bundle if any of its files would collide;
                // answering NO skips the whole bundle.
                if (Array.Exists(files, f => File.Exists(Path.Combine(to, Path.GetFileName(f))))
                    && !EditorUtility.DisplayDialog("Attenzione!", "Esiste già un " + folder + " di nome " + item.name + " nel database\n" + Define.DatabasePath + "\nVuoi sostituirlo?", "SI", "NO"))
                    continue;

                foreach (string file in files)
                {
                    string target = Path.Combine(to, Path.GetFileName(file));
                    // The existing target is deleted first because File.Move throws when the
                    // destination exists.
                    if (File.Exists(target)) File.Delete(target);
                    File.Move(file, target);
                    if (target.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        XDocument xml = XDocument.Load(target);
                        // Only the root element's "type" attribute changes; the rest of the xml is
                        // saved as loaded.
                        xml.Root.SetAttributeValue("type", folder);
                        xml.Save(target);
                    }
                }
                // Only bundles that were actually moved are listed, so skipped ones are missing
                // from the report.
                log += item.name + "\n";
            }
            MainMenu.Refresh();
            EditorUtility.DisplayDialog("Informazione", log, "OK");
        }

        /// <summary>
        /// Matches exact names only: for a bundle "chair", the files "Chair", "chair.xml" and
        /// "CHAIR.manifest" match, while "chair2.xml" does not.
        /// </summary>
        static bool IsPartOf(string file, string name) =>
            string.Equals(file, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(file, name + ".xml", StringComparison.OrdinalIgnoreCase)
            || string.Equals(file, name + ".manifest", StringComparison.OrdinalIgnoreCase);
    }
}
