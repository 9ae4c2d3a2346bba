/// <summary>
/// The scene menu, which the voice commands bring up after a scene change (IVE_Grammar.EnableMenu).
/// </summary>
public class MenuScene : IVE_Menu
{
}
