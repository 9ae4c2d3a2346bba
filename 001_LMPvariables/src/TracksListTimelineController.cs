/*
 * Builds one row in a track list scroll view, showing a shortened "type - item" label and a single
 * button whose glyph picks its action: the delete glyph asks the TimelineController to remove the
 * track, the edit glyph asks the SplineController to edit it. Clicking the row raises
 * OnRowSelected with the full name, and the row restyles itself when the open window controller's
 * OnEventRowSelected names it. The constructor adds the row and subscribes; Dispose unsubscribes
 * and removes it, so each instance should be disposed once before being dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class TracksListTimelineController : IDisposable
{
    public event Action<string> OnRowSelected;

    private VisualElement EventRow;
    private Label EventName;
    private Button RemoveEventBtn;

    private VisualElement Father;
    /// <summary>
    /// Full "type - item" key, compared against selection names; the label shows the shortened form
    /// from ItemName.
    /// </summary>
    private string Name;
    private bool amISelected = false;

    private IVE_Settings.TrackType trackType;
    private string trackItem;

    public VisualElement GetTrackListRow() { return EventRow; }

    public TracksListTimelineController(ref ScrollView tracksListContainer, IVE_Settings.TrackType type, string item)
    {
        trackType = type;
        trackItem = item;

        Name = $"{type} - {item}";
        CreateUI(ItemName(Name));
        Father = tracksListContainer;
        Father.Add(EventRow);

        RemoveEventBtn.RegisterCallback<ClickEvent>(evt =>
        {
            // The button's current text, set by SetDeleteIcon or SetEditIcon, decides which
            // controller gets the click; any other text does nothing.
            if (RemoveEventBtn.text == "\uf1f8")
            {
                UIManager.GetWindowController<TimelineController>().CallOnTrackRemove(trackType, trackItem);
            }
            else if (RemoveEventBtn.text == "\uf304")
            {
                UIManager.GetWindowController<SplineController>().CallOnTrackEdit(trackType, trackItem);
            }
        });

        EventRow.RegisterCallback<ClickEvent>(evt =>
        {
            OnRowSelected?.Invoke(Name);
        });

        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnEventRowSelected += ManageSelection;
    }

    public void SetDeleteIcon()
    {
        RemoveEventBtn.text = "\uf1f8";
    }

    public void SetEditIcon()
    {
        RemoveEventBtn.text = "\uf304";
    }

    private void CreateUI(string eventName)
    {
        string eventText = eventName;

        EventRow = new VisualElement();

        EventRow.name = "TrackInListRow-" + eventName;

        EventName = new Label();
        EventName.name = "TrackInList-" + eventName;
        // Long names keep their first 24 characters plus "...", so a 30-character name shows as 27
        // characters; the element names still use the untruncated text.
        if (eventName.Length > 24)
        {
            eventText = eventText.Remove(24, eventName.Length - 24);
            eventText += "...";
        }
        EventName.text = eventText;

        RemoveEventBtn = new Button();

        EventRow.AddToClassList("TracksListRow");
        EventName.AddToClassList("TracksListName");
        RemoveEventBtn.AddToClassList("TracksListRemove_Btn");

        RemoveEventBtn.text = "\uf1f8";

        EventRow.Add(EventName);
        EventRow.Add(RemoveEventBtn);
    }

    private void ManageSelection(string nameEventSelected)
    {
        if (nameEventSelected == Name)
        {
            amISelected = true;
            EventRow.RemoveFromClassList("TracksListRow");
            EventRow.AddToClassList("TracksListRow--Selected");
            return;
        }

        if (amISelected == true)
        {
            EventRow.RemoveFromClassList("TracksListRow--Selected");
            EventRow.AddToClassList("TracksListRow");
        }
    }

    private string ItemName(string item)
    {
        // Name always holds " - " from the constructor, so splitting at the first '-' gives two
        // parts; only the text after the last path separator is kept, e.g. "Type -
        // Assets/Sounds/a.wav" becomes "Type - a.wav".
        string[] data = item.Split(new[] { '-' }, 2);
        if (item.Contains(System.IO.Path.AltDirectorySeparatorChar))
        {
            data[1] = data[1].Split(System.IO.Path.AltDirectorySeparatorChar).Last();
        }
        if (data[1].Contains(System.IO.Path.DirectorySeparatorChar))
        {
            data[1] = data[1].Split(System.IO.Path.DirectorySeparatorChar).Last();
        }
        return data[0].Trim() + " - " + data[1].Trim();
    }

    public void Dispose()
    {
        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnEventRowSelected -= ManageSelection;
        Father.Remove(EventRow);
    }
}
