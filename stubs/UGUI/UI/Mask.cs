// Stand-in for Unity's UnityEngine.UI.Mask: clips children to its graphic (nothing is drawn, the flag is held).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }
}
