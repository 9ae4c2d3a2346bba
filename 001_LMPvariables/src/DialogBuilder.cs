/*
 * Builds and shows a dynamic dialog with a staged fluent builder: Create, WithTitle, any number of
 * content components, the success button, the failure button, WithCloseCallback, then
 * BuildAndShow. Every stage method writes into one DialogData and returns the same builder typed
 * as the next stage interface, so the compiler enforces that order. Clicking either button runs
 * each component's response binding against the shared Response and calls the close action with
 * true or false. It then disposes and hides the DynamicDialogController window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Default response type, with a single TextFieldValue field for the dialog result; as a record, it
/// compares by value.
/// </summary>
public record DialogResponse : IDialogResponse
{
    public string TextFieldValue;
}

public struct DialogData<TResponse> where TResponse:class, IDialogResponse, new()
{
    public TResponse Response;
    public string Title;
    public Dictionary<VisualElement, Action<TResponse, VisualElement>> ContentComponents;
    public Dictionary<VisualElement, (Action<TResponse, VisualElement, object>, object)> ContentTemplateComponents;

    public Button SuccessButton;
    public Button FailureButton;

    public DialogData(string title,
                      Dictionary<VisualElement, Action<TResponse, VisualElement>> contentComponents,
                      Dictionary<VisualElement, (Action<TResponse, VisualElement, object>, object)> contentTemplateComponents,
                      Button successButton,
                      Button failureButton,
                      Action<TResponse, bool> onCloseCallback)
    {
        // Creates a fresh response, so every DialogData starts with its own instance.
        Response = new TResponse();
        Title = title;
        ContentComponents = contentComponents;
        ContentTemplateComponents = contentTemplateComponents;

        SuccessButton = successButton;
        FailureButton = failureButton;
    }
}

public class DialogBuilder<TResponse>:
    ITitleSelectionStage<TResponse>,
    IContentSelectionStage<TResponse>,
    ISuccessButtonSelectionStage<TResponse>,
    IFailureSelectionStage<TResponse>
        where TResponse: class, IDialogResponse, new()
{
    /// <summary>
    /// Held in a field, so the stage methods change this one struct in place, and the click
    /// handlers read it at click time through the builder.
    /// </summary>
    private DialogData<TResponse> data;

    /// <summary>
    /// Private, so Create is the only entry point and callers start at the title stage; both
    /// dictionaries and the Response exist before any stage runs.
    /// </summary>
    private DialogBuilder() 
    {
        data = new DialogData<TResponse>()
        {
            ContentComponents = new Dictionary<VisualElement, Action<TResponse, VisualElement>>(),
            ContentTemplateComponents = new Dictionary<VisualElement, (Action<TResponse, VisualElement, object>, object)>(),
            Response = new TResponse()
        };
    }

    public static ITitleSelectionStage<TResponse> Create()
        => new DialogBuilder<TResponse>();

    public IContentSelectionStage<TResponse> WithTitle(string title)
    {
        data.Title = title;
        return this;
    }

    public IContentSelectionStage<TResponse> WithContentComponent<TElement, TContent>(string name, string tag, Action<TResponse, VisualElement> responseBindAction, Action<TElement> contentBindAction, Action<object> valueChangedAction) where TElement: VisualElement, new()
    {
        // The element is created, named and tagged here; contentBindAction then sets it up, for
        // example by giving a TextField its initial value.
        var element = new TElement() { name = name };
        element.AddToClassList(tag);

        contentBindAction?.Invoke(element);
        // The change callback fires only when TContent matches the value type the element raises,
        // for example string for a TextField; the new value is passed on boxed as object.
        element.RegisterCallback<ChangeEvent<TContent>>(evt => valueChangedAction?.Invoke(evt.newValue));

        data.ContentComponents.Add(element, responseBindAction);
        return this;
    }

    public IContentSelectionStage<TResponse> WithContentComponentFromTemplate(VisualElement template, string name, string tag, Action<TResponse, VisualElement, object> responseBindAction, Func<VisualElement, object> contentBindAction)
    {
        template.AddToClassList(tag);
        var contentObject = contentBindAction?.Invoke(template);
        // Dictionary.Add throws ArgumentException if the same template is added twice. The object
        // returned by contentBindAction is kept and later passed back to responseBindAction.
        data.ContentTemplateComponents.Add(template, (responseBindAction, contentObject));
        return this;
    }

    public ISuccessButtonSelectionStage<TResponse> WithSuccessButton(string name, string tag, string text)
    {
        var element = new Button()
        {
            text = text,
            name = name
        };
        element.AddToClassList(tag);
        // Both dialog buttons get a fixed height of 27.
        element.style.height = 27;

        data.SuccessButton = element;

        return this;
    }

    public IFailureSelectionStage<TResponse> WithFailureButton(string name, string tag, string text)
    {
        var element = new Button()
        {
            text = text,
            name = name
        };
        element.AddToClassList(tag);
        element.style.height = 27;

        data.FailureButton = element;

        return this;
    }

    /// <summary>
    /// Both buttons must already exist, and the stage order guarantees they were created. Each call
    /// adds another click handler to each button.
    /// </summary>
    public IFailureSelectionStage<TResponse> WithCloseCallback(Action<TResponse, bool> closeAction)
    {
        data.SuccessButton.RegisterCallback<ClickEvent>(_ =>
        {
            // Both buttons run the bind actions, so closeAction always receives a filled Response;
            // the bool tells it which button was clicked.
            foreach (var pair in data.ContentComponents)
            {
                pair.Value?.Invoke(data.Response, pair.Key);
            }

            foreach (var pair in data.ContentTemplateComponents) 
            {
                pair.Value.Item1?.Invoke(data.Response, pair.Key, pair.Value.Item2);
            }

            closeAction?.Invoke(data.Response, true);
            // The close action runs before the dialog controller is disposed and hidden.
            UIManager.GetWindowController<DynamicDialogController>().Dispose();
            UIManager.HideWindow<DynamicDialogController>();
        });

        data.FailureButton.RegisterCallback<ClickEvent>(_ =>
        {
            foreach (var pair in data.ContentComponents)
            {
                pair.Value?.Invoke(data.Response, pair.Key);
            }

            foreach (var pair in data.ContentTemplateComponents)
            {
                pair.Value.Item1?.Invoke(data.Response, pair.Key, pair.Value.Item2);
            }

            closeAction?.Invoke(data.Response, false);
            UIManager.GetWindowController<DynamicDialogController>().Dispose();
            UIManager.HideWindow<DynamicDialogController>();
        });

        return this;
    }

    public void BuildAndShow()
    {
        // Union lists the created components followed by the templates, keeping any element only
        // once; the button array holds the success button first, then the failure button.
        UIManager.ShowAndInitializeWindow<DynamicDialogController, (string, List<VisualElement>, Button[])>((data.Title,
                                                                                                            data.ContentComponents.Keys.Union(data.ContentTemplateComponents.Keys).ToList(),
                                                                                                            new Button[] { data.SuccessButton, data.FailureButton }));
    }
}

/// <summary>
/// Allows for chaining of commands because the build
/// pattern only allowed for nesting of commands
/// </summary>
public interface ITitleSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    public IContentSelectionStage<TResponse> WithTitle(string title);
}

public interface IContentSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    public IContentSelectionStage<TResponse> WithContentComponent<TElement, TContent>(string name, string tag, Action<TResponse, VisualElement> responseBindAction, Action<TElement> contentBindAction, Action<object> valueChangedAction) where TElement : VisualElement, new();

    public IContentSelectionStage<TResponse> WithContentComponentFromTemplate(VisualElement template, string name, string tag, Action<TResponse, VisualElement, object> responseBindAction, Func<VisualElement, object> contentBindAction);

    public ISuccessButtonSelectionStage<TResponse> WithSuccessButton(string name, string tag, string text);
}

public interface ISuccessButtonSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    public IFailureSelectionStage<TResponse> WithFailureButton(string name, string tag, string text);
}

public interface IFailureSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    public IFailureSelectionStage<TResponse> WithCloseCallback(Action<TResponse, bool> closeAction);

    public void BuildAndShow() ;
}
