/*
 * Keeps an Image's color in step with a ColorPickerControl's chosen color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions.ColorPicker
{
    [RequireComponent(typeof(Image))]
    public class ColorImage : MonoBehaviour
    {
        public ColorPickerControl picker;
        private Image           image;

        private void Awake()
        {
            image = GetComponent<Image>();
            // picker must be assigned before Awake; OnDestroy removes the listener so no callbacks
            // reach a destroyed component.
            picker.onValueChanged.AddListener(ColorChanged);
        }

        private void OnDestroy()
        {
            picker.onValueChanged.RemoveListener(ColorChanged);
        }

        private void ColorChanged(Color newColor)
        {
            image.color = newColor;
        }
    }
}
