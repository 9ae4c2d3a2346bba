/*
 * Describes database assets read from XML and turns them into live GameObjects. BaseAsset holds
 * the id, type, description and path that Init reads from an XML root and CreateXml writes back.
 * DbContent's Load clones a prefab cached by id in Utils.UnityObjectList. Failing that, it clones
 * one loaded from the AssetBundle beside the XML file. It then refreshes Standard materials and by
 * default switches off cameras and audio listeners.
 */
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine;
using System;
using System.Threading.Tasks;

namespace SyreTia
{
    public class DbContent : BaseAsset
    {
        public XDocument xml { get; protected set; }
        public int treeElementId;

        public DbContent() { }

        /// <summary>
        /// When the file is missing, path stays empty and only id is set from name, so Directory
        /// falls back to the type-based folder and Load still searches by that id.
        /// </summary>
        public DbContent(string xmlFile, string name)
        {
            if (File.Exists(xmlFile))
            {
                path = xmlFile;
                xml = XDocument.Load(xmlFile);
                Init(xml.Document.Root);
            }
            else
            {
                xml = null;
                id = name;
            }
        }

        public string AssetName()
        {
            // The bundle file sits next to the XML with the same base name, e.g. path
            // "db/Scene/room.xml" gives "db/Scene/room".
            return Path.Combine(Directory(), Path.GetFileNameWithoutExtension(path));
        }

        public string Directory()
        {
            // An empty or missing path falls back to the folder Utils.GetDirectory gives for the
            // current type.
            if (path.Length > 0 && File.Exists(path))
            {
                return Path.GetDirectoryName(path);

            }
            return Utils.GetDirectory(type);
        }

        public GameObject Load(bool disable = true)
        {
            if (id.Length == 0)
            {
                return null;
            }
            // Prefabs already taken from a bundle are cached by name in Utils.UnityObjectList, so
            // a repeated load clones the cached prefab without reopening the bundle; error keeps
            // its previous value on this path.
            oggetto = Utils.UnityObjectList.Find((x) => { return x.name == id; });
            if (oggetto != null)
            {
                return Instantiate(disable);
            }

            error = "";

            AssetBundle bundle = AssetBundle.LoadFromFile(AssetName());
            if (bundle == null)
            {
                error = "Failed AssetBundle.LoadFromFile operation!";
                return null;
            }

            // The prefab inside the bundle must be named exactly like id; a miss sets error with
            // the bundle name and file and returns null.
            oggetto = bundle.LoadAsset<GameObject>(id);
            if (oggetto == null)
            {
                error = "Could not find GameObject in " + bundle.name + " asset\n(file: " + AssetName() + ")";
                return null;
            }
            GameObject go = Instantiate(disable);
            Utils.UnityObjectList.Add(oggetto);
            {
                return go;
            }
        }

        private GameObject Instantiate(bool disable)
        {
            if (oggetto == null)
            {
                return null;
            }

            GameObject go = UnityEngine.Object.Instantiate(oggetto) as GameObject;

            if (go == null)
            {
                return null;
            }

            SetMaterial(go);

            go.name = id;

            if (disable)
            {
                Disable(go);
            }
            return go;
        }


        /// <summary>
        /// Being async void, control returns to the caller at the first await, so Instantiate
        /// returns while later Standard materials are still being processed one millisecond apart.
        /// </summary>
        private async void SetMaterial(GameObject go)
        {
            Renderer[] modelRenders = go.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in modelRenders)
            {
                Material[] materials = renderer.materials;
                foreach (Material mat in materials)
                {
                    if (mat.IsStandard())
                    {
                        // Workaround for:
                        // https://forum.unity.com/threads/standard-to-cutout-using-texture-works-but-renders-black.1015870/
                        var standardShader = Shader.Find(mat.shader.name);
                        if (standardShader != null)
                        {
                            // Each material is switched to the next blend mode and, after a short
                            // delay, back to its own mode read from _Mode, e.g. Cutout goes to
                            // Fade then back to Cutout, which rewrites its blend state and
                            // keywords.
                            var currentBlandMode = (ShaderUtils.BlendMode)mat.GetFloat("_Mode");
                            mat.shader = standardShader;
                            ShaderUtils.ChangeRenderMode(mat, ShaderUtils.NextBlendMode(currentBlandMode));
                            await Task.Delay(TimeSpan.FromMilliseconds(1));
                            ShaderUtils.ChangeRenderMode(mat, currentBlandMode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns off every camera and audio listener in the clone, so a loaded asset does not
        /// render or listen alongside the scene's own.
        /// </summary>
        private void Disable(GameObject go)
        {
            foreach (Camera c in go.GetComponentsInChildren<Camera>())
            {
                c.enabled = false;
            }
            foreach (AudioListener a in go.GetComponentsInChildren<AudioListener>())
            {
                a.enabled = false;
            }
        }
    }

    public class BaseAsset
    {
        public string type = "None";
        public string id = "";
        public string error { get; protected set; }
        public string path = "";
        public string descrizione = "";
        public UnityEngine.Object oggetto;

        public BaseAsset() { }

        public void Init(XElement root)
        {
            if (root == null)
            {
                return;
            }

            XAttribute att = root.Attribute("id");
            if (att != null)
            {
                id = att.Value;
            }

            att = root.Attribute("type");
            if (att != null)
            {
                // Matched case-insensitively against Utils.DataBaseType and stored with the list's
                // spelling, e.g. "scene" becomes "Scene" if the list holds it; an unknown value
                // becomes "None".
                type = Utils.DataBaseType.Find((x) => { return x.ToLower() == att.Value.ToLower(); });
                if (type == null)
                {
                    type = "None";
                }
            }

            att = root.Attribute("descrizione");
            if (att != null)
            {
                descrizione = att.Value;
            }
        }

        /// <summary>
        /// The root element is named after the type for Animation and Scene and is Object3d for
        /// anything else, including None; the file is written as path/id.xml, replacing any
        /// existing one.
        /// </summary>
        public void CreateXml(string path)
        {
            XDocument newXml = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), null);
            string rootName = "";
            switch (type)
            {
                case "Animation":
                case "Scene":
                    rootName = type;
                    break;
                default:
                    rootName = "Object3d";
                    break;
            }
            XElement root = new XElement(rootName);
            root.Add(new XAttribute("id", id));
            root.Add(new XAttribute("type", type));
            root.Add(new XAttribute("descrizione", descrizione));
            newXml.Add(root);
            newXml.Save(path + "/" + id + ".xml");
        }
    }
}
