/*
 * Turns keyboard and mouse input into carousel moves and object manipulation. Update acts only
 * once isStarted is set and while the engine keyboard is enabled. Arrow keys go through Action,
 * which starts a CarouselMove coroutine unless IsBusy reports activity, and holding the
 * interaction key passes the mouse to the shared IVE_Interaction. The key bindings, the
 * interaction object and the carousel are static, so every instance reads and changes the same
 * ones. IsBusy records the cause of each busy state in IsBusyArray, and MouseInteraction reads it
 * so that an interaction busy only with itself can continue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InfiniteWheel;

public class IVE_Gesture : MonoBehaviour
{
    // MUST BE PUBLIC to be accessible from another callee script
    public static class Gesture
    {
        /// <summary>
        /// Default bindings, which SetKeyCode may replace from engine settings.
        /// </summary>
        public static KeyCode MouseInteraction = KeyCode.LeftControl; //LeftControl, LeftAlt, LeftShift
        public static KeyCode CarouselNext = KeyCode.LeftArrow;
        public static KeyCode CarouselPrevious = KeyCode.RightArrow;
        public static KeyCode ToolNext = KeyCode.UpArrow;
        public static KeyCode ToolPrevious = KeyCode.DownArrow;

        /// <summary>
        /// Does nothing until Engine has started; a binding changes only when getKeyCodeVal returns
        /// true, so one absent from the settings keeps its current key.
        /// </summary>
        public static void SetKeyCode()
        {
            if (!Engine.HasStarted)
                return;

            KeyCode key = MouseInteraction;
            if (Engine.setting.getKeyCodeVal("MouseInteraction", ref key))
                MouseInteraction = key;
            key = CarouselNext;
            if (Engine.setting.getKeyCodeVal("CarouselNext", ref key))
                CarouselNext = key;
            key = CarouselPrevious;
            if (Engine.setting.getKeyCodeVal("CarouselPrevious", ref key))
                CarouselPrevious = key;
            key = ToolNext;
            if (Engine.setting.getKeyCodeVal("ToolNext", ref key))
                ToolNext = key;
            key = ToolPrevious;
            if (Engine.setting.getKeyCodeVal("ToolPrevious", ref key))
                ToolPrevious = key;
        }
    }

    // MUST BE STATIC to be available from all instances
    public static IVE_Interaction mouse = new IVE_Interaction();
    /// <summary>
    /// Each use in this class checks it for null first.
    /// </summary>
    public static IVE_InfiniteWheelScroll carousel = null;

    // MUST BE PUBLIC to be serialized
    public int userId = 0;
    public bool isStarted = false;
    public string gestureType = "";
    /// <summary>
    /// Slots: 0 carousel scrolling, 1 book dragging, 2 not written here, 3 interaction busy; IsBusy
    /// rebuilds the array on each call.
    /// </summary>
    protected bool[] IsBusyArray = new bool[4];

    // MUST BE PUBLIC
    public bool Clicked()
    {
        return mouse.click;
    }

    public void SetAction(Tool.Action action)
    {
        mouse.SetAction(action);
    }

    /// <summary>
    /// Book dragging counts only for the book found on the carousel's chosen object.
    /// </summary>
    protected bool IsBusy()
    {
        bool busy = false;
        IsBusyArray = new bool[4];
        if (carousel)
        {
            busy |= carousel.IsScrolling();
            IsBusyArray[0] = carousel.IsScrolling();
            GameObject choice = carousel.GetChoosenObject();
            var book = IVE_Main.BookUtils.GetBook(choice);
            if (book != null)
            {
                busy |= book.Dragging();
                IsBusyArray[1] = book.Dragging();
            }
        }
        // manipulation object is busy
        IsBusyArray[3] = mouse.IsBusy();

        return busy || mouse.IsBusy();
    }

    protected void Update()
    {
        if (!isStarted)
            return;

        if (!Engine.keyboard.KeyboardEnabled)
            return;

        // keyboard
        if (Input.GetKeyDown(Gesture.CarouselPrevious))
        {
            this.Action(GestureAction.CarouselRight);
        }
        if (Input.GetKeyDown(Gesture.CarouselNext))
        {
            this.Action(GestureAction.CarouselLeft);
        }

        // While the key is held, the mouse drives the interaction; otherwise Interaction is called
        // with false every frame.
        if (Input.GetKey(Gesture.MouseInteraction))
        {
            this.MouseInteraction();
        }
        else
        {
            mouse.Interaction(false);
        }
    }

    /// <summary>
    /// Ignores the gesture while the carousel scrolls, a book is dragged or the interaction is
    /// busy.
    /// </summary>
    protected void Action(GestureAction action)
    {
        if (!isStarted)
            return;

        if(this.IsBusy())
        {
            return;
        }

        switch (action)
        {
            case GestureAction.CarouselLeft:
                StartCoroutine(CarouselMove(true));
                break;

            case GestureAction.CarouselRight:
                StartCoroutine(CarouselMove(false));
                break;
        }
    }

    /// <summary>
    /// Needs a carousel whose wheel controller has EvaluateCollider set; if the carousel refuses
    /// the move, the coroutine ends.
    /// </summary>
    IEnumerator CarouselMove(bool left)
    {
        // no colleder no action
        if (!carousel || !carousel.wheelController.EvaluateCollider)
            yield break;

        bool res = false;
        if (left)
        {
            res = carousel.MoveLeft(1);
        }
        else
        {
            res = carousel.MoveRight(1);
        }

        if (!res)
            yield break;

        // The flag is saved after the move request and written back once the wheel has started and
        // then stopped moving.
        var evaluate = carousel.wheelController.EvaluateCollider;
        yield return new WaitUntil(() => { return carousel.Moving(); }); // wait it will start
        yield return new WaitWhile(() => { return carousel.Moving(); }); // wait to complete
        carousel.wheelController.EvaluateCollider = evaluate;
    }

    /// <summary>
    /// A busy state that comes only from the interaction itself (slot 3) does not block, so an
    /// ongoing manipulation keeps receiving input.
    /// </summary>
    void MouseInteraction()
    {
        bool block = IsBusy();

        // if it is busy, maybe it is a carousel
        // if the user CAN manipulate an object
        bool OtherBusy = false;
        for(int b = 0; b < 3; b++)
        {
            if (IsBusyArray[b])
            {
                OtherBusy = true;
                break;
            }
        }
            
        if (block && !OtherBusy)
            block = false;

        // The scroll wheel changes the zoom on every frame the key is held, even when blocked; a
        // delta of 1 adds 10.
        mouse.zoom.Value += Input.mouseScrollDelta.y * 10;

        if (!block)
        {
            // on drag leave false
            if (mouse.dragging)
            {
                // During a drag, true is passed whatever the mouse button state.
                mouse.Interaction(true, Input.mousePosition);
            }
            else
            {
                mouse.Interaction(Input.GetMouseButton(0), Input.mousePosition);
            }
                
        }
    }
}
