/*
 * Keeps axis appearance settings for a chart and pushes them onto the ChartAndGraph HorizontalAxis
 * and VerticalAxis components found on Prefab. Each setting exists twice: the public Current and
 * CommonAxis objects, which anyone may edit, and protected Last copies that record what was last
 * applied. Every setter writes the value into both copies and, when the component exists, into the
 * component. Once InitDataChart has run, Update compares the two copies each frame, reapplies
 * whatever differs and fires OnRedraw. It also keeps the transform's scale uniform and positive.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ChartAndGraph;


public class IVE_AnyChart : MonoBehaviour
{
    public ItemLabels itemLabels;

	/// <summary>
	/// Settings shared by both axes: label text and shadow colours, line colour and mark thickness.
	/// </summary>
	public BelneTec.CommonAxis      CommonAxis      = new BelneTec.CommonAxis();
	public BelneTec.Axis            VerticalCurrent   = new BelneTec.Axis();
	public BelneTec.Axis            HorizontalCurrent = new BelneTec.Axis();
	/// <summary>
	/// Last-applied copies; Changes treats any field that differs from its Current counterpart as
	/// an edit to apply.
	/// </summary>
	protected BelneTec.CommonAxis   commonLast        = new BelneTec.CommonAxis();
	protected BelneTec.Axis         verticalLast        = new BelneTec.Axis();
	protected BelneTec.Axis         horizontalLast      = new BelneTec.Axis();
	/// <summary>
	/// Scale seen on the previous check; ScaleValidate compares against it to find which component
	/// was edited.
	/// </summary>
	protected Vector3  originalScale = Vector3.one;
    
	/// <summary>
	/// Must be assigned before InitDataChart, which reads both axis components from it; nothing
	/// here assigns it.
	/// </summary>
	protected Transform         Prefab;
    protected VerticalAxis      VerticalAxis;
    protected HorizontalAxis    HorizontalAxis;
    /// <summary>
    /// Stays false until InitDataChart, so Update does nothing before then.
    /// </summary>
    protected bool              Initialized;
   
    /// <summary>
    /// Raised only when Update finds edits made directly to the Current fields. Setter calls update
    /// the Last copies too, so they raise nothing.
    /// </summary>
    [HideInInspector]
    public UnityEvent           OnRedraw = new UnityEvent();
    
    
    /// <summary>
    /// Writes each default into both the Current and the Last copy, so Changes sees no difference
    /// and does not reapply them. Also records the starting scale for ScaleValidate.
    /// </summary>
    public void Init()
    {
        originalScale = transform.localScale;
        // The chained assignment writes one value into both copies in a single statement; every
        // setter below uses the same form.
        VerticalCurrent.MarkLength = verticalLast.MarkLength     = -0.2f;
        HorizontalCurrent.MarkLength = horizontalLast.MarkLength = 0.0f;
        VerticalCurrent.FontSize = verticalLast.FontSize = 22;
        HorizontalCurrent.FontSize = horizontalLast.FontSize = 24;
    }
    
    /// <summary>
    /// vUPD sets the vertical main division spacing in data units. The Reset call pushes all stored
    /// settings onto the newly found components before Initialized lets Update start polling.
    /// </summary>
    public void InitDataChart(float vUPD)
    {
        HorizontalAxis = Prefab.GetComponent<HorizontalAxis>();
        VerticalAxis   = Prefab.GetComponent<VerticalAxis  >();
        
        // Only the vertical axis gets a fixed division size; the horizontal axis keeps whatever
        // its component already has.
        if (VerticalAxis)
        {
            VerticalAxis.MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.DataUnits;
            VerticalAxis.MainDivisions.UnitsPerDivision = vUPD;     // 2, 5, 10, 20, 50 ...
        }
        Reset();
        Initialized = true;
    }
    
    /// <summary>
    /// Both colours go to the shared text prefab of each axis's main divisions. Redraw then
    /// reapplies the font sizes.
    /// </summary>
    public void SetAxisLabelsColors(Color textColor, Color shadowColor)
    {
        CommonAxis.TextColor = commonLast.TextColor = textColor;
        CommonAxis.ShadowColor = commonLast.ShadowColor = shadowColor;
        if (VerticalAxis)
        {
            VerticalAxis.MainDivisions.TextPrefab.GetComponent<Text>().color = textColor;
            VerticalAxis.MainDivisions.TextPrefab.GetComponent<Shadow>().effectColor = shadowColor;
        }
        if (HorizontalAxis)
        {
            HorizontalAxis.MainDivisions.TextPrefab.GetComponent<Text>().color = textColor;
            HorizontalAxis.MainDivisions.TextPrefab.GetComponent<Shadow>().effectColor = shadowColor;
        }
		Redraw();
    }
    
    public void SetAxisLineColor(Color color)
    {
        CommonAxis.LineColor = commonLast.LineColor = color;
        
        if (VerticalAxis)
        {
            VerticalAxis.MainDivisions.Material.color = color;
        }
        if (HorizontalAxis)
        {
            HorizontalAxis.MainDivisions.Material.color = color;
        }
		Redraw();
    }
    
    /// <summary>
    /// Unlike the colour setters, this does not call Redraw.
    /// </summary>
    public void AxisMarkThickness(float value)
    {
        CommonAxis.MarkThickness = commonLast.MarkThickness = value;
        if (VerticalAxis)
        {
            VerticalAxis.MainDivisions.MarkThickness = value;
        }
        if (HorizontalAxis)
        {
            HorizontalAxis.MainDivisions.MarkThickness = value;
        }
    }
    
    /// <summary>
    /// T selects the axis and must be VerticalAxis or HorizontalAxis; any other type changes
    /// nothing. Every generic setter below follows the same rule.
    /// </summary>
    public void SetAxisFontSize<T>(int size)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.FontSize = verticalLast.FontSize = size;
            // The bool test uses Unity's object check, so a destroyed component counts as missing
            // and only the stored values change.
            if (VerticalAxis)  VerticalAxis.MainDivisions.FontSize = size;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.FontSize = horizontalLast.FontSize = size;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.FontSize = size;
        }
    }
    
    /// <summary>
    /// Enables or disables the axis component itself. The Show value is kept, so Reset and Changes
    /// can reapply it later.
    /// </summary>
    public void ShowAxis<T>(bool mode)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.Show = verticalLast.Show = mode;
            if (VerticalAxis) VerticalAxis.enabled = mode;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.Show = horizontalLast.Show = mode;
            if (HorizontalAxis) HorizontalAxis.enabled = mode;
        }
    }
    
    public void AxisWithEdges<T>(bool mode)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.WithEdges = verticalLast.WithEdges = mode;
            if (VerticalAxis) VerticalAxis.WithEdges = mode;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.WithEdges = horizontalLast.WithEdges = mode;
            if (HorizontalAxis) HorizontalAxis.WithEdges = mode;
        }
    }
    
    public void AxisMarkLength<T>(float value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.MarkLength = verticalLast.MarkLength = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.MarkLength = new AutoFloat(false, value);
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.MarkLength = horizontalLast.MarkLength = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.MarkLength = new AutoFloat(false, value);
        }
    }
    
    public void AxisTextPrefix<T>(string value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.TextPrefix = verticalLast.TextPrefix = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.TextPrefix = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.TextPrefix = horizontalLast.TextPrefix = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.TextPrefix = value;
        }
    }
    
    public void AxisTextSuffix<T>(string value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.TextSuffix = verticalLast.TextSuffix = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.TextSuffix = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.TextSuffix = horizontalLast.TextSuffix = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.TextSuffix = value;
        }
    }
    
    public void AxisFractionDigits<T>(int value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.FractionDigits = verticalLast.FractionDigits = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.FractionDigits = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.FractionDigits = horizontalLast.FractionDigits = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.FractionDigits = value;
        }
    }
    
    /// <summary>
    /// Has the same effect as SetAxisFontSize.
    /// </summary>
    public void FontSize<T>(int value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.FontSize = verticalLast.FontSize = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.FontSize = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.FontSize = horizontalLast.FontSize = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.FontSize = value;
        }
    }
    
    public void AxisTextDepth<T>(float value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.TextDepth = verticalLast.TextDepth = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.TextDepth = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.TextDepth = horizontalLast.TextDepth = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.TextDepth = value;
        }
    }
    
    public void AxisTextSeperation<T>(float value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.TextSeperation = verticalLast.TextSeperation = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.TextSeperation = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.TextSeperation = horizontalLast.TextSeperation = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.TextSeperation = value;
        }
    }
    
    public void AxisAlignment<T>(ChartDivisionAligment value)
    {
        if (typeof(T) == typeof(VerticalAxis))
        {
            VerticalCurrent.Alignment = verticalLast.Alignment = value;
            if (VerticalAxis) VerticalAxis.MainDivisions.Alignment = value;
        }
        else
        if (typeof(T) == typeof(HorizontalAxis))
        {
            HorizontalCurrent.Alignment = horizontalLast.Alignment = value;
            if (HorizontalAxis) HorizontalAxis.MainDivisions.Alignment = value;
        }
    }
    
	/// <summary>
	/// Reapplies only the font sizes from the Current copies and leaves every other setting as it
	/// is.
	/// </summary>
	public void Redraw()
	{
		if (HorizontalAxis)     HorizontalAxis.MainDivisions.FontSize = HorizontalCurrent.FontSize;
		if (VerticalAxis)          VerticalAxis.MainDivisions.FontSize = VerticalCurrent.FontSize;
	}

	/// <summary>
	/// Runs on every enable. While the axis fields are still null, it only copies the Current
	/// values into the Last copies.
	/// </summary>
	void OnEnable()
	{
		Reset();
	}

	/// <summary>
	/// Reapplies every stored setting in one pass and leaves the Last copies equal to Current. The
	/// two colour calls each end with Redraw.
	/// </summary>
	public void Reset()
	{
	    SetAxisLabelsColors(CommonAxis.TextColor, CommonAxis.ShadowColor);
	    SetAxisLineColor(CommonAxis.LineColor);
        SetAxisFontSize<HorizontalAxis>(HorizontalCurrent.FontSize);
	    SetAxisFontSize<VerticalAxis>(VerticalCurrent.FontSize);
        ShowAxis<HorizontalAxis>(HorizontalCurrent.Show);
        ShowAxis<VerticalAxis>(VerticalCurrent.Show);
        AxisWithEdges<HorizontalAxis>(HorizontalCurrent.WithEdges);
        AxisWithEdges<VerticalAxis>(VerticalCurrent.WithEdges);
	    AxisMarkThickness(CommonAxis.MarkThickness);
        AxisMarkLength<HorizontalAxis>(HorizontalCurrent.MarkLength);
        AxisMarkLength<VerticalAxis>(VerticalCurrent.MarkLength);
        AxisTextPrefix<HorizontalAxis>(HorizontalCurrent.TextPrefix);
        AxisTextPrefix<VerticalAxis>(VerticalCurrent.TextPrefix);
        AxisTextSuffix<HorizontalAxis>(HorizontalCurrent.TextSuffix);
        AxisTextSuffix<VerticalAxis>(VerticalCurrent.TextSuffix);
        AxisFractionDigits<HorizontalAxis>(HorizontalCurrent.FractionDigits);
        AxisFractionDigits<VerticalAxis>(VerticalCurrent.FractionDigits);
        AxisTextDepth<HorizontalAxis>(HorizontalCurrent.TextDepth);
        AxisTextDepth<VerticalAxis>(VerticalCurrent.TextDepth);
        AxisTextSeperation<HorizontalAxis>(HorizontalCurrent.TextSeperation);
        AxisTextSeperation<VerticalAxis>(VerticalCurrent.TextSeperation);
        AxisAlignment<HorizontalAxis>(HorizontalCurrent.Alignment);
        AxisAlignment<VerticalAxis>(VerticalCurrent.Alignment);
	}

	/// <summary>
	/// Each setter it calls copies Current into Last, so an edit is applied once and later frames
	/// report no change. Returns true if at least one setting differed.
	/// </summary>
	protected virtual bool Changes()
	{
		bool change = false;

		// Common axis
		if (commonLast.TextColor   != CommonAxis.TextColor ||
			commonLast.ShadowColor != CommonAxis.ShadowColor)
		{
		    SetAxisLabelsColors(CommonAxis.TextColor, CommonAxis.ShadowColor);
			change = true;
		}
		if (commonLast.LineColor != CommonAxis.LineColor)
		{
		    SetAxisLineColor(CommonAxis.LineColor);
			change = true;
		}

		// Font size, visibility, edges and the text settings are compared separately for each
		// axis, so an edit to one axis leaves the other axis's component untouched.
		if (horizontalLast.FontSize != HorizontalCurrent.FontSize)
		{
			SetAxisFontSize<HorizontalAxis>(HorizontalCurrent.FontSize);
			change = true;
		}
		if (verticalLast.FontSize != VerticalCurrent.FontSize)
		{
			SetAxisFontSize<VerticalAxis>(VerticalCurrent.FontSize);
			change = true;
		}
		
		if (horizontalLast.Show != HorizontalCurrent.Show)
		{
			ShowAxis<HorizontalAxis>(HorizontalCurrent.Show);
			change = true;
		}
		if (verticalLast.Show != VerticalCurrent.Show)
		{
			ShowAxis<VerticalAxis>(VerticalCurrent.Show);
			change = true;
		}
		
		if (horizontalLast.WithEdges != HorizontalCurrent.WithEdges)
		{
		    AxisWithEdges<HorizontalAxis>(HorizontalCurrent.WithEdges);
			change = true;
		}
		if (verticalLast.WithEdges != VerticalCurrent.WithEdges)
		{
		    AxisWithEdges<VerticalAxis>(VerticalCurrent.WithEdges);
			change = true;
		}

		if (commonLast.MarkThickness != CommonAxis.MarkThickness)
		{
		    AxisMarkThickness(CommonAxis.MarkThickness);
			change = true;
		}
		if (horizontalLast.MarkLength != HorizontalCurrent.MarkLength)
		{
		    AxisMarkLength<HorizontalAxis>(HorizontalCurrent.MarkLength);
			change = true;
		}
		if (verticalLast.MarkLength != VerticalCurrent.MarkLength)
		{
		    AxisMarkLength<VerticalAxis>(VerticalCurrent.MarkLength);
			change = true;
		}
		
		if (horizontalLast.TextPrefix != HorizontalCurrent.TextPrefix)
		{
		    AxisTextPrefix<HorizontalAxis>(HorizontalCurrent.TextPrefix);
			change = true;
		}
		if (verticalLast.TextPrefix != VerticalCurrent.TextPrefix)
		{
		    AxisTextPrefix<VerticalAxis>(VerticalCurrent.TextPrefix);
			change = true;
		}
		
		if (horizontalLast.TextSuffix != HorizontalCurrent.TextSuffix)
		{
		    AxisTextSuffix<HorizontalAxis>(HorizontalCurrent.TextSuffix);
			change = true;
		}
		if (verticalLast.TextSuffix != VerticalCurrent.TextSuffix)
		{
		    AxisTextSuffix<VerticalAxis>(VerticalCurrent.TextSuffix);
			change = true;
		}
		
		if (horizontalLast.FractionDigits != HorizontalCurrent.FractionDigits)
		{
		    AxisFractionDigits<HorizontalAxis>(HorizontalCurrent.FractionDigits);
			change = true;
		}
		if (verticalLast.FractionDigits != VerticalCurrent.FractionDigits)
		{
		    AxisFractionDigits<VerticalAxis>(VerticalCurrent.FractionDigits);
			change = true;
		}

		if (horizontalLast.TextDepth != HorizontalCurrent.TextDepth)
		{
		    AxisTextDepth<HorizontalAxis>(HorizontalCurrent.TextDepth);
			change = true;
		}
		if (verticalLast.TextDepth != VerticalCurrent.TextDepth)
		{
		    AxisTextDepth<VerticalAxis>(VerticalCurrent.TextDepth);
			change = true;
		}

		if (horizontalLast.TextSeperation != HorizontalCurrent.TextSeperation)
		{
		    AxisTextSeperation<HorizontalAxis>(HorizontalCurrent.TextSeperation);
			change = true;
		}
		if (verticalLast.TextSeperation != VerticalCurrent.TextSeperation)
		{
		    AxisTextSeperation<VerticalAxis>(VerticalCurrent.TextSeperation);
			change = true;
		}

		if (horizontalLast.Alignment != HorizontalCurrent.Alignment)
		{
		    AxisAlignment<HorizontalAxis>(HorizontalCurrent.Alignment);
			change = true;
		}
		if (verticalLast.Alignment != VerticalCurrent.Alignment)
		{
		    AxisAlignment<VerticalAxis>(VerticalCurrent.Alignment);
			change = true;
		}
		return change;
   }

    /// <summary>
    /// Keeps the scale uniform and positive, using originalScale as the last accepted value.
    /// </summary>
    void ScaleValidate()
    {
        // Scale: Avoid changes producing too small or negative scale or non-uniform scale
        if (transform.localScale == originalScale)
        {
            return;
        }
        // Any zero or negative component collapses the scale to a uniform 0.00001.
        if (transform.localScale.x <= 0 || transform.localScale.y <= 0 || transform.localScale.z <= 0)
        {
            transform.localScale = originalScale = Vector3.one * 0.00001f;
            return;
        }

        // The first edited component, checked x then y then z, becomes the uniform scale: from
        // (1,1,1), an edit to (1,3,1) gives (3,3,3).
        if (transform.localScale.x != originalScale.x)
        {
            transform.localScale = Vector3.one * transform.localScale.x;
        }
        else if (transform.localScale.y != originalScale.y)
        {
            transform.localScale = Vector3.one * transform.localScale.y;
        }
        else
        {
            transform.localScale = Vector3.one * transform.localScale.z;
        }
        // Storing the result makes the next call return early until the scale is edited again.
        originalScale = transform.localScale;
    }
	
	/// <summary>
	/// Does nothing until initialised, then checks the scale before the settings. It is virtual, so
	/// subclasses can extend it.
	/// </summary>
	protected virtual void Update()
	{
		if (!Initialized)
		{
			return;
		}
		ScaleValidate();
		// OnRedraw fires at most once per frame, however many settings changed.
		if (Changes())
		{
			OnRedraw.Invoke();
		}
	}
}
