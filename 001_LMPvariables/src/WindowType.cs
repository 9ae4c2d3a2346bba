/// <summary>
/// Kinds of dialog that WindowManager.AttivaMessaggio shows: an information box, a yes/no request, a list to
/// pick from, a text prompt.
/// </summary>
public enum WindowType
{
    Informazione,
    Richiesta,
    Lista,
    Prompt
}

/// <summary>
/// The button that closed a WindowManager dialog, passed to its CloseCallback.
/// </summary>
public enum WindowButton
{
    Chiudi,
    Si,
    No,
    Add,
    Select,
    Remove
}
