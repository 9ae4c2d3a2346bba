/// <summary>
/// The view menu, which the voice commands bring up after a view change (IVE_Grammar.EnableMenu).
/// </summary>
public class MenuView : IVE_Menu
{
}
