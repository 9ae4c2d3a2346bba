// The `lmp` scene: the licence-management admin panel (LMP_MainMenu.MainMenu and its panels).
namespace IveStart
{
    public static partial class Scenes
    {
        private static void Lmp()
        {
        }
    }
}
