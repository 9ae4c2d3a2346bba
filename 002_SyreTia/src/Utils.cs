/*
 * Editor helpers for the database folder and a per-user options.xml under the persistent data
 * path. Init chooses the database path, which is the last visited path recorded in options or else
 * DATABASE under the working directory. GetOptions then loads the custom bundle names saved for
 * that path, adds the names of folders whose entries have type None, saves if anything was added,
 * and rebuilds DataBaseType. All state is static and shared: optionsRoot is the in-memory XML, and
 * every save writes that whole tree to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Linq;
using System.IO;
using UnityEditor;

namespace SyreTia
{

    static class Utils
    {
        public static string GetDirectory(string type) { return Path.Combine(Define.DatabasePath, type); }

        /// <summary>
        /// Fixed type names that always head DataBaseType; custom bundle names are appended after
        /// them.
        /// </summary>
        static List<string> PredefinedBundles = new List<string>
        { "None", "Scene", "Object3d", "Animation" };
        public static List<string> DataBaseType = new List<string>(PredefinedBundles);

        public static List<UnityEngine.Object> UnityObjectList = new List<UnityEngine.Object>();

        #region options files (preferences)
        /// <summary>
        /// In-memory options tree; Init replaces it with the file's contents, and each save
        /// serializes it whole.
        /// </summary>
        private static XElement optionsRoot = new XElement("Options");
        private static string OptionsDirectory()
        {
            // The Options folder is created on first use, so later saves into it do not fail.
            string vDirectory = Path.Combine(Application.persistentDataPath, "Options");
            if (!Directory.Exists(vDirectory)) { Directory.CreateDirectory(vDirectory); }
            return vDirectory;
        }

        private static void SaveOptionsFile(string file)
        {
            XDocument vRoot = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
            vRoot.Add(optionsRoot);
            vRoot.Save(file);
        }

        private static void SaveOptionsFile()
        {
            XDocument vRoot = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
            vRoot.Add(optionsRoot);
            vRoot.Save(GetOptionsFile());
        }

        public static void SaveOptions()
        {
            XElement vRoot = GetDbElement();

            // Remove element
            vRoot.Elements("CustomBundle").Remove();
            // Add element
            foreach (string bundle in CustomBundle.customBundleList)
            {
                vRoot.Add(new XElement("CustomBundle", bundle));
            }
            SaveOptionsFile();
        }

        public static void GetOptions()
        {
            XElement vRoot = GetDbElement();

            // Starts from the names saved for this database path and drops whatever the list held
            // before.
            CustomBundle.customBundleList.Clear();

            foreach (XElement pref in vRoot.Elements("CustomBundle"))
            {
                CustomBundle.customBundleList.Add(pref.Value);
            }

            //gets the custom bundles (sub-folders inside the database) and adds it to the custom bundle list
            var li = AssetBundleList(Define.DatabasePath);
            // Becomes false once a folder adds a new name; only then is the file rewritten.
            bool isDatabaseEqual = true;
            foreach (DbContent dbcontent in li)
            {
                if (dbcontent.type == "None")
                {
                    // The folder name of an entry of type None is taken as a bundle name: an entry
                    // under DATABASE/Props adds "Props" unless that name is predefined or already
                    // listed.
                    var type = Path.GetFileName(dbcontent.Directory());

                    if (!PredefinedBundles.Contains(type) && !CustomBundle.customBundleList.Contains(type))
                    {
                        CustomBundle.customBundleList.Add(type);
                        isDatabaseEqual = false;
                    }
                }
            }
            if (!isDatabaseEqual)
                SaveOptions();

            UpdateDataBaseType();
        }

        public static XElement GetDbElement()
        {
            // Finds the Database element whose Path exactly matches the current database path; an
            // element without a Path attribute simply fails the match.
            XElement _rootElementDb = optionsRoot.Elements("Database").FirstOrDefault(el => 
            el.Attribute("Path")?.Value == Define.DatabasePath);

            // On the first visit to this path a new element is created, and SetLastVisited then
            // marks it as the only one with LastVisited 1 and saves the file.
            if (_rootElementDb == null)
            {
                _rootElementDb = new XElement("Database",
                    new XAttribute("Path", Define.DatabasePath),
                    new XAttribute("LastVisited", "1"));
                optionsRoot.Add(_rootElementDb);

                Utils.SetLastVisited();
            }

            return _rootElementDb;
        }

        public static void SetLastVisited()
        {
            foreach (XElement element in optionsRoot.Elements("Database"))
            {
                // Reads Path and LastVisited on every Database element, as elements created by
                // GetDbElement carry both.
                if (element.Attribute("Path").Value == Define.DatabasePath)
                    element.Attribute("LastVisited").Value = "1";
                else
                    element.Attribute("LastVisited").Value = "0";
            }
            SaveOptionsFile();
        }

        private static string GetOptionsFile()
        {
            string vFile = Path.Combine(OptionsDirectory(), "options.xml");   
            // When no file exists yet, the current in-memory tree is written first so that the
            // returned path can be loaded.
            if (!File.Exists(vFile)) { SaveOptionsFile(vFile); }
            return vFile;
        }

        private static XElement GetRootOptions()
        {
            return XElement.Load(GetOptionsFile());
        }

        #endregion


        public static void UpdateDataBaseType()
        {
            // Rebuilt from scratch on each call, so names removed from the custom list drop out.
            DataBaseType = new List<string>(PredefinedBundles);
            foreach (string bundle in CustomBundle.customBundleList)
            {
                DataBaseType.Add(bundle);
            }
        }

        public static void Init()
        {
            // Default used when the options record no last visited database.
            Define.DatabasePath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "DATABASE");

            // Options must be loaded before the lookup below and before GetOptions, which reads
            // and updates this tree.
            optionsRoot = GetRootOptions();

            XElement lastElement = optionsRoot.Elements("Database").FirstOrDefault(el => 
            (el.Attribute("LastVisited")?.Value == "1"));
            if (lastElement != null)
            {
                XAttribute xAttribute = lastElement.Attribute("Path");
                if (xAttribute != null)
                {
                    Define.DatabasePath = xAttribute.Value;
                }
            }

            // Separators are normalized for the platform, so C:/Data/DATABASE becomes
            // C:\Data\DATABASE on Windows.
            Define.DatabasePath = Define.DatabasePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            Utils.GetOptions();
        }

        private static List<string> ObjectTypeList = new List<string>();
        /* retrieves the list of assetbundles and their datafiles in the DATABASE folder (or the path given) */
        public static List<DbContent> AssetBundleList(string path)
        {
            // Reset on every call, so it lists only the folders of the latest scan.
            ObjectTypeList = new List<string>();

            List<DbContent> dbContentList = new List<DbContent>();
            // A missing folder yields an empty list.
            if (!Directory.Exists(path))
                return dbContentList;

            // Only direct subfolders are scanned, and only the XML files directly inside each;
            // files at the top level or nested deeper are not listed.
            foreach (string type in Directory.GetDirectories(path))
            {
                DirectoryInfo dbTypeDir = new DirectoryInfo(Path.GetFullPath(type));
                ObjectTypeList.Add(dbTypeDir.Name);
                foreach (FileInfo fileInfo in dbTypeDir.GetFiles("*.xml"))
                {
                    // The id is the file name with ".xml" removed, so chair.xml gives chair.
                    string id = fileInfo.Name.Replace(".xml", "");
                    dbContentList.Add(new DbContent(fileInfo.FullName, id));
                }
            }
            return dbContentList;
        }
    }
}
