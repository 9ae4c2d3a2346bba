// Stand-in plumbing (no Unity counterpart): what a uGUI or TMPro component shows to the start's `show`, and how it takes `type`/`choose`.
namespace UnityStandIn.UI
{
    public interface IShownControl
    {
        // One line: control type and its text or value.
        string Shown { get; }

        // The user types the whole text into the control; false if it takes no text.
        bool Type(string text) => false;

        // The user picks a value (an option's text or index, on/off); false if it takes none.
        bool Choose(string value) => false;
    }
}
