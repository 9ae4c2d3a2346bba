/*
 * Turns a UI Toolkit button into a two-state toggle whose state is shown by swapping between an
 * active and a disabled USS class; clicks flip the state when the button is clickable, and
 * SetStatus sets it from code.
 */
using UnityEngine.UIElements;

public class ButtonWithStatusController
{
    #region Fields

    private readonly Button button;

    private readonly string disableUssTag;

    private readonly string activeUssTag;

    #endregion

    #region Properties

    public bool IsSelected { get; private set; }

    #endregion

    #region Methods

    public ButtonWithStatusController(Button button, string disableUssTag, string activeUssTag, bool clickable = true)
    {
        this.button = button;
        this.disableUssTag = disableUssTag;
        this.activeUssTag = activeUssTag;

        if(clickable)
            button.RegisterCallback<ClickEvent>(_ => { ChangeStatus(); });
    }

    public void SetStatus(bool status)
    {
        IsSelected = status;
        ChangeTag ( IsSelected );
    }
    
    private void ChangeStatus()
    {
        IsSelected = !IsSelected;
        ChangeTag ( IsSelected );
    }

    /// <summary>
    /// Removes the class of the other state and adds the class of this one: with condition true,
    /// disableUssTag is removed and activeUssTag is added.
    /// </summary>
    private void ChangeTag(bool condition)
    {
        button.RemoveFromClassList ( condition ? disableUssTag : activeUssTag );
        button.AddToClassList ( condition ? activeUssTag : disableUssTag );
    }

    #endregion
}
