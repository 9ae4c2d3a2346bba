/*
 * Builds and lays out a legend panel: a title plus one row per category, each row instantiated
 * from the "LegendGroup" resource prefab and parented under LegendCanvas. Rows are found by header
 * to change their text or color or to remove them, and by category to rename them. Awake must run
 * before any other call, since it looks up the canvas, title and layout components every method
 * uses. Each frame, Update recomputes spacing and font sizes from the title's font size, then
 * places the legend in world space or on a screen overlay depending on WorldPos.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChartLegend : MonoBehaviour
{
    //Utility
    public bool ShowPercentage;
    public bool LookAtCamera;
    public string DateFormat = "dd/MM/yyyy";
    public bool ShowValue = true;

    public Vector3 ScreenPosition = new Vector3(960, 1000, 0);
    public Vector3 WorldPosition = Vector3.zero;
    public Vector3 OffsetPosition = Vector3.zero;
    public bool WorldPos = true;
    /// <summary>
    /// Row text size is the title font size divided by this, e.g. title 36 with 1.2 gives rows of
    /// size 30.
    /// </summary>
    [Range(1f, 2f)]
    public float FontDecrease = 1.2f;
    public float MainHorizontalSpacing = 18f;
    public float LegendHorizontalSpacing = 5f;
    public float LegendVerticalSpacing = 5f;

    [Range(0f, 20f)]
    public float CanvasScale = 1f;
    private float lastCanvasScale = 1;

    /// <summary>
    /// Mode last applied by SwitchMode: true means world space, false means screen overlay.
    /// </summary>
    private bool lastMode = true;

    Canvas MainCanvas;

    public TextMeshProUGUI Title;
    RectTransform TitleRect;

    RectTransform MainCanvasRect;
    RectTransform LegendRect;
    Transform LegendCanvas;

    VerticalLayoutGroup VerticalGroup;
    HorizontalLayoutGroup HorizontalMainRect;

    readonly List<LegendGroup> legend = new List<LegendGroup>();

    private Vector3 RealTimePosition;
    private Transform RealTimeParent;

    /// <summary>
    /// One legend row: a colored swatch Image and a text, laid out side by side by the prefab's
    /// HorizontalLayoutGroup.
    /// </summary>
    class LegendGroup
    {
        public GameObject go;
        public string Header = "";
        public string Category = "";
        public TextMeshProUGUI Text;
        public Image Image;
        readonly RectTransform ImageRt, TextRt;
        readonly HorizontalLayoutGroup Horizontal;
        public LegendGroup(string header, string category, string text, Transform parent)
        {
            Header = header;
            Category = category;

            go = Instantiate(Resources.Load("LegendGroup") as GameObject);
            go.name = category;
            Horizontal = go.transform.GetComponent<HorizontalLayoutGroup>();

            Transform t = go.transform.Find("Image");
            Image = t.GetComponent<Image>();
            ImageRt = t.GetComponent<RectTransform>();

            t = go.transform.Find("Text");
            Text = t.GetComponent<TextMeshProUGUI>();
            Text.text = text;

            TextRt = t.GetComponent<RectTransform>();

            // Passing false keeps the prefab's local position, rotation and scale, so the row
            // follows the parent's layout instead of holding its world placement.
            go.transform.SetParent(parent, false);
        }

        /// <summary>
        /// The swatch is a square as wide as the font size; the text keeps its own width and only
        /// takes the given height.
        /// </summary>
        public void Update(float height, float fontSize, float spacing)
        {
            ImageRt.sizeDelta = Vector2.one * fontSize;
            TextRt.sizeDelta = new Vector2(TextRt.sizeDelta.x, height);
            Text.fontSize = fontSize;
            Horizontal.spacing = spacing;
        }

        public void TextColor(Color color, Color underlayColor)
        {
            Text.color = color;
            Text.fontMaterial.SetColor("_UnderlayColor", underlayColor);
        }
    }

    private void Awake()
    {
        Transform t = transform.Find("Canvas");
        MainCanvasRect = t.GetComponent<RectTransform>();
        MainCanvas = t.GetComponent<Canvas>();

        t = t.Find("Rect");
        LegendRect = t.GetComponent<RectTransform>();
        HorizontalMainRect = t.GetComponent<HorizontalLayoutGroup>();

        t = LegendRect.transform.Find("TitleCanvas").Find("Title");
        Title = t.GetComponent<TextMeshProUGUI>();
        TitleRect = t.GetComponent<RectTransform>();

        LegendCanvas = LegendRect.transform.Find("LegendCanvas");
        VerticalGroup = LegendCanvas.GetComponent<VerticalLayoutGroup>();

        // Starts in world-space mode; a scale of 0.01 makes one canvas unit a hundredth of a world
        // unit.
        lastMode = true;
        MainCanvas.renderMode = RenderMode.WorldSpace;
        MainCanvas.worldCamera = Camera.main;
        MainCanvasRect.position = Vector3.zero;
        MainCanvasRect.localScale = Vector3.one * 0.01f;
    }

    /// <summary>
    /// Restores the world-space canvas setup from Awake along with the default positions and
    /// spacings.
    /// </summary>
    private void Reset()
    {
        WorldPos = lastMode = true;

        MainCanvas.renderMode = RenderMode.WorldSpace;
        MainCanvas.worldCamera = Camera.main;
        MainCanvasRect.position = Vector3.zero;
        MainCanvasRect.localScale = Vector3.one * 0.01f;

        ScreenPosition = new Vector3(960, 1000, 0);
        WorldPosition = Vector3.zero;
        OffsetPosition = Vector3.zero;

        MainHorizontalSpacing = 18;
        LegendHorizontalSpacing = 5;
        LegendVerticalSpacing = 5;
        FontDecrease = 1.2f;
    }

    /// <summary>
    /// A default underlayColor has alpha 0, so GetUnderlayColor derives a contrasting one.
    /// </summary>
    public void AddLegend(string header, string category, string text, Color color, Color underlayColor = default)
    {
        LegendGroup group = new LegendGroup(header, category, text, LegendCanvas);
        SetCategoryColor(group, color, underlayColor);
        legend.Add(group);
    }

    public void RemoveLegend(string header)
    {
        // Only the first row with this header is removed; DestroyImmediate takes it out at once,
        // so the next layout pass no longer counts it.
        LegendGroup group = legend.Find(x => x.Header == header);
        if (group == null)
            return;
        legend.Remove(group);
        DestroyImmediate(group.go);
    }

    public void CategoryText(string header, string text)
    {
        LegendGroup group = legend.Find(x => x.Header == header);
        if (group == null)
            return;
        group.Text.text = text;
    }

    private void SetCategoryColor(LegendGroup group, Color color, Color underlayColor)
    {
        underlayColor = GetUnderlayColor(color, underlayColor);
        group.TextColor(color, underlayColor);
        group.Image.color = color;
    }

    public void CategoryColor(string header, Color color, Color underlayColor = default)
    {
        LegendGroup group = legend.Find(x => x.Header == header);
        if (group == null)
            return;

        SetCategoryColor(group, color, underlayColor);
    }

    /// <summary>
    /// With alpha 0 each channel is flipped: above 0.5 becomes 0, otherwise 1, at half alpha. E.g.
    /// color (0.8, 0.2, 0.5) gives underlay (0, 1, 1, 0.5), since 0.5 is not above 0.5.
    /// </summary>
    Color GetUnderlayColor(Color color, Color underlayColor = default)
    {
        if (underlayColor.a == 0)
        {
            underlayColor.r = color.r > 0.5f ? 0 : 1;
            underlayColor.g = color.g > 0.5f ? 0 : 1;
            underlayColor.b = color.b > 0.5f ? 0 : 1;
            underlayColor.a = 0.5f;
        }

        return underlayColor;
    }

    public void RenameCategory(string prevName, string newName)
    {
        // Only the stored Category changes; the row's GameObject name and displayed text stay as
        // they were.
        LegendGroup group = legend.Find(x => x.Category == prevName);
        if (group == null)
            return;

        group.Category = newName;
    }

    /// <summary>
    /// E.g. scale 2 sets the canvas scale to 0.02. Below 0.01 the rows are hidden but the title
    /// stays. Recording lastCanvasScale stops UpdatePosition from reapplying the same scale every
    /// frame.
    /// </summary>
    public void Scale(float scale)
    {
        MainCanvas.transform.localScale = 0.01f * scale * Vector3.one;
        lastCanvasScale = CanvasScale = scale;
        if (scale < 0.01f)
            LegendCanvas.gameObject.SetActive(false);
        else
            LegendCanvas.gameObject.SetActive(true);
    }

    private void UpdateFont()
    {
        HorizontalMainRect.spacing = MainHorizontalSpacing;
        VerticalGroup.spacing = LegendVerticalSpacing;
        // The title is made as tall as all rows together: font 20, 3 rows and spacing 5 give 20*3
        // + 5*2 = 70; with no rows it is one font size high.
        TitleRect.sizeDelta = legend.Count > 0 ? new Vector2(TitleRect.sizeDelta.x, Title.fontSize * legend.Count + LegendVerticalSpacing * (legend.Count - 1)) : new Vector2(TitleRect.sizeDelta.x, Title.fontSize);
        foreach (LegendGroup group in legend)
        {
            group.Update(Title.fontSize, Title.fontSize / FontDecrease, LegendHorizontalSpacing);
        }
    }

    /// <summary>
    /// Toggles by lastMode rather than WorldPos: entering screen mode saves the parent and local
    /// position, and returning to world mode restores them.
    /// </summary>
    private void SwitchMode()
    {
        if (lastMode == false) //IN WORLD MODE
        {
            transform.SetParent(RealTimeParent);
            transform.localScale = Vector3.one;
            transform.localPosition = RealTimePosition;
            MainCanvas.renderMode = RenderMode.WorldSpace;
            MainCanvas.worldCamera = Camera.main;
            MainCanvasRect.localScale = Vector3.one * 0.01f;
            LegendRect.anchoredPosition3D = Vector3.zero;
            MainCanvasRect.anchoredPosition3D = Vector3.zero;
        }
        else //IN SCREEN MODE
        {
            RealTimePosition = transform.localPosition;
            RealTimeParent = transform.parent;
            // Detached to the scene root so the overlay position no longer depends on any parent
            // transform.
            transform.SetParent(null);
            transform.position = Vector3.zero;
            MainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            LegendRect.anchoredPosition3D = ScreenPosition;
            MainCanvasRect.localScale = Vector3.one;
            MainCanvasRect.rotation = Quaternion.identity;
        }
        lastMode = WorldPos;
    }

    /// <summary>
    /// set and update the position 
    /// </summary>
    private void UpdatePosition()
    {
        if (WorldPos) //WORLD POSITION
        {
            transform.localPosition = WorldPosition + OffsetPosition;
            // Looks at a point ahead along the camera's forward, using the camera's up, so the
            // legend shares the camera's orientation instead of turning toward the camera's
            // position.
            if (LookAtCamera)
                LegendRect.transform.LookAt(transform.position + (Camera.main.transform.rotation) * Vector3.forward, (Camera.main.transform.rotation) * Vector3.up);
            else
                LegendRect.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        else // SCREEN POSITION
        {
            LegendRect.position = ScreenPosition;
            // In screen mode, picks up CanvasScale changes made outside Scale, such as from the
            // inspector slider.
            if (CanvasScale != lastCanvasScale) Scale(CanvasScale);
        }
    }

    public void Update()
    {
        // Font and spacing are set before position, so both are up to date when the frame is
        // drawn.
        UpdateFont();
        UpdatePosition();
    }
}
