/*
 * Wraps a single Button in a container and sets the button's name, text and ID from one string.
 * Clicks and mouse-enters raise events carrying that ID and this wrapper, which is the object
 * UI_MenuBar relays. A disabled button is greyed out and loses its click callback, but hovering
 * still raises OnMenuBarButtonEntered.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UIElements;

public class UI_MenuBarButton : VisualElement
{
    public String ID { get; private set; }
    Button Button;
    public event Action<string, VisualElement> OnMenuBarButtonClicked;
    public event Action<string, VisualElement> OnMenuBarButtonEntered;
    bool isDisabled;

    public UI_MenuBarButton()
    {
        Button = new Button();
        AddToClassList("MenuBarButtonContainer");

        name = "menu-bar-button-container";

        Add(Button);
        Button.AddToClassList("MenuBarButton-Btn");
        // These callbacks are registered here in the constructor, so every button starts clickable
        // until SetMenuBarButton disables it.
        Button.RegisterCallback<ClickEvent>(BarButtonClicked);
        Button.RegisterCallback<MouseEnterEvent>(BarButtonEntered);


    }
    public void SetMenuBarButton(String buttonName, bool isDisabled)
    {
        Button.name = buttonName;
        Button.text = buttonName;
        // The ID matches the displayed text, so two buttons with the same caption share one ID.
        ID = buttonName;
        this.isDisabled = isDisabled;
        if (this.isDisabled)
        {
            Button.style.color = Color.grey;
            // Only the click forwarding is removed. The MouseEnterEvent callback stays registered,
            // so a disabled button still reports hover.
            Button.UnregisterCallback<ClickEvent>(BarButtonClicked);
        }

    }
    public void BarButtonClicked(ClickEvent evt)
    {
        OnMenuBarButtonClicked?.Invoke(ID, this);
    }
    public void BarButtonEntered(MouseEnterEvent evt)
    {
        OnMenuBarButtonEntered?.Invoke(ID, this);
    }
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_MenuBarButton, UxmlTraits> { }

    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits { }
}
