// Stand-in for the Game.UI tooltip elements (UI Toolkit): a tooltip label and the manipulator that shows it on hover.
using UnityEngine.UIElements;

namespace Game.UI
{
    /// <summary>A label that stays hidden until a TooltipManipulator shows the hovered element's tooltip text.</summary>
    public class Tooltip : Label
    {
        public Tooltip()
        {
            pickingMode = PickingMode.Ignore;
            style.display = DisplayStyle.None;
        }

        public void Show(string tip)
        {
            text = tip;
            style.display = string.IsNullOrEmpty(tip) ? DisplayStyle.None : DisplayStyle.Flex;
        }

        public void Hide() => style.display = DisplayStyle.None;
    }

    /// <summary>Shows the target's `tooltip` text in the given Tooltip while the mouse is over the target.</summary>
    public class TooltipManipulator : Manipulator
    {
        readonly Tooltip tooltip;

        public TooltipManipulator(Tooltip tooltip)
        {
            this.tooltip = tooltip;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseEnterEvent>(OnEnter);
            target.RegisterCallback<MouseLeaveEvent>(OnLeave);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseEnterEvent>(OnEnter);
            target.UnregisterCallback<MouseLeaveEvent>(OnLeave);
        }

        void OnEnter(MouseEnterEvent e) => tooltip?.Show(target.tooltip);

        void OnLeave(MouseLeaveEvent e) => tooltip?.Hide();
    }
}
