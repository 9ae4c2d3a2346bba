/*
 * A message window. Data carries the text, alignment, title, close-button flag and size. Start
 * looks up the label named "Message" before the base start, and Initialize copies Data onto that
 * label and onto the window.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class MessageController : UIBaseController<MessageController.Data>
{
    public class Data
    {
        public string Text;
        public TextAnchor Align;
        public string Title = "Message";
        public bool ShowCloseButton = true;
        /// <summary>
        /// Width and height handed to WindowController.Size.
        /// </summary>
        public Vector2 Size = new Vector2(400, 200);
    }

    [SerializeField] protected UIDocument document;

    [SerializeField] protected WindowController windowController;

    public override string Name { get => "MessageWindow"; }

    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    public Label Message { get; protected set; }

    protected void Start()
    {
        // Initialize needs Message, so it only works after Start has run.
        Message = document.rootVisualElement.Q<Label>("Message");
        base.Start();
    }

    public override void Initialize(Data data)
    {
        WindowController.CloseWindowController.ShowCloseButton(data.ShowCloseButton);
        Message.text = data.Text;
        Message.style.unityTextAlign = data.Align;
        WindowController.SetTitleWindow(data.Title);
        WindowController.Size = data.Size;
    }
}
