using System.Collections.Generic;
using UnityEngine;
using UnityEditor.IMGUI.Controls;
using System.IO;
using System;
using UnityEditor;
using UnityEditor.Callbacks;
using System.Xml.Linq;
using SyreTia;
using UnityEngine.SceneManagement;
#if UNITY_EDITOR
using UnityEditor.SceneManagement;
#endif

namespace SyreTia
{
    class MainMenu : EditorWindow
    {
        #region Impostazioni di visualizzazione
        const float
            rectBorderY = 30,
            rectBorderX = 20,
            toolbarHeight = 20,
            bottomToolbarRow = 20,
            bottomToolbarSpace = 10,
            bottomToolbarHeight = 130,
            bottomToolbarY = bottomToolbarHeight - bottomToolbarRow*0.5f - rectBorderY;
        #endregion Impostazioni di visualizzazione
        static bool m_Initialized = false;
        [MenuItem("DALTARA/Database/Select", false, 100)]
        public static MainMenu GetWindow()
        {
            var window = GetWindow<MainMenu>();
            window.minSize = new Vector2(600, 400);
            window.titleContent = new GUIContent("BRIBETRA Database");
            window.Focus();
            window.Repaint();
            return window;
        }
        [MenuItem("DALTARA/Database/Create Bundle/Scene", true, 200)]
        static bool ValidateCreateSceneBundle() { return Selection.gameObjects.Length > 0; }
        [MenuItem("DALTARA/Database/Create Bundle/Scene", false, 200)]
        static void CreateSceneBundle() { CreateAssetBundle("Scene"); }

        [MenuItem("DALTARA/Database/Create Bundle/3D Object", true, 300)]
        static bool ValidateCreateObject3dBundle() { return Selection.gameObjects.Length > 0; }
        [MenuItem("DALTARA/Database/Create Bundle/3D Object", false, 300)]
        static void CreateObject3dBundle() { CreateAssetBundle("Object3d"); }

        [MenuItem("DALTARA/Database/Create Bundle/Animation", true, 400)]
        static bool ValidateCreateAnimationBundle() { return Selection.gameObjects.Length > 0; }
        [MenuItem("DALTARA/Database/Create Bundle/Animation", false, 400)]
        static void CreateAnimationBundle() { CreateAssetBundle("Animation"); }

        [OnOpenAsset]
        public static bool OnOpenAsset(int instanceID, int line)
        {
            object asset = EditorUtility.InstanceIDToObject(instanceID);
            IVE_TreeAsset treeAsset = asset as IVE_TreeAsset;
            if (treeAsset != null)
            {
                GetWindow().SetTreeAsset(treeAsset);
                return true;
            }
            return false; // we did not handle the open
        }

        void SetTreeAsset(IVE_TreeAsset myTreeAsset)
        {
            m_MyTreeAsset = myTreeAsset;
            Refresh();
        }
        [SerializeField] IVE_TreeAsset m_MyTreeAsset;

        Rect toolbarRect => new Rect(rectBorderX, rectBorderY, position.width - 2 * rectBorderX, toolbarHeight);
        Rect multiColumnTreeViewRect => new Rect(rectBorderX, 50, position.width - 2 * rectBorderX, position.height - rectBorderX - bottomToolbarHeight);
        Rect bottomToolbarRect => new Rect(rectBorderX, position.height - bottomToolbarY, position.width - 2 * rectBorderX, bottomToolbarHeight);

        public DbTreeView treeView { get; private set; }

        [SerializeField] TreeViewState m_TreeViewState;
        [SerializeField] MultiColumnHeaderState m_MultiColumnHeaderState;

        [SerializeField] SearchField m_SearchField;
        //Contiene tutti gli elementi del TreeView
        public static List<DbTreeElement> treeElements;

        // Piccola istanza semplificata del database contenente il puntatore al file xml ed il nome ad esso associato: non contiene assetBundle
        static List<DbContent> dbContent;

        public static void Refresh()
        {
            m_Initialized = false;
        }

