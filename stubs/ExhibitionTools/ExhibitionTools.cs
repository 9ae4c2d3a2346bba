// Stand-in for ExhibitionTools: the project only imports the namespace (FitOutViewEditController.cs).
namespace ExhibitionTools
{
    internal static class ImportedOnly { }
}
