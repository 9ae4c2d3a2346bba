/*
 * Manages one timeline row for a track type and item: it owns the row's visual container and the
 * list of TrackElementController instances drawn on it. Elements come from Ctrl-clicks on empty
 * row space or from CreateElement, and each takes the next sequential id and a colour drawn from
 * the window's palette. Elements route overlap checks through the row: CallCheckOverlap raises
 * OnCheckingOverlap to every element, and NotifyOverlap hands the result to the element at the
 * reported id. Removal renumbers the elements after the removed one, so ids keep matching list
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using static Constants;

public class TrackRowTimelineController : IDisposable
{
    public IVE_Settings.TrackType TrackType { get; private set; }
    public string Item { get; private set; }
    public List<TrackElementController> Elements { get; private set; }

    private VisualElement RowTrack;

    private VisualElement Father;

    public float DistInPixel => UIManager.GetOpenWindowController<TimelineController, SplineController>().DistInPixel;
    public float OffSet => UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet;

    /// <summary>
    /// Next id to hand out; it stays equal to Elements.Count while ids match positions.
    /// </summary>
    private int idTracks;
    public VisualElement GetRowTrack() => RowTrack;

    private DragAndMoveOnXController dragAndMove;
    private TrackHandleResizeController leftHandleResize;
    private TrackHandleResizeController rightHandleResize;

    public event Action<int, float, float, bool> OnCheckingOverlap;

    //Colors to use
    private List<Color> currentsColor;
    System.Random rnd = new System.Random();

    public TrackRowTimelineController(ref VisualElement trackContainer, IVE_Settings.TrackType trackType, string item)
    {
        //[RowTimelineNumber / BoneName]
        CreateUI($"{trackType} - {item}");

        Father = trackContainer;
        Father.Add(RowTrack);

        TrackType = trackType;
        Item = item;

        Elements = new List<TrackElementController>();

        idTracks = 0;

        RowTrack.RegisterCallback<ClickEvent>(CreateNewTrackBox);

        // A copy, so taking colours out of it leaves the window's list untouched.
        currentsColor = new List<Color>(UIManager.GetOpenWindowController<TimelineController, SplineController>().TracksColor);
    }

    private void CreateUI(string eventName)
    {
        RowTrack = new VisualElement
        {
            name = "Row-Container-" + eventName
        };


        RowTrack.AddToClassList("RowTrack");
    }

    private void CreateNewTrackBox(ClickEvent evt)
    {
        // The equality test means Control alone; Ctrl combined with another modifier creates
        // nothing.
        if (evt.modifiers == EventModifiers.Control)
        {
            //by pass when clicking on an existing track row element
            if ((evt.target as VisualElement).name.Contains("Element")) return;

            string trackRowName = RowTrack.name.Substring("Row-Container-".Length);
            string eventName = $"{trackRowName}[{idTracks}]";
            var elementNew = new TrackElementController(ref RowTrack, IVE_Settings.EventType.Undefined, eventName, evt.localPosition.x, this, idTracks, SelectColor());

            Elements.Add(elementNew);
            // Only this click path raises the add event; CreateElement does not.
            UIManager.GetOpenWindowController<TimelineController, SplineController>().CallOnAddElement(TrackType, Item, idTracks, elementNew.StartTime, elementNew.Duration);

            idTracks++;
        }
    }

    private Color SelectColor()
    {
        // Colours are drawn at random without replacement, and the pool refills from the palette
        // once empty; for example, with three palette colours, the fourth element repeats one of
        // them. Red is used when the palette is empty.
        if(currentsColor.Count == 0)
        {
            currentsColor.AddRange(UIManager.GetOpenWindowController<TimelineController, SplineController>().TracksColor);
            if (currentsColor.Count == 0) return Color.red;
        }

        int random = rnd.Next(currentsColor.Count);

        Color colorToReturn = currentsColor[random];
        currentsColor.RemoveAt(random);
        return colorToReturn;
    }

    //Call event to create elements
    public void CreateElement(IVE_Settings.EventType eventType, float startTime, float duration)
    {
        string trackRowName = RowTrack.name.Substring("Row-Container-".Length);
        string eventName = $"{trackRowName}[{idTracks}]";
        var elementNew = new TrackElementController(ref RowTrack, eventType, eventName, startTime, duration, this, idTracks, SelectColor());

        Elements.Add(elementNew);

        idTracks++;
    }

    //Control the check that is going to happen, only track types and time checks, resizing positon and size will be done by the instance it self
    public void CallCheckOverlap(int idToCheck, float leftMarginToCheck, float rightMarginToCheck, bool trackCircle)
    {
        OnCheckingOverlap?.Invoke(idToCheck, leftMarginToCheck, rightMarginToCheck, trackCircle);
    }

    public void NotifyOverlap(int idOverlapped, MarginOverlap marginOverlapped, float newPos = 0, float newSize = 0)
    {
        // Elements is indexed by id, which relies on ids equalling list positions, as
        // removeElement maintains.
        Elements[idOverlapped].FixOverlap(Elements[idOverlapped], marginOverlapped, newPos, newSize);
    }

    public void RemoveElement(TrackElementController elementToRemove)
    {
        // The removal is reported only if the element was still in the list.
        if (removeElement(elementToRemove)) UIManager.GetOpenWindowController<TimelineController, SplineController>().CallOnElementRemove(TrackType, Item, elementToRemove.EventType, elementToRemove.ID);
    }

    //Should never call this from here, always from Timeline Controller, which should call Timeline Body in the end
    public void RemoveElement(int index)
    {
        if (index < 0 || index >= Elements.Count) return;  //protects out of range
        removeElement(Elements[index]);
    }

    /// <summary>
    /// Remove an element from this Row Controller and from its visual element
    /// </summary>
    /// <param name="elementToRemove">The element to remove</param>
    /// <returns>Returns flag that removed true when it was possible to remove</returns>
    private bool removeElement(TrackElementController elementToRemove)
    {
        int index = Elements.FindIndex(x => x == elementToRemove);

        if (index < 0)
        {
            return false;
        }

        //Removes element from element list
        Elements.Remove(elementToRemove);

        //Removes Element UI from Track
        RowTrack.Remove(elementToRemove.GetTrack());

        // This re-enters RemoveElement through the element's Remove, but the element is already
        // out of Elements, so that call returns false and reports nothing more.
        elementToRemove.Remove();

        //fix names
        string trackRowName = RowTrack.name.Substring("Row-Container-".Length);
        // For example, removing index 1 of four renames the old 2 and 3 to 1 and 2, and idTracks
        // drops from 4 to 3.
        for (int i = index; i < Elements.Count; i++)
        {
            Elements[i].RenameUI(i, $"{trackRowName}[{i}]");
        }

        idTracks--;

        return true;
    }

    public void RemoveAll()
    {
        // Empties the list from the end and resets idTracks, so the next element gets id 0.
        for (int i = Elements.Count - 1; i >= 0; i--)
        {
            Elements.RemoveAt(i);
        }
        idTracks = 0;
    }

    public void Dispose()
    {
        // Stops Ctrl-clicks from creating elements on this row.
        RowTrack.UnregisterCallback<ClickEvent>(CreateNewTrackBox);
    }
}