        void InitIfNeeded()
        {
            if (!m_Initialized)
            {
                // Check if it already exists (deserialized from window layout file or scriptable object)
                if (m_TreeViewState == null)
                {
                    m_TreeViewState = new TreeViewState();
                }

                bool firstInit = m_MultiColumnHeaderState == null;
                var headerState = DbTreeView.CreateDefaultMultiColumnHeaderState(multiColumnTreeViewRect.width);
                if (MultiColumnHeaderState.CanOverwriteSerializedFields(m_MultiColumnHeaderState, headerState))
                {
                    MultiColumnHeaderState.OverwriteSerializedFields(m_MultiColumnHeaderState, headerState);

                }

                m_MultiColumnHeaderState = headerState;

                var multiColumnHeader = new UnityTreeView.MyMultiColumnHeader(headerState);

                if (firstInit)
                {
                    multiColumnHeader.ResizeToFit();
                }

                DbTreeElementGenerator.GetData(out dbContent, out treeElements);
                var treeModel = new UnityTreeView.TreeModel<DbTreeElement>(treeElements);

                treeView = new DbTreeView(m_TreeViewState, multiColumnHeader, treeModel);

                m_SearchField = new SearchField();
                m_SearchField.downOrUpArrowKeyPressed += treeView.SetFocusAndEnsureSelectedItem;

                m_Initialized = true;
            }
        }
        void GetData(ref List<DbContent> dbContent, ref List<DbTreeElement> treeElements)
        {
            if (m_MyTreeAsset == null || m_MyTreeAsset.treeElements == null || m_MyTreeAsset.treeElements.Count == 0)
            {
                DbTreeElementGenerator.GetData(out dbContent, out treeElements);
            }

        }
        void OnSelectionChange()
        {
            if (!m_Initialized)
            {
                return;
            }
            IVE_TreeAsset myTreeAsset = Selection.activeObject as IVE_TreeAsset;
            if (myTreeAsset != null && myTreeAsset != m_MyTreeAsset)
            {
                m_MyTreeAsset = myTreeAsset;
                GetData(ref dbContent, ref treeElements);
                treeView.treeModel.SetData(treeElements);
                treeView.Reload();
            }
        }
        void OnDestroy()
        {
            Refresh();
        }

        void ApplyChanges()
        {
            foreach (DbTreeElement treeElement in treeElements)
            {
                if (treeElement.description != treeElement.originalDescription)
                {
                    DbContent content = dbContent.Find(x => x.treeElementId == treeElement.id);
                    if (content != null)
                    {
                        content.xml.Document.Root.SetAttributeValue("descrizione", treeElement.description);
                        content.xml.Document.Save(content.AssetName() + ".xml");
                        treeElement.originalDescription = treeElement.description;
                    }
                }
                if (treeElement.name != treeElement.originalName)
                {
                    DbContent content = dbContent.Find(x => x.treeElementId == treeElement.id);
                    if (content != null)
                    {
                        UnityEngine.Object go = Utils.UnityObjectList.Find(x => x.name == treeElement.originalName);
                        if (go != null)
                        {
                            go.name = treeElement.name;
                        }

                        content.xml.Document.Root.SetAttributeValue("id", treeElement.name);
                        content.xml.Document.Save(content.AssetName() + ".xml");

                        string folder = Path.Combine(content.Directory(), treeElement.name);
                        File.Move(content.AssetName() + ".xml", folder + ".xml");
                        File.Move(content.AssetName() + ".manifest", folder + ".manifest");
                        // Copia dei files con nome corretto
                        File.Move(content.AssetName(), folder);


                        int index = dbContent.IndexOf(content);
                        content = new DbContent(folder + ".xml", treeElement.name);
                        content.treeElementId = treeElement.id;
                        dbContent[index] = content;
                        treeElement.originalName = treeElement.name;
                    }
                }
            }

            EditorUtility.DisplayDialog("Informazione", "Cambiamenti effettuati.", "OK");
        }

        void OnGUI()
        {
            InitIfNeeded();
            UpToolBar(toolbarRect);
            DoTreeView(multiColumnTreeViewRect);
            BottomToolBar(bottomToolbarRect);
        }
        void UpToolBar(Rect rect)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Database Path:");
            string path = GUILayout.TextField(Define.DatabasePath, GUILayout.Width(position.width * 0.7f));
            if (GUILayout.Button("Browse"))
            {
                var s = Path.GetFullPath(Path.Combine(Define.DatabasePath, ".."));

                if (!Directory.Exists(s))
                {
                    s = Directory.GetCurrentDirectory();
                }

                var b = Path.GetFileName(Define.DatabasePath);

                if (!File.Exists(b))
                {
                    b = "";
                }

                path = EditorUtility.OpenFolderPanel("Scegli la directory del Database", s, b);
            }
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            if (!Directory.Exists(path))
            {
                path = Define.DatabasePath;
            }

            if (path != Define.DatabasePath) // Aggiornamento della posizione del database
            {
                Define.DatabasePath = path;

                Utils.GetDbElement();
                Utils.SetLastVisited();
                Utils.GetOptions();

                Refresh();
            }
            GUILayout.EndHorizontal();
            treeView.searchString = m_SearchField.OnGUI(rect, treeView.searchString);
        }

