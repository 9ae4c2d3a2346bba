// Stand-in for TextMeshPro's TMPro.TextMeshPro: a TMP text placed in the 3D world.
namespace TMPro
{
    public class TextMeshPro : TMP_Text { }
}
