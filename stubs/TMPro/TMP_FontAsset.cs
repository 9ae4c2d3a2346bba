// Stand-in for TextMeshPro's TMPro.TMP_FontAsset: a TMP font (no glyph data is held).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }
}
