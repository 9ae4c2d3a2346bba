using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using BelneTec;
using System.Globalization;

/// <summary>
/// Label made of up to three points joined by two lines, with a TextMeshPro text placed at the last
/// visible point. Children "Point1", "Point2", "Point3", "Line1", "Line2" and "Canvas/TMP" must
/// exist, since Awake looks them up by name.
/// </summary>
public class ChartLabel : MonoBehaviour
{
    private TextMeshProUGUI textMP;

    /// <summary>
    /// Travel along categories
    /// </summary>
    public int Index = 0;

    /// <summary>
    /// Value of the category, i.e. sum of all items
    /// </summary>
    public float Value = 0.0f;

    /// <summary>
    /// The percentage of the category on the chart
    /// </summary>
    public float Percentage = 0.0f;

    /// <summary>
    /// Percentage rounded
    /// </summary>
    public float RoundedPercentage;

    /// <summary>
    /// Percentage remainder, necessary to keep in account for rounding operations
    /// </summary>
    public float Remainder;

    /// <summary>
    /// Establish if will be add value to the label
    /// </summary>
    public bool AddValueToText;

    /// <summary>
    /// Establish if will be add percentage to the label
    /// </summary>
    public bool AddPercentageToText;

    /// <summary>
    /// Establish if will be add date to the label
    /// </summary>
    public bool AddDateToText;

    /// <summary>
    /// If true each space of Text.ToString().Split() will be replaced by a '\n'
    /// </summary>
    public bool WrapLabel;

    //Core
    public string Header = "";

    private RectTransform rtTMP; //Rect Transform component of TMP

    /// <summary>
    /// The order is fixed and every index below depends on it: 0-2 are the points and 3-4 the
    /// lines.
    /// </summary>
    public List<Element> Elements { get; protected set; } = new List<Element>(); // point1, point2, point3, line1, line2

    public Vector3 Origin = Vector3.zero;
    /// <summary>
    /// Point1 is stored relative to the label, while Point2 and Point3 are each relative to the
    /// previous point. Setting Point1 therefore also moves the two later points in local space.
    /// </summary>
    public Vector3 Point1Offset
    {
        get => Elements[0].t.localPosition;
        set => Elements[0].t.localPosition = value;
    }
    /// <summary>
    /// The getter and setter both read Point1's current position, so set Point1 before Point2. For
    /// example, with Point1 at (1,0,0) and a value of (0,2,0), Point2 lands at (1,2,0).
    /// </summary>
    public Vector3 Point2Offset
    {
        get => Elements[1].t.localPosition - Elements[0].t.localPosition;
        set => Elements[1].t.localPosition = Elements[0].t.localPosition + value;
    }
    /// <summary>
    /// This depends on Point2 already being in place, so set it after Point2.
    /// </summary>
    public Vector3 Point3Offset
    {
        get => Elements[2].t.localPosition - Elements[1].t.localPosition;
        set => Elements[2].t.localPosition = Elements[1].t.localPosition + value;
    }

    public Vector3 OriginOffset = Vector3.zero;
    public Vector3 LastOriginOffset = Vector3.zero;

    public DateTime Date = DateTime.Now; //Date associated to the label

    private string prefix = "";
    private string interfix = "";
    private string suffix = "";

    /// <summary>
    /// A literal backslash-r or backslash-n typed in a text field becomes a real carriage return or
    /// newline. A null value throws here.
    /// </summary>
    public string Prefix
    {
        get => prefix;
        set => prefix = value.Replace("\\r", "\r").Replace("\\n", "\n");
    }
    public string Interfix
    {
        get => interfix;
        set => interfix = value.Replace("\\r", "\r").Replace("\\n", "\n");
    }
    public string Suffix
    {
        get => suffix;
        set => suffix = value.Replace("\\r", "\r").Replace("\\n", "\n");
    }

    public string ValueFormat = "N0";
    public string DateFormat = "dd/MM/yyyy";

    public string Category = "";

