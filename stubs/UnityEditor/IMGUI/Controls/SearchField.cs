// Stand-in for Unity's UnityEditor.IMGUI.Controls.SearchField: a text field named "Search"; the up or down arrow
// pressed while it has focus raises downOrUpArrowKeyPressed.
using UnityEngine;
using UnityStandIn;

namespace UnityEditor.IMGUI.Controls
{
    public class SearchField
    {
        public delegate void SearchFieldCallback();
        public event SearchFieldCallback downOrUpArrowKeyPressed;

        const string Name = "Search";

        public string OnGUI(Rect rect, string text)
        {
            var e = Event.current;
            if (e != null && e.type == EventType.KeyDown && (e.keyCode == KeyCode.UpArrow || e.keyCode == KeyCode.DownArrow)
                && GUIRecorder.FocusedName == Name && downOrUpArrowKeyPressed != null)
            {
                downOrUpArrowKeyPressed();
                e.Use();
            }
            GUIRecorder.SetNextControlName(Name);
            return GUIRecorder.Text("SearchField", null, text);
        }
    }
}
