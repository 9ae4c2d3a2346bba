/*
 * Drives one 3D score stand: a bar whose height shows a clamped value, title and score texts, an
 * optional image panel, and a base whose depth follows an eccentricity setting. Init finds the
 * named children and caches their text components and materials once, then resets the bar to the
 * minimum with a placeholder score. The GUI edits ScoreText, SetValue parses and clamps it into
 * Value, and SetHeight separately moves and scales the bar and writes the score text. Every frame,
 * Update turns the labels toward the main camera, and with AutoUpdate it also reapplies font,
 * height, color, image and eccentricity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using IVE_Settings;

/// <summary>
/// Start and Update also run in the editor, which is why materials are fetched shared outside play
/// mode.
/// </summary>
[ExecuteInEditMode]
public class InfoStand : MonoBehaviour
{
    public BelneTec.Font Font = new BelneTec.Font();
    public BelneTec.StandFormat StandFormat = new BelneTec.StandFormat();

    private string title = "Titolo";
    private Color color = new Color(243f / 255f, 110f / 255f, 33 / 255f, 1.0f);
    private float score;
    private string ImagePath = "";
    public Texture2D Image;
    public Vector3 Offset;
    public bool AutoUpdate;
    public bool LookAtCamera = true;

    private Material CilindroMaterial;
    private Transform Cilindro;
    private Transform Base;
    private Transform Contenitore;
    private Transform Risultato;
    private Transform Immagine;
    private Transform Titolo;

    public TextMeshPro TitoloText { get; protected set; }
    public TextMeshPro RisultatoText { get; protected set; }

    List<Material> ImageMaterials = new List<Material>();

    public BelneTec.SubType SubType = new BelneTec.SubType();

    public float Value { get; protected set; }
    public IVE_Settings.Item Item;

    public bool Inizialized { get; protected set;}

    /// <summary>
    /// TopHeight is the bar's full height at the maximum value, and BaseHeight is its local y at
    /// zero. SetHeight places the bar between them.
    /// </summary>
    private const float TopHeight = 0.8f;
    private const float BaseHeight = -1.56f;

    /// <summary>
    /// Text typed into the score field. Only SetValue turns it into Value.
    /// </summary>
    public string ScoreText = "";

    public string Title
    {
        get => title;
        set
        {
            // Needs TitoloText, so Title can be set only after Init has found the Titolo child.
            title = this.TitoloText.text = value;
        }
    }

    public float Score
    {
        get => score;
        set
        {
            // Sets Value and ScoreText through SetValue but does not move the bar. Update applies
            // the height from score only when AutoUpdate is on.
            score = value;
            SetValue(value);
        }
    }

    public Color Color
    {
        get => color;
        set
        {
            color = value;
            SetColor(value);
        }
    }
    void Start()
    {
        Init();
    }

    public void Init()
    {
        // Repeated calls run the setup only once.
        if (Inizialized) return;

        IVE_Item ive_item = GetComponent<IVE_Item>();

        if(ive_item != null)
        {
            Item = ive_item.Item;
        }

        Cilindro = transform.Find("Cilindro");
        // Outside play mode the shared material is used, since asking a renderer for its material
        // in edit mode creates an instance.
        CilindroMaterial = GetMeshMaterial(Cilindro, !Application.isPlaying);

        Base = transform.Find("Base");
        Contenitore = transform.Find("Contenitore");

        Risultato = transform.Find("Risultato");
        if (Risultato)
            RisultatoText = Risultato.GetComponent<TextMeshPro>();

        Titolo = transform.Find("Titolo");
        if (Titolo)
        {
            TitoloText = Titolo.GetComponent<TextMeshPro>();
            TitoloText.text = Title;
        }

        // Outline is enabled with zero width, so it stays invisible until its width is changed.
        RisultatoText.fontMaterial.EnableKeyword("OUTLINE_ON");
        RisultatoText.fontMaterial.SetFloat("_OutlineWidth", 0);

        TitoloText.fontMaterial.EnableKeyword("OUTLINE_ON");
        TitoloText.fontMaterial.SetFloat("_OutlineWidth", 0);

        Immagine = transform.Find("Immagine");
        if (Immagine)
        {
            // Both children of the image panel receive the same texture through ImageMaterials.
            var child = Immagine.GetChild(0);
            if(child)
            {
                ImageMaterials.Add(GetMeshMaterial(child, !Application.isPlaying));
            }

            child = Immagine.GetChild(1);
            if (child)
            {
                ImageMaterials.Add(GetMeshMaterial(child, !Application.isPlaying));
            }
        }

        Reset();

        Inizialized = true;
    }


    void Update()
    {
        if(LookAtCamera)
        {
            // Camera.main must exist while LookAtCamera is on.
            LookAt(UnityEngine.Camera.main.transform);
        }
        else
        {
            ResetLookAt();
        }

        if (!AutoUpdate) return;

        UpdateFont();
        SetHeight(score);
        SetColor(Color);
        SetImage(Image);
        SetEccentricity(StandFormat.Eccentricity);
    }

    public void UpdateFont()
    {
        BelneTec.Utils.TMPstyle(TitoloText, Font);
        BelneTec.Utils.TMPstyle(RisultatoText, Font);
    }

    public string Id()
    {
        return name;
    }

    void SetFontAsset(Material FontMaterial, TMP_FontAsset FontAsset)
    {
        TitoloText.font = FontAsset;
        TitoloText.fontSharedMaterial = FontMaterial;

        RisultatoText.font = FontAsset;
        RisultatoText.fontSharedMaterial = FontMaterial;
    }

    Material GetMeshMaterial(Transform t, bool shared)
    {
        if (t != null)
        {
            var mesh = t.GetComponent<MeshRenderer>();
            if (mesh != null)
            {
                if (shared)
                {
                    return mesh.sharedMaterial;
                }
                else
                {
                    return mesh.material;
                }
            }
        }
        return null;
    }

    void LookAt(Transform t)
    {
        Risultato.LookAt(t);
        // Keeps only the yaw that LookAt produced, turned by 180 degrees, so the label stays
        // upright and its front faces the camera.
        Risultato.eulerAngles = new Vector3(0, Risultato.eulerAngles.y + 180, 0);

        Titolo.LookAt(t);
        Titolo.eulerAngles = new Vector3(0, Titolo.eulerAngles.y + 180, 0);

        if(Immagine)
        {
            Immagine.LookAt(t);
            Immagine.eulerAngles = new Vector3(0, Immagine.eulerAngles.y + 180, 0);
        }
    }

    void ResetLookAt()
    {
        // Without camera tracking, the labels take the bar's orientation.
        Risultato.eulerAngles = Titolo.eulerAngles = Cilindro.eulerAngles;
        if(Immagine)
        {
            Immagine.eulerAngles = Cilindro.eulerAngles;
        }
    }

    void SetColor(Color color)
    {
        CilindroMaterial.color = color;
    }

    void SetScore(string text)
    {
        if (StandFormat.Percentage)
        {
            text += "%";
        }

        RisultatoText.text = text;
    }

    void SetScore(float f)
    {
        // Formats with Accuracy decimals in the current culture. For example, Accuracy 2 turns
        // 1234.5 into 1,234.50 in an English culture.
        SetScore(f.ToString("N" + StandFormat.Accuracy));
    }

    public void SetValue()
    {
        // Parsing uses the current culture, so thousands separators are accepted. Unparseable text
        // reverts to the current Value, which also rewrites ScoreText.
        if (Single.TryParse(ScoreText, out float score))
        {
            SetValue(score);
        }
        else
        {
            SetValue(Value);
        }
    }

    public void SetValue(float value)
    {
        // Clamps to the format's range; the bar is not moved here.
        Value = Mathf.Clamp(value, StandFormat.MinValue, StandFormat.MaxValue);
        ScoreText = Value.ToString("N" + StandFormat.Accuracy);
    }

    public void SetHeight()
    {
        SetHeight(Value, StandFormat.MaxValue);
    }

    public void SetHeight(float value)
    {
        SetHeight(value, StandFormat.MaxValue);
    }
    

    /// <summary>
    /// Maps the value to a fraction of the range from MinValue to relativeMaxValue, then moves and
    /// stretches the bar. Example: min 0, max 100 and value 50 give relative 0.5, y = -1.56 + 0.4 =
    /// -1.16 and scale 0.4. An empty range gives 0, and the scale has a tiny floor so it is never
    /// zero.
    /// </summary>
    public void SetHeight(float value, float relativeMaxValue)
    {
        value = Mathf.Clamp(value, StandFormat.MinValue, StandFormat.MaxValue);

        SetScore(value.ToString("N" + StandFormat.Accuracy));

        value -= StandFormat.MinValue;
        float relative = relativeMaxValue - StandFormat.MinValue == 0 ? 0 : value / (relativeMaxValue - StandFormat.MinValue);

        Cilindro.localPosition = new Vector3(0, BaseHeight, 0) + new Vector3(0, relative * TopHeight, 0);

        float scale = Mathf.Max(TopHeight * relative, 0.00001f);
        Cilindro.localScale = new Vector3(Cilindro.localScale.x, scale, Cilindro.localScale.z);
    }

    public void SetImage(string path)
    {
        ImagePath = path;
        // An empty path or a missing file hides the image.
        if (path.Length == 0)
        {
            SetImage((Texture2D)null);
            return;
        }

        string fullpath = System.IO.Path.GetFullPath(path);
        
        if (!System.IO.File.Exists(fullpath))
        {
            SetImage((Texture2D)null);
            return;
        }

        var bytes = System.IO.File.ReadAllBytes(fullpath);
        // LoadImage resizes the 2×2 placeholder to the decoded image size.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);
        SetImage(tex);
    }

    void SetImage(Texture2D tex = null)
    {

        Image = tex;
        if (Image == null)
        {
            // Without an image the title sits at local y 1; with one it rises to 2 to clear the
            // panel.
            Immagine.gameObject.SetActive(false);
            this.Titolo.transform.localPosition = new Vector3(this.Titolo.transform.localPosition.x, 1, this.Titolo.transform.localPosition.z);
            return;
        }


        Immagine.gameObject.SetActive(true);
        this.Titolo.transform.localPosition = new Vector3(this.Titolo.transform.localPosition.x, 2, this.Titolo.transform.localPosition.z);

        for (int i = 0; i < ImageMaterials.Count; i++)
        {
            ImageMaterials[i].mainTexture = tex;
        }
    }

    public void Reset()
    {
        SetHeight(StandFormat.MinValue);
        // Overwrites the score text that SetHeight just wrote with a placeholder.
        this.RisultatoText.text = "------";
    }

    float EccentricityFromMax(float e, float max)
    {
        // Maps e in 0..1 to 25%..100% of max. For example, e 0.5 with max 1.2 gives 0.45 + 0.3 =
        // 0.75.
        return e * max * 0.75f + max * 0.25f;
    }

    public void SetEccentricity(float e)
    {
        if (!Cilindro) return;

        // The input is inverted, so eccentricity 0 gives full depth and 1 gives a quarter. The
        // bar, container and base keep their 1.0, 1.2 and 1.3 proportions.
        e = Mathf.Clamp01(1.0f - e);

        Cilindro.localScale = new Vector3(Cilindro.localScale.x, Cilindro.localScale.y, EccentricityFromMax(e, 1.0f));
        Contenitore.localScale = new Vector3(Contenitore.localScale.x, Contenitore.localScale.y, EccentricityFromMax(e, 1.2f));
        Base.localScale = new Vector3(Base.localScale.x, Base.localScale.y, EccentricityFromMax(e, 1.3f));
    }

    public void SetEccentricity()
    {
        SetEccentricity(StandFormat.Eccentricity);
    }
}
