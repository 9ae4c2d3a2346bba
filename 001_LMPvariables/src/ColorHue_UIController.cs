/*
 * Paints a 100×200 texture once, at construction, and sets it as the element's background; each
 * row gets one hue computed from its y, so the hue changes only from top to bottom.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Constant;

class ColorHue_UIController
{
	public ColorHue_UIController(ref VisualElement colorHue)
	{
		_colorHue = colorHue;
		CreateTexture();
	}

	void CreateTexture()
	{
		var textureSize = new Vector2(100, 200);
		var colorTex = new Texture2D((int)textureSize.x, (int)textureSize.y);

		for (int y = 0; y < colorTex.height; y++)
		{
			float yc = Constant.Custom.ConverterToZeroOne((int)textureSize.y, 0, y);
			for (int x = 0; x < colorTex.width; x++)
			{
				Color color = Color.HSVToRGB(yc, 1, 1);

				colorTex.SetPixel(x, y, color);
			}
		}
		colorTex.Apply();
		_colorHue.style.backgroundImage = colorTex;
	}

	VisualElement _colorHue;
};
