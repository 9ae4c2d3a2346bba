// Stand-in for TextMeshPro's TMPro.FontStyles: the style flags a TMP text can combine.
namespace TMPro
{
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32
    }
}
