// Stand-in for Unity's UI Toolkit Foldout (UnityEngine.UIElements): a toggle that shows or hides its content.
namespace UnityEngine.UIElements
{
    public class Foldout : VisualElement, INotifyValueChanged<bool>
    {
        public static readonly string ussClassName = "unity-foldout";
        readonly Toggle toggle = new Toggle { name = "unity-foldout-toggle" };
        readonly VisualElement content = new VisualElement { name = "unity-content" };

        public Foldout()
        {
            AddToClassList(ussClassName);
            hierarchy.Add(toggle);
            hierarchy.Add(content);
            toggle.SetValueWithoutNotify(true);
            toggle.RegisterValueChangedCallback(evt =>
            {
                if (evt.target != toggle) return;
                content.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            });
        }

        public override VisualElement contentContainer => content;
        public string text { get => toggle.text; set => toggle.text = value; }

        public bool value
        {
            get => toggle.value;
            // The change event targets the toggle, not the Foldout as in Unity. Off a panel no
            // event is sent, so the content display stays unchanged.
            set => toggle.value = value;
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            toggle.SetValueWithoutNotify(newValue);
            content.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }

        internal override string Describe() => text + (value ? " (open)" : " (closed)");
    }
}
