// Stand-in for Unity's loading of UI Toolkit assets and its panel updates: registers the .uxml/.uss loaders, the UI system and the per-frame layout report.
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine.UIElements
{
    internal static class UIElementsModule
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Resources.AddLoader(".uxml", (file, type) => VisualTreeAsset.LoadFromFile(file));
            Resources.AddLoader(".uss", (file, type) => StyleSheet.LoadFromFile(file));
            UISystems.Register(new UIToolkitSystem(), 0);
            Runtime.AfterFrame += UIToolkitSystem.ReportGeometry;
        }
    }
}
