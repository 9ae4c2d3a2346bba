/*
 * Window controller named "Test" with no document, no window controller and an empty Initialize.
 */
using UnityEngine.UIElements;
public class TestController : UIBaseController<UI_Window>
{
    public override string Name => "Test";
    public override UIDocument Document => null;

    public override WindowController WindowController => null;

    public override void Initialize(UI_Window data)
    {

    }
}
