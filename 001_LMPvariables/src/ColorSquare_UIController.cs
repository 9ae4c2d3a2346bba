/*
 * Keeps a saturation/value square in step with a hue slider and turns pointer drags into colors.
 * The slider's ValueChangedEvent stores the hue and refills the square's texture, where x picks
 * saturation and y picks value. Presses and drags move and clamp the pointer, read the color under
 * its center with the same pixel formula, and raise OnColorChanged. CoordinateFromColor goes the
 * other way and places the pointer for a given color. Dispose unhooks the slider and mouse
 * callbacks.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using Constant;

class ColorSquare_UIController : System.IDisposable
{
	/// <summary>
	/// The texture is allocated once here and refilled in place on each hue change. The first
	/// CreateTexture call raises OnColorChanged before anyone can have subscribed, so its only
	/// effect is a texture for hue 0.
	/// </summary>
	public ColorSquare_UIController(ref VisualElement colorSquare_Center, ref VisualElement colorSquare_Box, ref VisualElement colorSquare, ref VisualElement colorSquarePointer, ref VisualElement colorSquarePointer_Icon, ref Slider_UIController slider)
	{
		this._colorSquare_Box = colorSquare_Box;
		this._colorSquare = colorSquare;
		this._colorSquarePointer = colorSquarePointer;
		this._colorSquarePointer_Icon = colorSquarePointer_Icon;
		this._colorSquare_Center = colorSquare_Center;
		this._slider = slider;
		_squareTexture = new Texture2D(205, 202);
		_slider.ValueChangedEvent += CreateTextureAsync;
		_colorSquare.RegisterCallback<MouseDownEvent>(OnMouseDown);
		_colorSquare.RegisterCallback<MouseMoveEvent>(OnMouseMove);
		_colorSquare.RegisterCallback<MouseUpEvent>(OnMouseUpEvent);

		CreateTexture(0, false);
	}

	void OnMouseDown(MouseDownEvent evt)
	{
		// A second press during a drag is swallowed, so capture and state are not taken again.
		if (isClicked)
		{
			evt.StopImmediatePropagation();
			return;
		}
		isClicked = true;

		MouseCaptureController.CaptureMouse(_colorSquare);

		// Bounds are computed on the first press, when layout sizes are resolved; both being zero
		// marks them as not yet computed. They keep the translation between -center.xMax and width
		// - center.xMax, e.g. width 200 and xMax 105 allow -105 to 95.
		if (this.maxContainer == Vector2.zero && this.minContainer == Vector2.zero)
		{
			this.maxContainer = new Vector2(_colorSquare.layout.width - this._colorSquare_Center.layout.xMax, _colorSquare.layout.height - this._colorSquare_Center.layout.yMax);
			this.minContainer = new Vector2(-this._colorSquare_Center.layout.xMax, -this._colorSquare_Center.layout.yMax);
		}

		// Subtracting the pointer's own layout center puts its center under the cursor before
		// clamping.
		var colorSquareCenter = new Vector2(evt.localMousePosition.x - _colorSquarePointer.layout.center.x, evt.localMousePosition.y - _colorSquarePointer.layout.center.y);
		_colorSquarePointer.transform.position = colorSquareCenter;
		this._colorSquarePointer.transform.position
			= new Vector2(
				Constant.Custom.Clamp(minContainer.x, maxContainer.x, _colorSquarePointer.transform.position.x),
				Constant.Custom.Clamp(minContainer.y, maxContainer.y, _colorSquarePointer.transform.position.y));

		PointerCheckColor(this._colorSquarePointer.transform.position);
		ColorChanged(CalculateColor());
		evt.StopPropagation();
	}

	void OnMouseMove(MouseMoveEvent evt)
	{
		// Moves count only during a drag started here while this element still holds the capture.
		if (!isClicked || MouseCaptureController.HasMouseCapture(_colorSquare) == false)
		{
			evt.StopImmediatePropagation();
			return;
		}

		var colorSquareCenter = new Vector2(evt.localMousePosition.x - _colorSquarePointer.layout.center.x, evt.localMousePosition.y - _colorSquarePointer.layout.center.y);
		_colorSquarePointer.transform.position = colorSquareCenter;
		this._colorSquarePointer.transform.position
			= new Vector2(
				Constant.Custom.Clamp(minContainer.x, maxContainer.x, _colorSquarePointer.transform.position.x),
				Constant.Custom.Clamp(minContainer.y, maxContainer.y, _colorSquarePointer.transform.position.y));

		PointerCheckColor(this._colorSquarePointer.transform.position);
		ColorChanged(CalculateColor());
		evt.StopPropagation();
	}

	void OnMouseUpEvent(MouseUpEvent evt)
	{
		if (isClicked == false && MouseCaptureController.HasMouseCapture(_colorSquare) == false)
			return;

		isClicked = false;
		MouseCaptureController.ReleaseMouse(_colorSquare);
		evt.StopPropagation();
	}

		
	/// <summary>
	/// The icon tint is white once the translation passes 55 on either axis, black otherwise.
	/// </summary>
	void PointerCheckColor(Vector2 pos)
	{
		if (pos.x > 55f || pos.y > 55f)
		{
			_colorSquarePointer_Icon.style.unityBackgroundImageTintColor = Color.white;
			return;
		}
		_colorSquarePointer_Icon.style.unityBackgroundImageTintColor = Color.black;
	}

	Color CalculateColor()
	{
		// Adding the layout center back to the translation gives the pointer center in the
		// square's coordinates.
		var colorPosition = new Vector2(
									_colorSquarePointer.layout.center.x + _colorSquarePointer.transform.position.x,
									_colorSquarePointer.layout.center.y + _colorSquarePointer.transform.position.y);

		// Texture rows count up from the bottom while UI y counts down, so y is flipped: a center
		// at y 2 reads row 200 of the 202-row texture.
		var color = GetColorForSquareTexture(Mathf.RoundToInt(colorPosition.x),
									(_squareTexture.height) - Mathf.RoundToInt(colorPosition.y), new Vector2(_squareTexture.width, _squareTexture.height), true);
		return color;
	}

	void CreateTexture(float newHue, bool fromSlider = false)
	{
		Hue = newHue;
		Color color = new Color();
		var pixels = new Color[_squareTexture.width * _squareTexture.height];
		int index = 0;

		// Filling row by row from y 0 makes index equal y * width + x, the order SetPixels takes
		// for the full rectangle.
		for (int y = 0; y < _squareTexture.height; y++)
		{
			for (int x = 0; x < _squareTexture.width; x++)
			{
				color = GetColorForSquareTexture(x, y, new Vector2(_squareTexture.width, _squareTexture.height));
				pixels[index] = color;
				index++;
			}
		}
		_squareTexture.SetPixels(0, 0, _squareTexture.width, _squareTexture.height, pixels);
		_squareTexture.Apply();
		_colorSquare.style.backgroundImage = _squareTexture;
		ColorChanged(CalculateColor());
	}

	/// <summary>
	/// Hue must be stored before generation, since GetColorForSquareTexture reads it. The slider
	/// passes false for fromSlider, so each slider move also raises OnColorChanged with the color
	/// now under the pointer.
	/// </summary>
	public async void CreateTextureAsync(float newHue, bool fromSlider = false)
	{
		Hue = newHue;

		Color[] pixels = await GenerateColorSquareAsync();
		_squareTexture.SetPixels(0, 0, _squareTexture.width, _squareTexture.height, pixels);
		_squareTexture.Apply();
		_colorSquare.style.backgroundImage = _squareTexture;

		if (fromSlider == false)
			ColorChanged(CalculateColor());
	}

	/// <summary>
	/// Builds the whole array on the calling thread and returns an already completed task, so the
	/// await resumes at once.
	/// </summary>
	private Task<Color[]> GenerateColorSquareAsync()
	{
		Color color = new Color();
		var pixels = new Color[_squareTexture.width * _squareTexture.height];
		int index = 0;
		for (int y = 0; y < _squareTexture.height; y++)
		{
			for (int x = 0; x < _squareTexture.width; x++)
			{
				color = GetColorForSquareTexture(x, y, new Vector2(_squareTexture.width, _squareTexture.height));
				pixels[index] = color;
				index++;
			}
		}

		return Task.FromResult(pixels);
	}

	/// <summary>
	/// Saturation comes from x and value from y, with the stored Hue, so picking and texture
	/// filling share one formula.
	/// </summary>
	Color GetColorForSquareTexture(int x, int y, Vector2 size, bool isForPickTheColor = false)
	{
		var xc = Constant.Custom.ConverterToZeroOne(size.x - 1, 0, x);
		var yc = Constant.Custom.ConverterToZeroOne(size.y - 0, 0, y - 1);

		return Color.HSVToRGB(Hue, xc, yc);
	}


	public async Task<Task> AsyncCoordinateFromColor(Color color)
	{
		Color.RGBToHSV(color, out float h, out float s, out float v);

		float x = Constant.Custom.ConvertToAnotherRangeInt(oldMax: 1, oldMin: 0, newMax: _squareTexture.width, newMin: 0, value: s);
		float y = Constant.Custom.ConvertToAnotherRangeInt(oldMax: 1, oldMin: 0, newMax: 0, newMin: _squareTexture.height, value: v);
		var pos = new Vector2(x - colorSquarePointerCenter, y - colorSquarePointerCenter);

		_colorSquarePointer.transform.position = pos;
		PointerCheckColor(pos);
		return Task.CompletedTask;
	}

	public void CoordinateFromColor(Color color)
	{
		// Only saturation and value move the pointer; h is not used and no OnColorChanged is
		// raised. Value 1 gives y 0 and value 0 the texture height, then colorSquarePointerCenter
		// is subtracted on both axes.
		Color.RGBToHSV(color, out float h, out float s, out float v);

		float x = Constant.Custom.ConvertToAnotherRangeInt(oldMax: 1, oldMin: 0, newMax: _squareTexture.width, newMin: 0, value: s);
		float y = Constant.Custom.ConvertToAnotherRangeInt(oldMax: 1, oldMin: 0, newMax: 0, newMin: _squareTexture.height, value: v);
		var pos = new Vector2(x - colorSquarePointerCenter, y - colorSquarePointerCenter);
		_colorSquarePointer.transform.position = pos;
		PointerCheckColor(pos);
	}

	public void ColorChanged(Color color)
	{
		OnColorChanged?.Invoke(color, false, false);
	}
	
	public event System.Action<Color, bool, bool> OnColorChanged;

	public void Dispose()
	{
		// Detaches each handler the constructor attached, so the slider and element stop calling
		// into this object.
		_slider.ValueChangedEvent -= CreateTextureAsync;
		_colorSquare.UnregisterCallback<MouseDownEvent>(OnMouseDown);
		_colorSquare.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
		_colorSquare.UnregisterCallback<MouseUpEvent>(OnMouseUpEvent);
	}

	VisualElement _colorSquare_Box;
	VisualElement _colorSquare;
	VisualElement _colorSquarePointer;
	VisualElement _colorSquarePointer_Icon;
	VisualElement _colorSquare_Center;
	Slider_UIController _slider;
	Texture2D _squareTexture;
	float Hue;
	bool isClicked;
	Vector2 maxContainer = Vector2.zero;
	Vector2 minContainer = Vector2.zero;
	public float colorSquarePointerCenter = 5f;
};