    private readonly List<StorePosition> StoredPosition = new List<StorePosition>();
    /// <summary>
    /// Without the TMP RectTransform, reads return zero and writes are ignored.
    /// </summary>
    public Vector3 TextOffset
    {
        get => rtTMP ? rtTMP.anchoredPosition3D : Vector3.zero;
        set { if (rtTMP) rtTMP.anchoredPosition3D = value; }
    }

    float lineScale = 1;

    bool[] storedShowElement = new bool[5];
    bool storedShowText;

    bool stopAnimation;

    private bool Initialized = false;

    private float originalPointScale;

    Transform canvas;
    private StorePosition currentStoredPosition;
    public bool Animating { get; protected set; }

    void Awake()
    {
        Elements.Add(new Element(transform.Find("Point1")));
        Elements.Add(new Element(transform.Find("Point2")));
        Elements.Add(new Element(transform.Find("Point3")));

        Elements.Add(new Element(transform.Find("Line1")));
        Elements.Add(new Element(transform.Find("Line2")));

        canvas = transform.Find("Canvas");
        Transform tmpTransform = canvas.Find("TMP");
        textMP = tmpTransform.GetComponent<TextMeshProUGUI>();
        rtTMP = tmpTransform.GetComponent<RectTransform>();

        // Reset needs textMP and the Elements list, so it has to run after the lookups above.
        Reset();
        // LateUpdate draws nothing until this flag is set.
        Initialized = true;
    }

    /// <summary>
    /// Check if ChartLabel has valid components
    /// </summary>
    /// <returns></returns>
    public bool Exist() => Elements[0].Exist();

    /// <summary>
    /// Reset ChartLabel
    /// </summary>
    public void Reset()
    {
        Utils.TMPstyle(textMP, new BelneTec.Font());
        SetFromIveLabel(new IveLabel()); //set the ChartLabel with default values
    }

    /// <summary>
    /// Applies every style field of the IveLabel. Nothing happens if Point1 was not found.
    /// </summary>
    public void SetFromIveLabel(IveLabel ivelabel)
    {
        if (!Exist())
            return;
        originalPointScale = ivelabel.PointSize;
        // The scale is kept so that the animations can scale from zero up to it.
        PointScale(originalPointScale);
        LineScale(ivelabel.LineThickness);
        ShowElement(ivelabel.ShowElement);
        UpdateFont(ivelabel.Font);
        WrapLabel = ivelabel.WrapLabel;
        Prefix = ivelabel.Prefix;
        Interfix = ivelabel.Interfix;
        Suffix = ivelabel.Suffix;
        ValueFormat = ivelabel.ValueFormat;
        DateFormat = ivelabel.DateFormat;

        AddValueToText = ivelabel.AddValue; //do it by UI

        AddPercentageToText = ivelabel.AddPercentage; //do it by UI
        AddDateToText = ivelabel.AddDate; //do it by UI
    }

    public bool EqualIveLabelCategory(IveLabelCategory ilc)
    {
        // OriginOffset is compared with the incoming Point1Offset after rounding to 2 decimals on
        // one side and 3 on the other.
        if (Header != ilc.Header ||
            !Utils.Vector3Equals(Utils.Round(OriginOffset, 2), Utils.Round(ilc.Point1Offset, 3)) ||
            !Utils.Vector3Equals(Utils.Round(Point2Offset, 3), Utils.Round(ilc.Point2Offset, 3)) ||
            !Utils.Vector3Equals(Utils.Round(Point3Offset, 3), Utils.Round(ilc.Point3Offset, 3)) ||
            !Utils.Vector3Equals(Utils.Round(TextOffset, 3), Utils.Round(ilc.TextOffset, 3)))
            return false;

        return true;
    }

    /// <summary>
    /// Update Font of Labels and EditUI
    /// </summary>
    /// <param name="font"></param>
    public void UpdateFont(BelneTec.Font font) => Utils.TMPstyle(textMP, font);

