// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI: a TMP text inside a uGUI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
