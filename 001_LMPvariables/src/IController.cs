/// <summary>
/// A UI Toolkit window that UIManager registers by type and by Name, shows, hides and stacks.
/// </summary>
public interface IController
{
    string Name { get; }
    WindowController WindowController { get; }
    void Show();
    void Hide();
    void SetSort(int order);
    void ResetMouseOver();
}
