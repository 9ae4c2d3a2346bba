// Stand-in for KlakNDI (Klak.Ndi): NDI sources as the start configures them (none by default), and the receiver.
using System.Collections.Generic;
using UnityEngine;

namespace Klak.Ndi
{
    public static class NdiFinder
    {
        /// <summary>The NDI sources on the network; the start may add some.</summary>
        public static readonly List<string> Sources = new List<string>();
        // A new stage starts with no source, as the microphone stand-in starts with no device.
        static NdiFinder() => UnityStandIn.Runtime.OnReset += Sources.Clear;

        public static IEnumerable<string> sourceNames => Sources;
    }

    /// <summary>Receives the named source (holds the name; no pictures).</summary>
    public class NdiReceiver : MonoBehaviour
    {
        public string ndiName;
    }
}
