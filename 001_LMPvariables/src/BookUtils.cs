/*
 * Builds, loads and edits page-flipping books made of UI images, and lets the user draw marks on
 * transparent overlays above each page. A book is a root object whose "Canvas" child holds an
 * "IVE_Book" object carrying IVE_BookPro and AutoFlip, and every lookup goes through
 * GetBookTransform along that path. LoadBook reads an XML file, adds papers through addPaper, and
 * fills each page front and back with a loaded image or a caption rendered by OffscreenRendering,
 * so that component must be set in the inspector or found by Init before loading. Painting builds
 * a coloured brush from Brush on first use and stamps it into the overlay texture of the page
 * under a screen point.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BookUtility;

/// <summary>
/// Cuando crees un prefab libro, dentro 'Canvas', posiciona el prefab y usa el transform mismo y el objeto
/// </summary>
public class BookUtils : MonoBehaviour
{
    /// <summary>
    /// Used by GetStringTexture to render page captions; if left unset, Init searches the scene for
    /// it.
    /// </summary>
    public OffscreenRendering OffscreenRendering = null;

    /// <summary>
    /// Set by Init even when the renderer lookup fails, so it only tells that Init has run.
    /// </summary>
    public bool HasStarted {get;protected set;}

    public void Init()
    {
        // The scene is searched only when the field was not assigned, and only for a GameObject
        // named exactly "OffscreenRendering".
        if (OffscreenRendering == null)
        {
            var go = GameObject.Find("OffscreenRendering");
            if (go) OffscreenRendering = go.GetComponent<OffscreenRendering>();
        }
        if (OffscreenRendering == null)
        {
            Engine.Message("Could not find OffscreenRendering component");
        }

       HasStarted = true;
    }


    /// <summary>
    /// Instantiates the book.
    /// It creates a Canvas with a childre gameobject called IVE_Book
    /// </summary>
    /// <returns>The book.</returns>
    public GameObject InstantiateBook(string name)
    {
        // Clones the "BookCanvas" prefab from a Resources folder; the lookups below expect the
        // clone to have the child path Canvas/IVE_Book.
        var go = Instantiate(Resources.Load("BookCanvas", typeof(GameObject))) as GameObject;
        go.SetActive(true);
        go.name = name;

        return go;
    }

    /// <summary>
    /// Destroies the book.
    /// </summary>
    /// <param name="q">The object to destroy.</param>
    public void DestroyBook(GameObject q)
    {
        // Removes the object at once rather than at the end of the frame, so later lookups in the
        // same frame no longer find it.
        DestroyImmediate(q);
    }

    /// <summary>
    /// Gets the book component : IVE_BookPro
    /// </summary>
    /// <returns>The book.</returns>
    public IVE_BookPro GetBook(GameObject q)
    {
        var tran = GetBookTransform(q);
        if (tran == null) return null;
        return tran.GetComponent<IVE_BookPro>();;
    }

    /// <summary>
    /// Gets the book component
    /// </summary>
    /// <returns>The book.</returns>
    public IVE_BookPro GetBook(IVE_Settings.Item item)
    {
        // An item without a GameObject yields null without running the hierarchy lookups.
        if (item.go == null) return null;
        return GetBook(item.go); ;
    }   

    public AutoFlip GetAutoFlip(GameObject q)
    {
        var tran = GetBookTransform(q);
        if (tran == null) return null;
        return tran.GetComponent<AutoFlip>();
    }

    /// <summary>
    /// Gets the book transform from the root IVE_Settings.Item
    /// </summary>
    /// <returns>The book.</returns>
    public Transform GetBookTransform(GameObject q)
    {
        // Walks root, then its direct child "Canvas", then that child's direct child "IVE_Book";
        // any missing link returns null, which GetBook, GetAutoFlip and ReplaceBook all treat as
        // no book.
        if (q == null) return null;
        var canvas = q.transform.Find("Canvas");
        if (canvas == null) return null;
        var tran = canvas.Find("IVE_Book");
        if (tran == null) return null;

        return tran;
    }

     /// <summary>
     /// Replaces the book.
     /// </summary>
     /// <param name="oldBook"></param>
     /// <param name="newBook"></param>
    public void ReplaceBook(GameObject oldBook, GameObject newBook)
    {
        // The new book is parented under this existing canvas, so without it nothing is replaced.
        var canvas = oldBook.transform.Find("Canvas");
        if (canvas == null) return;

        IVE_Settings.Place p = new IVE_Settings.Place();
        Transform tran = GetBookTransform(oldBook);
        if (tran)
        {
            // The old book's placement is recorded before it is destroyed so the copy can take its
            // place.
            p.SetFrom(tran);
            Destroy(tran.gameObject);
        }
        else return;

        tran = GetBookTransform(newBook);
        if (tran)
        {
            // The new book's IVE_Book is cloned, not moved, so newBook stays intact; the clone is
            // renamed because Unity appends "(Clone)" and GetBookTransform looks for the exact
            // name.
            tran = Instantiate(tran);
            tran.name = "IVE_Book";
            p.SetTransform(tran);
            tran.SetParent(canvas);
            // Scale is reapplied after SetParent because reparenting keeps the world scale and so
            // can change localScale.
            tran.localScale = p.scale;
        }
    }


    public List<string> GetContent(string file)
    {
        // Passes false as LoadXML's second argument, the same parameter LoadBook fills from
        // fromResouces.
        return GetContent(Engine.xml.LoadXML(file, false));
    }


    /// <summary>
    /// Gets the content.
    /// </summary>
    /// <returns>The content.</returns>
    /// <param name="root"></param>
    public List<string> GetContent(System.Xml.Linq.XElement root)
    {
        List<string> content = new List<string>();
        if (root == null)
            return content;

        // Only the direct "pages" child is read; a null root or a missing element gives an empty
        // list.
        var pagesElemnt = root.Element("pages");
        if (pagesElemnt == null)
            return content;

        foreach (var e in pagesElemnt.Elements())
        {
            // Value joins all text inside the element, so an empty page element adds an empty
            // string and the list keeps one entry per page, in document order.
            string value = e.Value;
            content.Add(value);
        }
        return content;
    }

    /// <summary>
    /// Inspector range 0.1 to 3 for the brush size multiplier read by CreateBrushTexture.
    /// </summary>
    [Range(0.1f, 3)]
    public float BrushScale = 1;
    /// <summary>
    /// Defaults to yellow at 30% opacity; every opaque brush pixel is painted with this colour.
    /// </summary>
    public Color BrushColor = new Color(1, 1, 0, 0.3f);
    public Sprite Brush;
    public Texture2D BrushTexture;

    public Texture2D GetStringTexture(IVE_BookPro book, string text)
    {
        // Long captions keep only their tail: a 30-character entry becomes "... " plus its last 22
        // characters, 26 in all.
        if (text.Length > 24)
        {
            text = "... " + text.Substring(text.Length-22, 22);
        }

        // Font size follows page width, so a 500-wide book gets size 100, and the rendered texture
        // matches the page size.
        OffscreenRendering.Text.fontSize = Mathf.RoundToInt(book.Width / 5);
        OffscreenRendering.Text.text = text;
        return OffscreenRendering.GetTexture(Mathf.RoundToInt(book.Width), Mathf.RoundToInt(book.Height));
    }

    /// <summary>
    /// Loads the book from file and sets into the pages GameObjects.
    /// </summary>
    /// <returns><c>true</c>, if success, <c>false</c> otherwise.</returns>
    /// <param name="file">File.</param>
    /// <param name="book">Book.</param>
    /// <param name="fromResouces">Load the file from the resources.</param>
    public bool LoadBook(string file, IVE_BookPro book, bool fromResouces = false)
    {
        // Content is rebuilt from scratch, one entry per page element, index-aligned with the page
        // GameObjects filled below.
        book.content = new List<BookUtility.Content>();

        // file could be relative to the current path
        file = Path.GetFullPath(file);
        // The book's folder is kept so page entries can be resolved relative to it below.
        book.BookPath = Path.GetDirectoryName(file);

        // Load xml and get 'pages' root element xml
        var xml = Engine.xml.LoadXML(file, fromResouces);
        // A missing file, or one without a pages element, leaves the book with an empty content
        // list and returns false.
        if (xml == null) return false;

        var pagesElemnt = xml.Element("pages");
        if (pagesElemnt == null) return false;

        // scale
        var scaleElemnt = xml.Element("scale");
        if (scaleElemnt != null)
        {
            // The scale text is parsed as a "Vector" setting and only its first three numbers are
            // used.
            float[] arrf = (float[])Engine.setting.getValFromString("Vector", scaleElemnt.Value);
            book.scale = new Vector3(arrf[0], arrf[1], arrf[2]);
        }

        // number of papers, initally 1
        int papers = 0;
        // The attribute gives the total paper count and the loop below adds papers 2 to N, so
        // papers="3" runs addPaper twice while a missing or smaller value adds none; a non-numeric
        // value makes int.Parse throw.
        var papersAttr = xml.Attribute("papers");
        if (papersAttr != null)
            papers = int.Parse(papersAttr.Value);

        // The first paper must already exist; its overlays are reset to blank textures like every
        // page's below.
        SetOverlayTexture(book.papers[0].Front, book);
        SetOverlayTexture(book.papers[0].Back, book);

        // instantiate new papers
        for (int i = 2; i <= papers; i++)
            addPaper(book);


        
        
        
        // Elements are two for every page, front and back, the first page front is blank (not from this settings xml file)
        // so we have to create two GameObjects one for the front and other for the back per page
        int x = -1;
        // Element x maps to paper x/2, even to the front and odd to the back, so element 3 fills
        // papers[1].Back; the file must list no more than two elements per paper.
        foreach (var book_page in pagesElemnt.Elements())
        {
            x++;
            GameObject g;
            if (x%2 == 0) g = book.papers[x/2].Front;
            else g = book.papers[x/2].Back;

            SetOverlayTexture(g, book);

            var content = new BookUtility.Content();
            if (book_page.Value.Length > 0)
            {
                content.empty = false;
                content.page = System.IO.Path.Combine(book.BookPath, book_page.Value);

                // The entry is first tried as written, then joined with the book folder;
                // imageExists records whether either load worked, which ReloadPages relies on.
                Texture2D tex = IVE_Main.IVE_Loader.LoadImage(book_page.Value);
                if (tex == null) tex = IVE_Main.IVE_Loader.LoadImage(content.page);
                content.imageExists = tex != null;
                if (tex == null)
                {
                    Engine.Message("Could not find image file" + System.Environment.NewLine + book_page.Value + System.Environment.NewLine + "Loading Book file" + System.Environment.NewLine + file);
                    // A missing image is reported and replaced by a texture showing the entry's
                    // text, so the page still gets a texture.
                    tex = GetStringTexture(book, book_page.Value);
                }
                g.GetComponent<RawImage>().texture = tex;
            }
            else
            {
                // the white page
                content.empty = true;
                content.imageExists = false;
                // Blank entries get a caption numbered from 1, so the third element shows "Pagina
                // 3"; that caption is also stored as the page value.
                content.page = "Pagina " + (x + 1);

                g.GetComponent<RawImage>().texture = GetStringTexture(book, content.page);
            }

            book.content.Add(content);
        }

        // Reset to the first paper, since each addPaper call moved it to the last one.
        book.CurrentPaper = 0;
        return true;
    }

    public void ReloadPages(GameObject q)
    {
        ReloadPages(GetBook(q));
    }
    /// <summary>
    /// Reloads the images of the pages that have an image file.
    /// </summary>
    /// <param name="book">Book.</param>
    public void ReloadPages(IVE_BookPro book)
    {
        if (book == null) return;

        for (int i = 0; i< book.papers.Count; i++)
        {
            // Content is read two entries per paper, front then back, matching LoadBook's layout;
            // only pages whose image loaded are reloaded, from the stored joined path.
            Content content = book.content[i * 2];
            if (content.imageExists)
                book.papers[i].Front.GetComponent<RawImage>().texture = IVE_Main.IVE_Loader.LoadImage(content.page);
            content = book.content[i * 2 + 1];
            if (content.imageExists)
                book.papers[i].Back.GetComponent<RawImage>().texture = IVE_Main.IVE_Loader.LoadImage(content.page);
        }
    }


    /// <summary>
    /// Makes alpha zero to all pixels
    /// </summary>
    /// <param name="t">A Texture.</param>
    public void ClearTexture(Texture2D t)
    {
        // Only the zero alpha matters here: every pixel becomes fully transparent.
        Color32 color = new Color32(1, 1, 1, 0);
        var pixels = new Color32[t.width * t.height];
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = color;

        // Apply uploads the new pixels to the GPU; without it the cleared texture would not show.
        t.SetPixels32(0, 0, t.width, t.height, pixels);
        t.Apply();
    }
    /// <summary>
    /// Makes a blank texture
    /// </summary>
    public Texture2D GetVoidTexture(int w, int h)
    {
        // RGBA32 without mipmaps, so painted pixels map one to one onto the overlay.
        Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
        ClearTexture(t);
        return t;
    }

    /// <summary>
    /// delete all marks from the overlay of the current hand
    /// </summary>
    public void ClearOverlayTexture(GameObject go)
    {
        // Clears the overlay on the object itself, then on the front and back of every paper of
        // its book, if it has one.
        var tex = GetOverlayTexture(go);
        if (tex != null)
            ClearTexture(tex as Texture2D);

        var book = GetBook(go);
        if (book == null) return;
        foreach (var x in book.papers)
        {
            tex = GetOverlayTexture(x.Front);
            if (tex != null)
                ClearTexture(tex as Texture2D);
            tex = GetOverlayTexture(x.Back);
            if (tex != null)
                ClearTexture(tex as Texture2D);
        }

    }

    public Texture GetOverlayTexture(GameObject go)
    {
        if (go == null) return null;
        // The overlay is the direct child named "Overlay"; any missing link returns null.
        var trans = go.transform.Find("Overlay");
        if (trans == null) return null;
        var raw = trans.GetComponent<RawImage>();
        if (raw == null) return null;
        return raw.texture;
    }

    public void SetOverlayTexture(GameObject go, IVE_BookPro book)
    {
        if (go == null) return;     
        var trans = go.transform.Find("Overlay");
        // The overlay child is created from the book's Overlay prefab the first time, centred and
        // at unit scale on the page.
        if (trans == null)
        {
            GameObject obj = Instantiate(book.Overlay, go.transform);
            obj.name = "Overlay";
            trans = obj.transform;
            var rect = trans.GetComponent<RectTransform>();
            rect.anchoredPosition = Vector3.zero;
            rect.localScale = Vector3.one;
        }
        var raw = trans.GetComponent<RawImage>();
        if (raw == null) return;
        // Each call replaces the texture with a new transparent one sized to the book, so existing
        // marks are dropped; width and height are truncated to whole pixels.
        raw.texture = GetVoidTexture((int)book.Width, (int)book.Height);
    }

    public void addPaper(IVE_Settings.Item item)
    {
        var book = GetBook(item);
        if (book == null) return;
        addPaper(book);
    }
    /// <summary>
    /// add a page to the book
    /// </summary>
    public void addPaper(IVE_BookPro book)
    {
        // Reset first; it ends set to the index of the new last paper.
        book.CurrentPaper = 0;

        // The front is cloned from the right-page template and the back from the left-page
        // template.
        var paper = new Paper
        {

            Front = Instantiate(book.RightPageTransform.gameObject),
            Back = Instantiate(book.LeftPageTransform.gameObject),
        };
        // SetParent keeps world values, so the template's size, pivot, position and scale are
        // copied onto the clone afterwards to match it.
        paper.Front.transform.SetParent(book.transform, true);
        (paper.Front.GetComponent<RectTransform>()).sizeDelta = book.RightPageTransform.GetComponent<RectTransform>().sizeDelta;
        (paper.Front.GetComponent<RectTransform>()).pivot = book.RightPageTransform.GetComponent<RectTransform>().pivot;
        (paper.Front.GetComponent<RectTransform>()).anchoredPosition = book.RightPageTransform.GetComponent<RectTransform>().anchoredPosition;
        (paper.Front.GetComponent<RectTransform>()).localScale = book.RightPageTransform.GetComponent<RectTransform>().localScale;

        // Pages are numbered from the paper count before adding: with one paper, the new front is
        // "Page2" and the back "Page3".
        paper.Front.name = "Page" + (book.papers.Count * 2);
        // Each page gets a RawImage for its content, a Mask with visible graphic that clips
        // children such as the overlay, and a CanvasGroup.
        paper.Front.AddComponent<RawImage>();
        var m = paper.Front.AddComponent<UnityEngine.UI.Mask>();
        m.showMaskGraphic = true;
        paper.Front.AddComponent<CanvasGroup>();
        SetOverlayTexture(paper.Front, book);

        paper.Back.transform.SetParent(book.transform, true);
        paper.Back.GetComponent<RectTransform>().sizeDelta = book.LeftPageTransform.GetComponent<RectTransform>().sizeDelta;
        paper.Back.GetComponent<RectTransform>().pivot = book.LeftPageTransform.GetComponent<RectTransform>().pivot;
        paper.Back.GetComponent<RectTransform>().anchoredPosition = book.LeftPageTransform.GetComponent<RectTransform>().anchoredPosition;
        paper.Back.GetComponent<RectTransform>().localScale = book.LeftPageTransform.GetComponent<RectTransform>().localScale;

        paper.Back.name = "Page" + (book.papers.Count * 2 + 1);
        paper.Back.AddComponent<RawImage>();
        m = paper.Back.AddComponent<UnityEngine.UI.Mask>();
        m.showMaskGraphic = true;
        paper.Back.AddComponent<CanvasGroup>();
        SetOverlayTexture(paper.Back, book);

        book.papers.Add(paper);

        // Both the flip end and the current paper move to the new last index.
        int k = book.papers.Count - 1;
        book.EndFlippingPaper = k;
        book.CurrentPaper = k;
    }

    public void CreateBrushTexture()
    {
        // brush size
        Texture2D tex = new Texture2D(Brush.texture.width, Brush.texture.height, TextureFormat.RGBA32, false);
        // GetPixels needs the brush sprite's texture to be readable.
        tex.SetPixels(Brush.texture.GetPixels());
        float scaledWidth = Brush.texture.width * BrushScale;
        float scaledHeight = Brush.texture.height * BrushScale;

        // Point filtering keeps hard edges; a 32×32 brush at scale 1.5 becomes 48×48.
        TextureScaler.scale(tex, Mathf.RoundToInt(scaledWidth), Mathf.RoundToInt(scaledHeight), FilterMode.Point);

        // color
        BrushTexture = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
        Color[] brushPixels = tex.GetPixels();
        for (var i = 0; i < brushPixels.Length; i++)
        {
            // Any pixel with some alpha becomes BrushColor and the rest become fully transparent,
            // so the brush keeps its shape but not its shading.
            if (brushPixels[i].a > 0) brushPixels[i] = BrushColor;
            else brushPixels[i] = new Color(1, 1, 1, 0);
        }
        BrushTexture.SetPixels(brushPixels);
        BrushTexture.Apply();
    }
    

    public void Paint(Texture2D tex, Vector2 point)
    {
        if (tex == null) return;
        // The brush is built on first use only; later changes to Brush, BrushScale or BrushColor
        // take effect only after CreateBrushTexture is called again.
        if (BrushTexture == null) CreateBrushTexture();

        Color[] brushPixels = BrushTexture.GetPixels();

        // The brush is centred on the point: a 48-pixel-wide brush at x=100 covers x 76 to 123.
        var brushPoint = new Vector2(point.x - BrushTexture.width / 2, point.y - BrushTexture.height / 2);

        for (int x = (int)brushPoint.x, x1 = 0; x < (int)(brushPoint.x + (float)BrushTexture.width) && x1 < BrushTexture.width; x++, x1++)
        {
            for (int y = (int)brushPoint.y, y1 = 0; y < (int)(brushPoint.y + (float)BrushTexture.height) && y1 < BrushTexture.height; y++, y1++)
            {
                // Pixels outside the target texture are skipped, so strokes near an edge are cut
                // off rather than wrapped.
                if (x >= 0 && y >= 0 && x < tex.width & y < tex.height)
                {
                    Color c = brushPixels[y1 * BrushTexture.width + x1];
                    // Transparent brush pixels leave the mark under them, and pixels already
                    // holding the colour are not rewritten.
                    if (c.a > 0 && c != tex.GetPixel(x, y))
                    {
                        tex.SetPixel(x, y, c);
                    }
                }
            }
        }

        // One Apply after all pixels keeps the upload to a single call per stamp.
        tex.Apply();
    }

    public void Paint(GameObject go, Vector2 point)
    {
        var book = GetBook(go);
        GameObject paperGo;
        // Without a book the object itself is treated as the page; with one, the page under the
        // screen point is chosen.
        if (book == null)
        {
            paperGo = go;
        }
        else
        {
            Vector2 localPoint;
            paperGo = book.PageMouseOver(out localPoint, point);;
        }

        if (paperGo == null) return;


        var tex = GetOverlayTexture(paperGo) as Texture2D;

        var overlayTransform = paperGo.transform.Find("Overlay");
        if (overlayTransform == null) return;
        RectTransform rectTransform = overlayTransform.GetComponent<RectTransform>();
        if (rectTransform == null) return;

        Vector2 m;
        // The screen point is mapped into the overlay's local space with the main camera, then to
        // 0–1 across its rect.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, point, Camera.main, out m);
        Vector2 pointNorPos = Rect.PointToNormalized(rectTransform.rect, m);

        // Normalized (0.25, 0.5) on a 512×768 overlay gives pixel (128, 384).
        Vector2 p = new Vector2(tex.width * pointNorPos.x, tex.height * pointNorPos.y);

        Paint(tex, p);
    }
}