    /// <summary>
    /// Show or hide element of Label, Element is defined by: Point1, Point2, Point3, Line1, Line2
    /// </summary>
    /// <param name="b"></param>
    public void ShowElement(bool[] b)
    {
        // Only b.Length elements are set, and a b longer than 5 throws.
        for (int i = 0; i < b.Length; i++)
            Elements[i].Show(b[i]);

        // Line1 links Point1 to Point2, so without it Point2 and the whole second segment are
        // hidden. Without Line2, Point3 is hidden.
        if (!Elements[3].Active())
        {
            Elements[1].Show(false);
            Elements[2].Show(false);
            Elements[4].Show(false);
        }
        if (!Elements[4].Active())
            Elements[2].Show(false);
    }

    public void HideText(bool mode = true) => textMP.enabled = !mode;

    /// <summary>
    /// Hides every element and the text, remembering their state for RestoreShow. A second call
    /// before RestoreShow would store the all-hidden state.
    /// </summary>
    public void StoreShow()
    {
        for (int i = 0; i < storedShowElement.Length; i++)
        {
            storedShowElement[i] = Elements[i].Active();
            Elements[i].Show(false);
        }
        storedShowText = textMP.enabled;
        textMP.enabled = false;
    }

    public void RestoreShow()
    {
        for (int i = 0; i < storedShowElement.Length; i++)
        {
            Elements[i].Show(storedShowElement[i]);
        }
        textMP.enabled = storedShowText;
    }

    public void TextColor(Color textColor, Color underlayColor = default)
    {
        // When no underlay is given (alpha 0), each channel is inverted from the text colour. For
        // example, a text of (0.8, 0.2, 0.6) gives an underlay of (0, 1, 0, 1).
        if (underlayColor.a == 0)
        {
            underlayColor.r = textColor.r > 0.5f ? 0 : 1;
            underlayColor.g = textColor.g > 0.5f ? 0 : 1;
            underlayColor.b = textColor.b > 0.5f ? 0 : 1;
            underlayColor.a = 1;
        }
        textMP.color = textColor;
        // This edits the font material instance of this text, not the shared asset.
        textMP.fontMaterial.SetColor("_UnderlayColor", underlayColor);
    }

    /// <summary>
    /// Set the offset of points defining labels
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="p3"></param>
    /// <returns></returns>
    public void SetPointOffset(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Point1Offset = p1;
        Point2Offset = p2;
        Point3Offset = p3;
    }

    /// <summary>
    /// Get the length of p2 and p3 offset for moving arround with gizmos
    /// </summary>
    /// <param name="l2"></param>
    /// <param name="l3"></param>
    public void GetOffsetLenght(out float l2, out float l3)
    {
        l2 = Point2Offset.magnitude;
        l3 = Point3Offset.magnitude;
    }

    /// <summary>
    /// Get the direction on each axis from the previous point, required by Gizmos
    /// </summary>
    /// <param name="d1"></param>
    /// <param name="d2"></param>
    /// <param name="d3"></param>
    public void GetOffsetDirection(out Vector3 d1, out Vector3 d2, out Vector3 d3)
    {
        // A zero offset gives a zero direction, which is replaced by the previous direction so
        // that gizmos always get an axis.
        d1 = Point1Offset.normalized;

        d2 = Point2Offset.normalized;
        if (d2 == Vector3.zero)
            d2 = d1;

        d3 = Point3Offset.normalized;
        if (d3 == Vector3.zero)
            d3 = d2;
    }

    /// <summary>
    /// Set Point element scaling, be aware that letter scale is calculate with localScale associated to a fixed coefficient 
    /// </summary>
    /// <param name="f"></param>
    public void PointScale(float f)
    {
        // Negative sizes are ignored, but zero is allowed, which is the collapsed state used by
        // animations.
        if (f < 0) return;
        Elements[0].t.localScale = f * Vector3.one;
        Elements[1].t.localScale = f * Vector3.one;
        Elements[2].t.localScale = f * Vector3.one;
        // Text scales at one tenth of the point scale. For example, a point size of 2 gives a
        // canvas scale of 0.2.
        canvas.localScale = 0.1f * f * Vector3.one;
    }