        void DoTreeView(Rect rect)
        {
            treeView.OnGUI(rect);
        }
        void BottomToolBar(Rect rect)
        {
            string myButton = "miniButton";

            GUILayout.BeginArea(rect);

            using (new EditorGUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Expand All", myButton)) { treeView.ExpandAll(); }
                GUILayout.Space(20);
                if (GUILayout.Button("Collapse All", myButton)) { treeView.CollapseAll(); }

                GUILayout.FlexibleSpace();

                if (GUILayout.Button("Select All", myButton)) { treeView.Enable(treeView.treeModel.root, true); }
                GUILayout.Space(20);
                if (GUILayout.Button("Deselect All", myButton)) { treeView.Enable(treeView.treeModel.root, false); }
            }
            GUILayout.Space(bottomToolbarSpace);
            using (new EditorGUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Load Selected", myButton))
                {
                    if (EditorApplication.isPlaying)
                    {
                        foreach (DbTreeElement item in treeElements)
                        {
                            if (item.enabled)
                            {
                                DbContent content = dbContent.Find(x => x.treeElementId == item.id);
                                if (content != null && content.Load(false) == null)
                                {
                                    EditorUtility.DisplayDialog("Attenzione!", "Errore nel caricamento dell'item " + item.id + ".\n" +
                                    content.error, "OK");
                                }
                            }
                        }
                    }
                    else
                    {
                        EditorUtility.DisplayDialog("Attenzione!", "Bisogna essere in modalità play per caricare oggetti dal database", "OK");
                    }
                }

                GUILayout.FlexibleSpace();

                if (GUILayout.Button("Move Selected to Folder", myButton))
                {
                    bool skip = false;
                    foreach (DbTreeElement item in treeElements)
                    {
                        if (item.enabled)
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip)
                    {
                        MoveToFolder.Open();
                    }
                    else
                    {
                        EditorUtility.DisplayDialog("Attenzione!", "Bisogna prima selezionare i bundle da spostare", "OK");
                    }
                }
                GUILayout.FlexibleSpace(); ;
                if (GUILayout.Button("Delete Selected", myButton))
                {
                    if (EditorUtility.DisplayDialog("Attenzione!", "Sei sicuro di voler rimuovere gli elementi selezionati?", "SI", "NO"))
                    {
                        string list = "Eliminati i seguenti files:\n";
                        bool skip = false;
                        foreach (DbTreeElement item in treeElements)
                        {
                            if (item.enabled)
                            {
                                skip = true;
                                list += Remove(item.parent.name, item.name);
                            }
                        }
                        if (skip)
                        {
                            EditorUtility.DisplayDialog("Informazione:", list, "OK");
                            Refresh();
                        }
                    }
                }
            }
            GUILayout.Space(bottomToolbarSpace);
            using (new EditorGUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Apply Changes", myButton))
                {
                    ApplyChanges();
                }
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Options", myButton))
                {
                    CustomBundle.ShowCustomBundle(true);
                }
            }

            GUILayout.EndArea();
        }

        // 200522: Pulisce tutte le associazioni degli asset con i bundle
        static void ClearAssetBundle()
        {
            // Rimuove tutti i boundle
            var bundles = AssetDatabase.FindAssets("");
            foreach (var bundle in bundles)
            {
                var importer = AssetImporter.GetAtPath(AssetDatabase.GUIDToAssetPath(bundle));
                if (!String.IsNullOrEmpty(importer.assetBundleName)) { importer.assetBundleName = ""; }
            }
            AssetDatabase.RemoveUnusedAssetBundleNames();
        }

