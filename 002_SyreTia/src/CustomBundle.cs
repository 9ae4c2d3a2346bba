/*
 * Runs the editor window that lists the custom bundle categories, adds them and removes them.
 * Adding checks the name, creates the category's folder and appends it to the shared list.
 * Removing is refused while the folder still holds an .xml file, and otherwise needs a yes from
 * the user. Both paths end in Save, which writes the options, rebuilds the type list and refreshes
 * the main menu, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace SyreTia
{
    /// <summary>
    /// The "Options" window of the database: the custom bundle categories, i.e. the folders of the database
    /// besides Scene, Object3d and Animation. The list is kept per database in options.xml (Utils.SaveOptions).
    /// A category can be removed only while its folder holds no bundle, since Utils.GetOptions would list that
    /// folder again.
    /// </summary>
    class CustomBundle : EditorWindow
    {
        /// <summary>
        /// Static and shared across the editor, and edited only by Add and Remove here, each time
        /// before Save runs.
        /// </summary>
        public static List<string> customBundleList = new List<string>();

        /// <summary>
        /// Kept so that ShowCustomBundle(false) can close the last window it opened; it stays null
        /// if none was opened.
        /// </summary>
        static CustomBundle window;
        string newCategory = "";
        Vector2 scroll;

        /// <summary>
        /// true opens (or brings forward) the window, false closes it.
        /// </summary>
        public static void ShowCustomBundle(bool show)
        {
            if (!show)
            {
                if (window != null) window.Close();
                return;
            }
            // GetWindow brings forward an open CustomBundle window if there is one, otherwise it
            // creates one.
            window = GetWindow<CustomBundle>();
            window.titleContent = new GUIContent("Custom Bundle");
            window.minSize = new Vector2(400, 300);
        }

        void OnGUI()
        {
            GUILayout.Label("Database: " + Define.DatabasePath);
            GUILayout.Space(10);
            scroll = GUILayout.BeginScrollView(scroll);
            // Loops over a copy because Remove can shrink the list during the loop, and changing a
            // list while enumerating it directly throws.
            foreach (string category in customBundleList.ToArray())
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(category);
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Remove " + category)) Remove(category);
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            newCategory = GUILayout.TextField(newCategory, GUILayout.Width(250));
            // Trimmed first, so "  Props " is checked and saved as "Props".
            if (GUILayout.Button("Add")) Add(newCategory.Trim());
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Close")) Close();
            GUILayout.EndHorizontal();
        }

        void Add(string category)
        {
            // The name becomes a folder name. Empty names and names with invalid file-name
            // characters, such as "a/b", are refused.
            if (category.Length == 0 || category.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                EditorUtility.DisplayDialog("Attenzione!", "Nome della categoria non valido.", "OK");
                return;
            }
            // The match ignores case, so "props" is refused when "Props" is already a type.
            if (Utils.DataBaseType.Exists(x => string.Equals(x, category, StringComparison.OrdinalIgnoreCase)))
            {
                EditorUtility.DisplayDialog("Attenzione!", "La categoria " + category + " esiste già.", "OK");
                return;
            }
            Directory.CreateDirectory(Utils.GetDirectory(category));
            customBundleList.Add(category);
            newCategory = "";
            Save();
        }

        void Remove(string category)
        {
            string folder = Utils.GetDirectory(category);
            // Only .xml files count as bundles, and the folder itself is left on disk after
            // removal.
            if (Directory.Exists(folder) && Directory.GetFiles(folder, "*.xml").Length > 0)
            {
                EditorUtility.DisplayDialog("Attenzione!", "La cartella " + category + " contiene ancora dei bundle: spostali o eliminali prima.", "OK");
                return;
            }
            // The two-button dialog returns true for "SI".
            if (!EditorUtility.DisplayDialog("Attenzione!", "Vuoi rimuovere la categoria " + category + "?", "SI", "NO"))
                return;
            customBundleList.Remove(category);
            Save();
        }

        static void Save()
        {
            Utils.SaveOptions();
            Utils.UpdateDataBaseType();
            MainMenu.Refresh();
        }
    }
}