    /// <summary>
    /// Set line element thickness
    /// </summary>
    /// <param name="f"></param>
    public void LineScale(float f)
    {
        lineScale = f;
        // Only X and Z carry thickness, and Y is left for LineBetween to set as length.
        Elements[3].t.localScale = new Vector3(f, Elements[3].t.localScale.y, f);
        Elements[4].t.localScale = new Vector3(f, Elements[4].t.localScale.y, f);
    }

    /// <summary>
    /// Set point elements color
    /// </summary>
    /// <param name="color"></param>
    public void PointColor(Color color)
    {
        Elements[0].material.color = color;
        Elements[1].material.color = color;
        Elements[2].material.color = color;
    }

    /// <summary>
    /// Set line elements color
    /// </summary>
    /// <param name="color"></param>
    public void LineColor(Color color)
    {
        Elements[3].material.color = color;
        Elements[4].material.color = color;
    }

    /// <summary>
    /// Create a line between p1 and p2 with scale that match LineScale value
    /// </summary>
    /// <param name="l"></param>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    private void LineBetween(Transform l, Vector3 p1, Vector3 p2)
    {
        // Coincident points collapse the line to zero scale. Without this, the direction below
        // would normalise a zero vector.
        float lenght = Vector3.Distance(p1, p2);
        if (lenght == 0)
        {
            l.localScale = Vector3.zero;
            return;
        }

        //be aware, I have invert y scale calc 
        if (transform.parent && transform.parent.parent)
            l.localScale = new Vector3(lineScale, lenght / 2 * (1f / transform.parent.parent.localScale.y), lineScale); //try to compensate possible scale of parents
        else
            l.localScale = new Vector3(lineScale, lenght / 2, lineScale);
        // The line is placed at the midpoint with its up axis along the segment. This assumes a
        // mesh two units tall, so a Y scale of length/2 spans it.
        Vector3 diff = p1 - p2;
        l.position = p2 + diff / 2; ;
        l.up = diff.normalized;
    }

    /// <summary>
    /// Draw the whole Labels based on their value
    /// </summary>
    private void DrawElement()
    {
        // The root scale is forced back to one every frame, so any outside scaling of the label is
        // undone.
        transform.localScale = Vector3.one;
        if (Elements[3].Active())
            LineBetween(Elements[3].t, Elements[0].t.position, Elements[1].t.position);
        if (Elements[4].Active())
            LineBetween(Elements[4].t, Elements[1].t.position, Elements[2].t.position);

        // calculate TMP Position
        // set canvas position in the last visible point
        if (Elements[4].Active() || Elements[2].Active())
            canvas.localPosition = Elements[2].t.localPosition;
        else if (Elements[3].Active() || Elements[1].Active())
            canvas.localPosition = Elements[1].t.localPosition;
        else canvas.localPosition = Elements[0].t.localPosition;

        // apply TMP position offset
        canvas.localPosition += TextOffset;

        // Replaces the <?category> placeholder with the category name. WrapLabel applies only to
        // the prefix.
        string prefix = Prefix?.Replace("<?category>", Category);
        string interfix = Interfix?.Replace("<?category>", Category);
        string suffix = Suffix?.Replace("<?category>", Category);

        if (WrapLabel) prefix = prefix.Replace(" ", Environment.NewLine);

        textMP.text = prefix;
        // Dates and numbers always use Italian culture formatting, whatever the device locale.
        if (AddDateToText) textMP.text += Date.ToString(DateFormat, CultureInfo.CreateSpecificCulture("it-IT"));
        textMP.text += interfix;
        // Value wins over percentage when both flags are set. The percentage shown is
        // RoundedPercentage, using ValueFormat.
        if (AddValueToText) textMP.text += Value.ToString(ValueFormat, CultureInfo.CreateSpecificCulture("it-IT"));
        else if (AddPercentageToText) textMP.text += RoundedPercentage.ToString(ValueFormat, CultureInfo.CreateSpecificCulture("it-IT"));
        textMP.text += suffix;
    }
    //This function will tween label ( tmp and point ) from the last position, until origin.
    public IEnumerator Animation(float duration, int index, bool animationIn)
    {
        Animating = true;
        SetStoredPosition(index);

        stopAnimation = false;

        float StartTime = Time.time;
        float t = 0.0f;
        while (t < duration)
        {
            if (stopAnimation)
                yield break;

            // The ratio runs 0 to 1 for in and 1 to 0 for out. Point1 stays put while the later
            // offsets and the text scale towards it.
            float ratio = animationIn ? Mathf.Clamp01(t / duration) : Mathf.Clamp01(1 - (t / duration));
            AnimationStep(ratio);

            yield return null;
            t = Time.time - StartTime;
        }

        // last call to avoid out of time frames variation
        EndAnimation(animationIn ? 1 : 0);
    }

