// The `licence` scene: the licence gate (ElraNex/UserLicenseCheck on `License_Checker`).
namespace IveStart
{
    public static partial class Scenes
    {
        private static void Licence()
        {
        }
    }
}
