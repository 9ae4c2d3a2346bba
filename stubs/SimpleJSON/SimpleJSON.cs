// Stand-in for SimpleJSON: the project only imports the namespace (BelneTec/Font.cs).
namespace SimpleJSON
{
    internal static class ImportedOnly { }
}
