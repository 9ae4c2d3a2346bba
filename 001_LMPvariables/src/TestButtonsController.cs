/*
 * Sets up a test panel with no window of its own whose public methods open windows, side-by-side
 * windows and dialogs through UIManager. In Start it subscribes to the timeline controller's
 * add-track and add-element events and answers each with a fixed Object track or element.
 * TestDialog builds a custom dialog from the "Vector3" template and logs the result when the
 * dialog closes. Initialize does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using static Constants;

public class TestButtonsController : UIBaseController<bool>
{
    [SerializeField] UIDocument document;
    public override UIDocument Document => document;
    /// <summary>
    /// This panel has no window controller, so it returns null.
    /// </summary>
    public override WindowController WindowController => null;

    void Start()
    {

        TimelineController timeline = UIManager.GetWindowController<TimelineController>();
        // Aggiungo un evento quando viene aggiunta una nuova traccia
        timeline.OnAddTrack += (type) =>
        {
            // Metodo se aperta la finestra dalla main
            Debug.Log($"Lanciato evento per tipo \"{type}\"");

            // The event's type argument is only logged; a track of type Object named "Object-name"
            // is always added.
            var trackType = IVE_Settings.TrackType.Object;
            timeline.AddTrack(trackType, "Object-name");
        };

        // Aggiungo un evento quando viene aggiunta una nuova Element alla track
        timeline.OnAddElement += (type, name, id, duration, start) =>
        {
            // The handler's arguments are ignored; each event adds the same ObjectShow element,
            // with fixed timing values, to the "Object-name" track.
            timeline.AddElementToTrack(IVE_Settings.TrackType.Object, "Object-name", IVE_Settings.EventType.ObjectShow, 2500, 1000);
        };
    }

    public void OnOpenWindowClick(string window)
    {
        UIManager.ShowWindow(window, true);
    }

    /// <summary>
    /// The element argument is not used; this overload always opens "ChartOptions" with false as
    /// the second argument.
    /// </summary>
    public void OnOpenWindowClick(SubElement element)
    {
        UIManager.ShowWindow("ChartOptions", false);
    }

    public void OnOpenBySideWindowClick(string main, string side)
    {
        UIManager.ShowBySideWindow(main, side, false);
    }

    public void TestDialog()
    {
        var template = UIManager.GetTemplate("Vector3");
        // The first lambda copies the vector controller's current value, as text, into the
        // response; the second creates that controller for the template element. The close
        // callback then logs the success flag and that text.
        UIManager.CreateDialog<DialogResponse>()
            .WithTitle("Custom dialog2")
            .WithContentComponentFromTemplate(template, "prova_v3", "", (response, elem, controller) =>
            {
                var vectorController = controller as VectorController;
                vectorController.GetValue();
                response.TextFieldValue = vectorController.GetValue().ToString();
            },
            (elem) =>
            {
                // The created controller also logs each vector change to the console.
                var newController = new VectorController(VectorController.VectorType.Vector3, elem, false, false, false);
                newController.OnVectorChanged += (vector) => Debug.Log(vector);
                return newController;
            })
            .WithSuccessButton("succ_btn", "CustomButton", "Success")
            .WithFailureButton("fail_btn", "CustomButton", "Cancel")
            .WithCloseCallback((response, success) => Debug.Log("Success: " + success + ", Response: " + response.TextFieldValue))
            .BuildAndShow();
    }

    public void TestTimelineDialog()
    {
        // Opens the timeline dialog initialised with a ChartAnimation event type paired with a
        // newly created option object.
        UIManager.ShowAndInitializeWindow<TimelineDialogController, (IVE_Settings.EventType, object)>((IVE_Settings.EventType.ChartAnimation, new BelneTec.Option()), false);
    }

    public void TestOpenWindowAsDialog()
    {
        UIManager.ShowWindow<ChartEditController>(true);
    }

    public override void Initialize(bool data = false)
    {
    }
}