    public void AnimationStep(float ratio)
    {
        if (currentStoredPosition == null)
            return;

        PointScale(ratio * originalPointScale);
        Point1Offset = currentStoredPosition.Point1Offset;
        Point2Offset = ratio * currentStoredPosition.Point2Offset;
        // A ratio of 0 places Point2 and Point3 on Point1 and the text on the last point.
        Point3Offset = ratio * currentStoredPosition.Point3Offset; //set offset to the point of origin
        TextOffset = ratio * currentStoredPosition.TextOffset; //set offset to the point of origin
    }

    private void EndAnimation(int edge)
    {
        // The edge only takes effect if Animating is set, so this does nothing after a stop.
        edge = Mathf.Clamp(edge, 0, 1);
        if (Animating)
        {
            stopAnimation = true;
            AnimationStep(edge);
        }
        Animating = false;
    }

    /// <summary>
    /// Interrupts any running animation and shows the label fully expanded. It does not clear
    /// Animating.
    /// </summary>
    public void EndAnimation()
    {
        stopAnimation = true;
        AnimationStep(1);
    }

    public void SetStoredPosition(int index)
    {
        // Takes the first match, so duplicate indices added through AddPosition are never used. A
        // missing index gives null.
        currentStoredPosition = StoredPosition.Find(x => x.index == index);
    }

    public bool StoredPositionExist(int index) => StoredPosition.Find(x => x.index == index) != null;

    public void ClearPosition() => StoredPosition.Clear();

    /// <summary>
    /// Snapshot of the current layout under index, used as the expanded pose for animations.
    /// </summary>
    public void AddPosition(int index)
    {
        StorePosition storePos = new StorePosition()
        {
            TextOffset = TextOffset,
            Point1Offset = Point1Offset,
            Point2Offset = Point2Offset,
            Point3Offset = Point3Offset,
            index = index
        };

        StoredPosition.Add(storePos);
    }

    /// <summary>
    /// DrawLabel every frame
    /// </summary>
    void LateUpdate()
    {
        if (!Initialized) return;
        DrawElement();
    }

    #region Classes
    //this class define a single element of a chart label
    public class Element
    {
        public Transform t;
        public Material material;
        public Element(Transform t)
        {
            this.t = t;
            // In play mode this uses a per-object material copy, so colour changes stay on this
            // label. Outside play mode it uses the shared asset.
            material = Application.isPlaying ? t.GetComponent<MeshRenderer>().material : t.GetComponent<MeshRenderer>().sharedMaterial;
        }
        public bool Active() => t.gameObject.activeSelf;
        public void Show(bool mode) => t.gameObject.SetActive(mode);
        public bool Exist() => t != null;
    }

    public class StorePosition
    {
        public Vector3 TextOffset = Vector3.zero;
        public Vector3 Point1Offset = Vector3.zero;
        public Vector3 Point2Offset = Vector3.zero;
        public Vector3 Point3Offset = Vector3.zero;
        public int index;
    }
    #endregion
}