        public static void CreateAssetBundle(string databaseSubDir)
        {
            if (EditorApplication.isPlaying)
            {
                EditorUtility.DisplayDialog("Informazione", "Non posso creare boundle mentre sono in Play!", "OK");
                return;
            }
            // Verifica se la scena e' stata salvata
            var scene = SceneManager.GetActiveScene();
            if (scene.isDirty)
            {
                EditorUtility.DisplayDialog("Informazione", "Per creare boundle bisogna prima salvare la scena!", "OK");
                return;
            }
            EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo();

            AssetDatabase.Refresh();

            string databasePath = Define.DatabasePath;
            if (!Directory.Exists(databasePath))
            {
                Directory.CreateDirectory(databasePath);
            }

            string path = Path.Combine(databasePath, databaseSubDir);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // 220522: Verifico che l'oggetto ad esssere trasformato in assetBoundle non sia gia' nel database.
            // Se lo è chiedo conferma per sovrascriverlo
            if (treeElements == null)
            {
                DbTreeElementGenerator.GetData(out dbContent, out treeElements);
            }
            List<IVE_Bundle> list = new List<IVE_Bundle>();
            int count = 0;

            foreach (var go in Selection.gameObjects)
            {
                if (PrefabUtility.IsPartOfPrefabAsset(go))
                {
                    count++;
                    var newBundle = new IVE_Bundle(go);
                    int n = list.FindIndex(s => s.Path() == newBundle.Path()); //controlla eventuali doppioni

                    if (n < 0)
                    {
                        n = list.FindIndex(s => s.Name() == newBundle.Name()); //controlla eventuali doppioni
                        if (treeElements.Find(x => x.dbType == databaseSubDir && x.name.ToLower() == newBundle.Name()) != null || n >= 0)
                        {
                            if (!EditorUtility.DisplayDialog("Attenzione!", "Esiste già un " + databaseSubDir +
                                                                            " di nome " + newBundle.GameObject().name +
                                                                            " nel database\n" + Define.DatabasePath + "\nVuoi sostituirlo?", "SI", "NO"))
                            {
                                continue;
                            }
                            else if (n >= 0)
                            {
                                list.RemoveAt(n);
                            }
                        }

                        if (!ContinueIfScript(go))
                        {
                            EditorUtility.DisplayDialog("Informazione", "Operazione annullata.", "OK");
                            return;
                        }
                        if (databaseSubDir == "Scene")
                        {
                            if (!SceneInspector(go))
                            {
                                EditorUtility.DisplayDialog("Informazione", "Operazione annullata.", "OK");
                                return;
                            }
                        }
                        list.Add(newBundle);
                    }
                }
            }
            if (count == 0)
            {
                EditorUtility.DisplayDialog("Informazione", "Nessun prefab selezionato\nNon posso creare i boundle!", "OK");
                return;
            }
            string log;
            if (list.Count > 0)
            {
                ClearAssetBundle();
                log = "Creati i seguenti " + databaseSubDir + " boundle:\n";
                foreach (var item in list)
                {
                    //Crea l'associazione con la cartella di destinazione
                    AssetImporter.GetAtPath(item.Path()).assetBundleName = item.Name();
                    // Crea il file xml associato
                    CreateXml(databaseSubDir, item.GameObject());

                    log += item.Name() + "\n";
                }

                BuildPipeline.BuildAssetBundles(path,
                    BuildAssetBundleOptions.None,
                    BuildTarget.StandaloneWindows);

                Refresh();
            }
            else
            {
                log = "Attenzione: nessun bundle creato!";
            }

            MainMenu.Remove(databaseSubDir, databaseSubDir);
            EditorUtility.DisplayDialog("Informazione", log, "OK");
        }

        static bool ContinueIfScript(GameObject go)
        {
            MonoBehaviour[] mbs = go.GetComponentsInChildren<MonoBehaviour>();
            if (mbs.Length == 0)
            {
                return true;
            }
            string txt = "Il boundle contiene ";

            if (mbs.Length == 1)
            {
                txt += " il seguente script che potrebbe essere ignorato.";
            }
            else
            {
                txt += " i seguenti script che potrebbero essere ignorati.";
            }
            txt += " Vuoi continuare?" + Environment.NewLine;
            foreach (MonoBehaviour mb in mbs)
            {
                txt += mb.name + Environment.NewLine;
            }

            if (!EditorUtility.DisplayDialog("Attenzione!", txt, "SI", "NO"))
            {
                return false;
            }
            return true;
        }
        static bool SceneInspector(GameObject scene)
        {
            string txt = "";
            var c = scene.GetComponent<Collider>();
            if (c != null)
            {
                txt = "La scena contiene un collider di tipo " + c.GetType().ToString() + " che verra' eliminato\n";
                txt += "Vuoi continuare?";
                if (!EditorUtility.DisplayDialog("Attenzione!", txt, "SI", "NO"))
                {
                    return false;
                }
            }
            var lights = scene.GetComponentsInChildren<Light>();
            if (lights.Length == 0)
            {
                txt = "La scena non contiene alcuna luce\n";
                txt += "Vuoi continuare?";
                if (!EditorUtility.DisplayDialog("Attenzione!", txt, "SI", "NO"))
                {
                    return false;
                }
            }
            DestroyImmediate(c, true);
            return true;
        }

        static void CreateXml(string type, GameObject go)
        {
            var folder = Path.Combine(Define.DatabasePath, type);
            BaseAsset ba = new BaseAsset()
            {
                id = go.name,
                descrizione = go.name,
                type = type
            };
            ba.CreateXml(folder);
        }

        static string Remove(string databaseSubDir, string name)
        {
            string list = "";
            string folder = Path.Combine(Define.DatabasePath, databaseSubDir);
            string path = Path.Combine(folder, name);
            if (File.Exists(path))
            {
                list += name + "\n";
                File.Delete(path);
            }

            path = Path.Combine(folder, name + ".xml");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            path = Path.Combine(folder, name + ".manifest");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return list;
        }
    }
}
