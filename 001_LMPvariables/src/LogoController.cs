/*
 * Shows a single logo image, loaded from a file on disk, on a UI Toolkit panel sent to display
 * index 1, with control of size, position, visibility and transparency. Awake sets up the
 * singleton and the hidden canvas. Initialize then loads the file, applies the saved settings and
 * reveals the logo once IVE_Main reports initialization. Transparency works through a mask texture
 * built at load time that records which pixels were visible, so alpha can be rewritten repeatedly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using static MiscellaneousAction;

public class LogoController : MonoBehaviour
{
    public UIDocument Document;
    VisualElement Canvas;
    public Vector2 Position
    {
        get => Canvas.transform.position;
        set => Canvas.transform.position = value;
    }
    
    /// <summary>
    /// Height follows the texture's aspect ratio: a 200x100 texture (ratio 2) with Size 300 gives
    /// 300x150 for both the image and the canvas.
    /// </summary>
    public int Size
    {
        get
        {
            return (int)LogoImage.resolvedStyle.width;
        }
        set
        {
            LogoImage.style.width = value;
            LogoImage.style.height = value / Ratio;

            Canvas.style.width = value;
            Canvas.style.height = value / Ratio;
        }
    }
    public int OriginalSize => Texture.width;
    public float Ratio => (float)Texture.width / Texture.height;

    bool visibleStored;
    public bool Visible
    {
        get => Canvas.style.visibility == Visibility.Visible;
        set => Canvas.style.visibility = value? Visibility.Visible : Visibility.Hidden;
    }
    private float transparency;
    public float Transparency
    {
        get => transparency;
        set => SetOpacity(value);
    }
    public string LogoFile { get; protected set; }
    
    
    Image LogoImage;
    Texture2D Texture, Opacity;

    /// <summary>
    /// Awake keeps the first instance and destroys the GameObject of any later one.
    /// </summary>
    private static LogoController _instance;
    public static LogoController Instance => _instance;
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        Document.panelSettings.targetTexture = null;
        Document.panelSettings.targetDisplay = 1;
        Canvas = Document.rootVisualElement.Q<VisualElement>("logo-canvas");
        LogoImage = new Image()
        {
            name = "logo-image"
        };
        Canvas.Add(LogoImage);
        Canvas.style.visibility = Visibility.Hidden;
    }

    /// <summary>
    /// SetLogo must run first because it resets Size to the texture width and builds the mask that
    /// Transparency relies on; the saved size is applied after it.
    /// </summary>
    public void Initialize(MiscellaneousAction.Data data)
    {
        SetLogo(data.LogoName);
        Transparency = data.LogoTransparancy;
        Position = data.LogoPosition;
        Size = data.LogoSize;
        StartCoroutine(ShowLogo(data.ShowLogo));
    }

    IEnumerator ShowLogo(bool mode)
    {
        // Visibility is applied only after IVE_Main finishes initializing.
        yield return new WaitUntil(() => IVE_Main.Initialized);
        Visible = mode;
    }

    /// <summary>
    /// Hides the logo while remembering its previous state; RestoreVisibility brings that state
    /// back.
    /// </summary>
    public void StoreVisibility()
    {
        visibleStored = Visible;
        Visible = false;
    }
    public void RestoreVisibility()
    {
        Visible = visibleStored;
    }

    public void SetLogo(string file)
    {
        LogoFile = "";
        // The 2x2 texture is a placeholder; LoadImage replaces its size with the image's own. If
        // the file is missing, LogoFile stays empty, Transparency changes do nothing and the image
        // element keeps whatever it showed before.
        Texture = new Texture2D(2, 2);
        if (File.Exists(file))
        {
            LogoFile = file;
            byte[] data = File.ReadAllBytes(file);
            Texture.LoadImage(data);

            LogoImage.image = Texture;
            Size = OriginalSize;

            GetOpacity();
        }
    }

    public enum VertexPosition
    {
        TopLeft, TopRight, BottomLeft, BottomRight
    }
    /// <summary>
    /// Corners come from the panel's reference resolution: at 1920x1080 with Size 200 and ratio 2,
    /// BottomRight is (1720, 980).
    /// </summary>
    public void SetPosition(VertexPosition pos)
    {
        switch (pos)
        {
            case VertexPosition.TopLeft:
                Position = Vector2.zero;
                break;
            case VertexPosition.TopRight:
                Position = new Vector2(Document.panelSettings.referenceResolution.x - Size, 0);
                break;
            case VertexPosition.BottomLeft:
                Position = new Vector2(0, Document.panelSettings.referenceResolution.y - (Size/Ratio));
                break;
            case VertexPosition.BottomRight:
                Position = new Vector2(Document.panelSettings.referenceResolution.x - Size, Document.panelSettings.referenceResolution.y - (Size / Ratio));
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Scales the current position by the ratio of new to old resolution; for example, x 1720 going
    /// from width 1920 to 1280 becomes about 1146.7. Size is not rescaled.
    /// </summary>
    public void PanelResolution(Vector2Int resolution)
    {
        Vector2Int prevResolution = Document.panelSettings.referenceResolution;
        Document.panelSettings.referenceResolution = resolution;

        Vector2 multiplier = new Vector2((float)resolution.x / prevResolution.x, (float)resolution.y / prevResolution.y);
        Position = new Vector2(Position.x * multiplier.x, Position.y * multiplier.y);
    }
    /// <summary>
    /// Mask pixels are white where the loaded image has any alpha and black where it is fully
    /// transparent.
    /// </summary>
    void GetOpacity()
    {
        if (!File.Exists(LogoFile))
            return;
        Opacity = new Texture2D(Texture.width, Texture.height);
        for (int i = 0; i < Texture.width; i++)
        {
            for (int j = 0; j < Texture.height; j++)
            {
                if(Texture.GetPixel(i, j).a > 0)
                {
                    Opacity.SetPixel(i, j, Color.white);
                }
                else
                {
                    Opacity.SetPixel(i, j, Color.black);
                }
            }
        }
        Opacity.Apply();
    }
    /// <summary>
    /// The value is stored even without a loaded file. Every pixel marked white in the mask gets
    /// its alpha set to the value, so partial alpha from the file is lost while fully transparent
    /// pixels stay transparent.
    /// </summary>
    void SetOpacity(float value)
    {
        transparency = value;
        if (!File.Exists(LogoFile))
            return;
        for (int i = 0; i < Texture.width; i++)
        {
            for (int j = 0; j < Texture.height; j++)
            {
                if (Opacity.GetPixel(i, j) == Color.white)
                {
                    Color color = Texture.GetPixel(i, j);
                    color.a = transparency;
                    Texture.SetPixel(i,j,color);
                }
            }
        }
        Texture.Apply();
    }
}
