// Stand-in for Unity UI Extensions' colour picker (ColorPickerControl): the picked colour and its change event.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions.ColorPicker
{
    public class ColorPickerControl : MonoBehaviour
    {
        public UnityEvent<Color> onValueChanged = new UnityEvent<Color>();
    }
}
