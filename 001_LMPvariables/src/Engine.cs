/*
 * Holds the program's global service references, the startup sequence that fills them, and shared
 * helpers for loading screens, messages, font sizing, directories and strings. Start is a
 * coroutine. It finds the Engine object and the main camera, reads the needed components, waits
 * for settings to load, and only then sets the flag that CameraMovement polls through HasStarted;
 * any missing piece logs an error, sets Failed and stops. Database scans the subfolders of a
 * folder for XML descriptors and wraps each in a DbContent. A DbContent reads id, type and
 * descrizione attributes, and loads and caches its GameObject from an asset bundle lying beside
 * the XML file. ShaderUtils sets Standard-shader blend modes and feature keywords on materials.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


static class Engine
{

	/// <summary>
	/// Each reference stays null until Start reaches its assignment, so the helpers below that use
	/// window, canvas or setting need Start to have got that far.
	/// </summary>
	public static XmlManager xml = null;
	public static WindowManager window = null;
	public static SettingGUI gui = null;
    public static SettingManager setting = null;
    public static CameraMovement camera = null;
    public static KeyboardMouseManager keyboard = null;
    public static Text canvas = null;

	/// <summary>
	/// started becomes true only at the end of a successful Start, and startFailed only when a step
	/// aborts; both are false while Start waits for settings.
	/// </summary>
	private static bool started = false;
	private static bool startFailed = false;

    private static readonly string LoadingText = "Loading ..." + Environment.NewLine + "Please Wait";

    #region Support Methods
    static int m_NextWindowID = 0;
    /// <summary>
    /// Hands out 0, 1, 2 and so on, one id for each call, and never reuses one.
    /// </summary>
    public static int GetWindowID()
    {
        return m_NextWindowID++;
    }

    public static IEnumerator Start(string baseXml = "IVE_BASE")
	{
        GameObject engine = GameObject.Find("Engine");
        if (engine == null)
        {
            Debug.LogError("Could not find Engine GameObject");
            startFailed = true;
            yield break;
        }

        if (!Camera.main)
        {
            Debug.LogError("Could not find Main Camera");
            startFailed = true;
            yield break;
        }

        canvas = engine.GetComponent<Text>();
        if (!canvas)
        {
            Debug.LogError("Could not find Text component in Engine GameObject");
            startFailed = true;
            yield break;
        }

        xml = new XmlManager();
        // With starter set, this writes the loading text and clears the main camera's culling mask
        // so nothing renders. ShowLoading(false) later restores the mask.
        ShowLoading(true, true);

        // Runs after canvas is assigned, because it writes canvas.fontSize.
        UpdateFontSize();

        // The camera controller is added to the main camera here, but its Update and LateUpdate do
        // nothing until started is set below.
        camera = Camera.main.gameObject.AddComponent<CameraMovement>();
		window = engine.GetComponent<WindowManager>();
		if(!window)
		{
			// From here on, errors also go to the on-screen text, since canvas is now known.
			canvas.text = "Could not find WindowManager component in Engine GameObject";
			Debug.LogError(canvas.text);
			startFailed = true;
			yield break;
		}

        // SettingGUI is not checked and may stay null.
        gui = engine.GetComponent<SettingGUI>();
        keyboard = engine.GetComponent<KeyboardMouseManager>();
        if (!keyboard)
        {
            canvas.text = "Could not find KeyboardMouseManager component in Engine GameObject";
            Debug.LogError(canvas.text);
            startFailed = true;
            yield break;
        }

        setting = engine.GetComponent<SettingManager>();
		if(!setting)
		{
			canvas.text = "Could not find SettingManager component in Engine GameObject";
			Debug.LogError(canvas.text);
			startFailed = true;
			yield break;
		}

		setting.Init(baseXml);
        // Suspends Start, possibly for several frames, until SettingManager reports that it has
        // initialized.
        yield return new WaitUntil(() => setting.Initialized);

		// A null settingsRoot after initialization is reported as a missing settings file named
		// after the product.
		if(setting.settingsRoot == null)
		{
			canvas.text = "Could not find " + Application.productName + ".xml settings file";
			Debug.LogError(canvas.text);
			startFailed = true;
			yield break;
		}

        started = true;
	}

    public static bool HasStarted
    {
        get { return started; }
    }

    public static bool Failed
    {
        get { return startFailed; }
    }

    /// <summary>
    /// Calls window.DisattivaMessaggio first, then logs msg and shows it through Message; window
    /// must already be set by Start.
    /// </summary>
    public static void ShowError(string msg)
	{
		window.DisattivaMessaggio ();
		Debug.LogError(msg);
		Message(msg);
	}

    public static void Message(string text)
    {
        window.AttivaMessaggio(WindowType.Informazione, null, text);
    }

    /// <summary>
    /// With both starter and show set, it uses only the bare Text and the culling mask. With show
    /// alone, it opens a MessageController window that has no close button. Hiding clears the text,
    /// sets the culling mask to -1 (every layer), hides the window and resets the mouse-over state;
    /// starter has no effect when hiding.
    /// </summary>
    public static void ShowLoading(bool show, bool starter = false)
    {
        if(starter && show)
        {
            canvas.text = LoadingText;
            Camera.main.cullingMask = 0;
            return;
        }

        if (show)
        {
            UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>(new MessageController.Data { Text = LoadingText, ShowCloseButton = false, Align = TextAnchor.UpperCenter}, false);
        }
        else
        {
            canvas.text = "";
            Camera.main.cullingMask = -1;

            UIManager.HideWindow<MessageController>();
            UIManager.ResetMouseOver();
        }
    }

    /// <summary>
    /// Sends method to every object tagged GameController, with the whole parameters array passed
    /// as one argument, and skips receivers that lack the method. msg is built only for the log
    /// lines.
    /// </summary>
    public static void BroadcastAll(string method, object[] parameters)
    {
        string msg = method + "(" + string.Join(", ", parameters) + ")";

        GameObject[] gos;
        try
        {
            // FindGameObjectsWithTag throws UnityException when the tag is not defined; that case
            // is handled like finding no objects.
            gos = GameObject.FindGameObjectsWithTag("GameController");
        }
        catch (UnityException)
        {
            Debug.Log("Non trovo alcun oggetto con tag 'GameController' a cui inviare il messaggio:\n" + msg);
            return;
        }

        if (gos.Length == 0)
        {
            Debug.Log("Non trovo alcun oggetto con tag 'GameController' a cui inviare il messaggio:\n" + msg);
            return;
        }

        foreach (GameObject go in gos)
        {
            go.gameObject.SendMessage(method, parameters, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Maps the screen's pixel count, clamped between the two limits, linearly to a font size from
    /// 20 to 100. Example: 1920x1080 is 2,073,600 pixels, so x =
    /// (2,073,600-307,200)/(8,294,400-307,200) ≈ 0.221, and the size is 20+80*0.221 ≈ 37.7, rounded
    /// to 38.
    /// </summary>
    public static void UpdateFontSize()
    {
        const float minPixel = 960f * 320f;
        const float maxPixel = 2560f * 3240f;

        const float minFontSize = 20f;
        const float maxFontSize = 100f;

        float pixel = Mathf.Clamp(Screen.width * Screen.height, minPixel, maxPixel);

        float x = (pixel - minPixel) / (maxPixel - minPixel);

        canvas.fontSize = Mathf.RoundToInt(minFontSize + (maxFontSize - minFontSize) * x);
    }

    /// <summary>
    /// Shows msg for duration seconds, then lowers alpha by 0.02 per wait, about 50 steps, each
    /// lasting at least a frame. It then clears the text and restores full alpha. It has to be run
    /// with StartCoroutine.
    /// </summary>
    public static IEnumerator ShowTemporaryMessage(string msg, float duration)
    {
        canvas.text = msg;
        yield return new WaitForSeconds(duration);

        float step = 0.02f;
        while (canvas.color.a > 0)
        {
            canvas.color = new Color(canvas.color.r, canvas.color.g, canvas.color.b, canvas.color.a - step);
            yield return new WaitForSeconds(step/2);
        }

        canvas.text = "";
        canvas.color = new Color(canvas.color.r, canvas.color.g, canvas.color.b, 1f);
    }

    /// <summary>
    /// Deletes the files first, setting their attributes to Normal so that read-only files can be
    /// deleted. It then recurses into the subfolders and finally removes the folder, which is empty
    /// by then, with a non-recursive delete. It throws if target_dir does not exist.
    /// </summary>
    public static void DeleteDirectory(string target_dir)
    {
        string[] files = Directory.GetFiles(target_dir);
        string[] dirs = Directory.GetDirectories(target_dir);

        foreach (string file in files)
        {
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        foreach (string dir in dirs)
        {
            DeleteDirectory(dir);
        }

        Directory.Delete(target_dir, false);
    }

    /// <summary>
    /// Null or empty input is returned unchanged; otherwise only the first character is
    /// upper-cased, using the current culture.
    /// </summary>
    public static string FirstLetterToUpperCase(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;

        char[] letters = s.ToCharArray();
        letters[0] = char.ToUpper(letters[0]);
        return new string(letters);
    }
    #endregion

    #region Database

    public static class Database
	{
        /// <summary>
        /// Starts as DATABASE under the working directory; each AssetBundleList call whose path
        /// exists replaces it with that path.
        /// </summary>
        public static string DatabasePath = (Path.Combine(Directory.GetCurrentDirectory(), "DATABASE"));
        /// <summary>
        /// Prefabs already loaded from bundles; DbContent.Load finds them by name.
        /// </summary>
        public static List<UnityEngine.Object> UnityObjectList = new List<UnityEngine.Object>();
        /// <summary>
        /// Names of the subfolders found by the last scan. It is reset at the start of every scan,
        /// including one whose path does not exist.
        /// </summary>
        public static List<string> ObjectTypeList = new List<string>();

        public static List<DbContent> AssetBundleList()
		{
            return AssetBundleList(DatabasePath);
        }
        
        /// <summary>
        /// Reads only XML files that sit one level down, inside each subfolder, and ignores files
        /// directly in path. A missing path gives an empty list and leaves DatabasePath unchanged.
        /// </summary>
        public static List<DbContent> AssetBundleList(string path)
        {
            ObjectTypeList = new List<string>();
            List<DbContent> assetList = new List<DbContent>();
            //cartella
            if (!Directory.Exists(path))
				return assetList;
            //sottocartella
			foreach(var directory in Directory.GetDirectories(path))
			{
				var di = new DirectoryInfo(Path.GetFullPath(directory));
                ObjectTypeList.Add(di.Name);

                foreach (var file in di.GetFiles("*.xml"))
                {
                    // The file name is used as id only if the file vanishes before DbContent reads
                    // it; otherwise the id comes from the XML's id attribute and stays empty when
                    // that attribute is absent.
                    string id = file.Name.Replace(".xml", "");
                    assetList.Add(new DbContent(file.FullName, id));
                }
			}

            DatabasePath = path;

            return assetList;
		}

        public static string GetDirectory(string type)
        {
            return Path.Combine(DatabasePath, type);
        }
	}

    #endregion

    #region DbContent
    /// <summary>
    /// A database entry described by an XML file; it finds and instantiates its GameObject from an
    /// asset bundle stored beside that file.
    /// </summary>
    public class DbContent: BaseAsset {

        public System.Xml.Linq.XDocument xml { get; protected set; }

        public DbContent() { }
       
        /// <summary>
        /// When xmlFile exists, it is loaded and its root attributes fill id, type and descrizione.
        /// Otherwise xml stays null and only id is set, from name. XDocument.Load throws on
        /// malformed XML.
        /// </summary>
        public DbContent(string xmlFile, string name)
        {
            if(File.Exists(xmlFile))
            {
                path = xmlFile;
                xml = System.Xml.Linq.XDocument.Load(xmlFile);
                Init(xml.Document.Root);
            }
            else
            {
                xml = null;
                id = name;
            } 
        }

        /// <summary>
        /// The bundle file is the XML path with its extension removed. Example: Type/item.xml gives
        /// Type/item.
        /// </summary>
        public string AssetName()
        {
            return Path.Combine(Directory(), Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>
        /// Falls back to the folder named after type under DatabasePath when path is empty or the
        /// file no longer exists.
        /// </summary>
        public string Directory()
        {
            if (path.Length > 0 && File.Exists(path))
                return Path.GetDirectoryName(path);

            return Engine.Database.GetDirectory(type);
        }

        /// <summary>
        /// Returns a new instance at once when a cached prefab shares id's name. Otherwise it loads
        /// the bundle, takes the GameObject named id, instantiates it and caches the prefab. It
        /// returns null with error set when the bundle or the asset cannot be loaded; an empty id
        /// returns null without touching error.
        /// </summary>
        public GameObject Load(bool disable = true)
        {
            if (id.Length == 0)
            {
                return null;
            }

            oggetto = Engine.Database.UnityObjectList.Find(x => x.name == id); //NOT WORK FOR ASSETS WITH DIFFERENT SIZE OR PROPERTIES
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

            oggetto = bundle.LoadAsset<GameObject>(id);
            if (oggetto == null)
            {
                error = "Could not find GameObject in " + bundle.name + " asset\n(file: "+AssetName()+")";
                return null;
            }

            GameObject go = Instantiate(disable);

            // Unload(false) releases the bundle but keeps the loaded prefab, which stays usable
            // from the cache without reopening the file.
            bundle.Unload(false);
            Engine.Database.UnityObjectList.Add(oggetto);

            return go;
        }

        /// <summary>
        /// Clones oggetto and names the clone id. By default it disables every camera and audio
        /// listener in the clone, so the instance adds no rendering camera or second active
        /// listener to the scene.
        /// </summary>
        private GameObject Instantiate(bool disable)
        {
            if (oggetto == null)
                return null;

            GameObject go = UnityEngine.Object.Instantiate(oggetto) as GameObject;
            if (go == null)
                return null;

            go.name = id;
            if (disable)
            {
                Disable(go);
            }

            return go;
        }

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
    #endregion

    #region Base Asset
    /// <summary>
    /// Init copies the id, type and descrizione attributes of an XML root into the fields of the
    /// same names. A field whose attribute is absent is left unchanged, and a null root changes
    /// nothing.
    /// </summary>
    public class BaseAsset
	{
        public string type = "";
        public string id = "";
        public string path = "";
        public string descrizione = "";

        public UnityEngine.Object oggetto;
        public string error { get; protected set; }

        /// <summary>
        /// Each attribute is looked up separately, reusing xelId for all three.
        /// </summary>
        public void Init(XElement root)
        {
            if(root == null)
                return;

			var xelId = root.Attribute("id");
			if(xelId != null)
				id = xelId.Value;
            xelId = root.Attribute("type");
            if (xelId != null)
                type = xelId.Value;
            xelId = root.Attribute("descrizione");
            if (xelId != null)
                descrizione = xelId.Value;
        }

    }
    #endregion


    #region Material Change

    // This class can be used to modify transparency properties of Standard Material.

    public static class ShaderUtils
    {

        public enum BlendMode
        {
            Opaque, Cutout, Fade, Transparent, Ghost
        }

        public enum WorkflowMode
        {
            Specular, Metallic, Dielectric
        }

		/// <summary>
		/// Writes the Standard shader's _Mode, blend factors, depth write, alpha keywords and
		/// render queue for the chosen mode; a null material is ignored. Only Fade sets the
		/// RenderType tag override.
		/// </summary>
		public static void ChangeRenderMode(Material material, ShaderUtils.BlendMode blendMode)
		{
            if (material == null)
			{
				return;
			}
			switch (blendMode)
			{
			case ShaderUtils.BlendMode.Opaque:
				material.SetFloat("_Mode", 0f);
				material.SetInt("_SrcBlend", 1); //UnityEngine.Rendering.BlendMode.One
				material.SetInt("_DstBlend", 0); //UnityEngine.Rendering.BlendMode.Zero
				material.SetInt("_ZWrite", 1);
				material.DisableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				// -1 makes the material use the queue its shader defines.
				material.renderQueue = -1;
				return;
			case ShaderUtils.BlendMode.Cutout:
				material.SetFloat("_Mode", 1f);
				material.SetInt("_SrcBlend", 1); //UnityEngine.Rendering.BlendMode.One
				material.SetInt("_DstBlend", 0); //UnityEngine.Rendering.BlendMode.Zero
				material.SetInt("_ZWrite", 1);
				material.EnableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 2450;
				return;
			case ShaderUtils.BlendMode.Fade:
				material.SetFloat("_Mode", 2f);
				material.SetOverrideTag("RenderType", "Transparent");
				material.SetInt("_SrcBlend", 5); //UnityEngine.Rendering.BlendMode.SrcAlpha
				material.SetInt("_DstBlend", 10); //UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha
				material.SetInt("_ZWrite", 0);
				material.DisableKeyword("_ALPHATEST_ON");
				material.EnableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 3000;
				return;
			case ShaderUtils.BlendMode.Transparent:
				material.SetFloat("_Mode", 3f);
				material.SetInt("_SrcBlend", 1); //UnityEngine.Rendering.BlendMode.One
				material.SetInt("_DstBlend", 10); //UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha
				material.SetInt("_ZWrite", 0);
				material.DisableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 3000;
				return;
			// Ghost takes Fade's _Mode value and alpha blending but keeps depth writing on and
			// uses the same queue as Cutout.
			case ShaderUtils.BlendMode.Ghost:
				material.SetFloat("_Mode", 2f);
				material.SetInt("_SrcBlend", 5); //UnityEngine.Rendering.BlendMode.SrcAlpha
				material.SetInt("_DstBlend", 10); //UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha
				material.SetInt("_ZWrite", 1);
				material.DisableKeyword("_ALPHATEST_ON");
				material.EnableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 2450;
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Turns each feature keyword on when its texture, or either of two textures, is assigned;
		/// the bool conversion of UnityEngine.Object makes a missing texture false. Dielectric sets
		/// neither gloss-map keyword. Emission is on when the largest component of the emission
		/// colour passes a small threshold.
		/// </summary>
		public static void SetMaterialKeywords(Material material, ShaderUtils.WorkflowMode workflowMode)
		{
			ShaderUtils.SetKeyword(material, "_NORMALMAP", material.GetTexture("_BumpMap") || material.GetTexture("_DetailNormalMap"));
			if (workflowMode == ShaderUtils.WorkflowMode.Specular)
			{
				ShaderUtils.SetKeyword(material, "_SPECGLOSSMAP", material.GetTexture("_SpecGlossMap"));
			}
			else if (workflowMode == ShaderUtils.WorkflowMode.Metallic)
			{
				ShaderUtils.SetKeyword(material, "_METALLICGLOSSMAP", material.GetTexture("_MetallicGlossMap"));
			}
            ShaderUtils.SetKeyword(material, "_PARALLAXMAP", material.GetTexture("_ParallaxMap"));
            ShaderUtils.SetKeyword(material, "_DETAIL_MULX2", material.GetTexture("_DetailAlbedoMap") || material.GetTexture("_DetailNormalMap"));
			bool flag = false;
			if (material.HasProperty("_EmissionColor"))
			{
				flag = ShaderUtils.ShouldEmissionBeEnabled(material.GetColor("_EmissionColor"));
				ShaderUtils.SetKeyword(material, "_EMISSION", flag);
			}
			MaterialGlobalIlluminationFlags globalIlluminationFlags = material.globalIlluminationFlags;
			// Only when some emissive GI flag is present, EmissiveIsBlack is cleared and then set
			// again if emission is off.
			if ((globalIlluminationFlags & MaterialGlobalIlluminationFlags.AnyEmissive) != 0)
			{
				globalIlluminationFlags &= ~MaterialGlobalIlluminationFlags.EmissiveIsBlack;
				if (!flag)
				{
					globalIlluminationFlags |= MaterialGlobalIlluminationFlags.EmissiveIsBlack;
				}
				material.globalIlluminationFlags = globalIlluminationFlags;
			}
		}

		private static void SetKeyword(Material m, string keyword, bool state)
		{
			if (state)
			{
				m.EnableKeyword(keyword);
				return;
			}
			m.DisableKeyword(keyword);
		}

        private static bool ShouldEmissionBeEnabled(Color color)
        {
            return color.maxColorComponent > 0.00039215686f;
        }
    }
    #endregion
}
