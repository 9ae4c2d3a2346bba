/// <summary>
/// Marks the record that a dialog built by DialogBuilder hands back when it closes.
/// </summary>
public interface IDialogResponse
{
}
