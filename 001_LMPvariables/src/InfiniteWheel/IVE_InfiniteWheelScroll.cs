/*
 * Adds programmatic control to a mouse-scrolled wheel by driving the inherited wheelController's
 * offset and offset_destination, selected index and item list. Moves animate when the destination
 * differs from the current offset, while MoveImmediate sets both to jump. The selected item can be
 * detached: its slot holds VoidItem and mouse input is off until Attach puts it back. Most
 * movement and config calls return early while detached. A CurveConfig copy named with its list
 * index lets the active config be read back or cycled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InfiniteWheel;

namespace InfiniteWheel
{
    public class IVE_InfiniteWheelScroll : InfiniteWheelMouseScroll
    {
        /// <summary>
        /// Live instantiated copy of a WheelConfig entry; null until SetConfig succeeds, so
        /// SetAmplitud, GetAmplitud and GetConfig need a SetConfig call first.
        /// </summary>
        CurveConfig currentConfig;
        [Range(0.001f, 0.1f)]
        public float offset = 0.005f;
        public List<CurveConfig> WheelConfig = new List<CurveConfig>();
        public bool detached { get; protected set; }
        public InfiniteWheelItem DetachedItem { get; protected set; }
        /// <summary>
        /// Placeholder stored in the selected slot while the real item is detached.
        /// </summary>
        public InfiniteWheelItem VoidItem;
        public bool MouseInteraction = true;
        /// <summary>
        /// MouseInteraction value saved by Detach and restored by Attach.
        /// </summary>
        bool lastMouseInteraction = true;
        void Update()
        {
            // Mouse scrolling starts only once a pending move has reached its destination.
            if (!Moving() && MouseInteraction)
            {
                base.Update();
            }
        }

        /// <summary>
        /// Edits the instantiated copy, not the prefab in WheelConfig.
        /// </summary>
        public void SetAmplitud(Vector3 a)
        {
            currentConfig.amplitud_x = a.x;
            currentConfig.amplitud_y = a.y;
            currentConfig.amplitud_z = a.z;
        }
        public Vector3 GetAmplitud()
        {
            return new Vector3(currentConfig.amplitud_x, currentConfig.amplitud_y, currentConfig.amplitud_z);
        }
        public int GetConfig()
        {
            // Reads back the index SetConfig wrote into the copy's name.
            return int.Parse(currentConfig.name);
        }

        public void SetConfig(int index, Vector3 a)
        {
            SetConfig(index);
            SetAmplitud(a);
        }

        /// <summary>
        /// Silently ignores out-of-range indexes and calls made while detached.
        /// </summary>
        public void SetConfig(int index)
        {
            if (transform == null)
            {
                return;
            }

            if (index < 0 || index >= WheelConfig.Count)
            {
                return;
            }

            if (detached)
            {
                return;
            }

            if (currentConfig != null)
            {
                // Destroying the previous copy keeps a single config child under this transform.
                Destroy(currentConfig.gameObject);
            }

            currentConfig = Instantiate(WheelConfig[index]);
            // The name carries the index so GetConfig and SwitchConfig can recover it.
            currentConfig.name = index.ToString();

            currentConfig.transform.SetParent(transform);

            wheelController.premadeWheelConfig = currentConfig;
            wheelController.premadeWheelConfig.Setting();
        }

        public void SwitchConfig()
        {
            // Cycles through configs, starting at 0 when none is set; with 3 configs, "2" becomes
            // 3 and wraps to 0.
            int i = 0;
            if (currentConfig != null)
            {
                i = int.Parse(currentConfig.name);
                i++;
                if (i >= WheelConfig.Count)
                {
                    i = 0;
                }
            }
            SetConfig(i);
        }

        public bool MoveLeft(int steps)
        {
            if (detached)
            {
                return false;
            }
            // Completes any pending move first, so the new steps are measured from the settled
            // destination.
            EndMoving();

            wheelController.offset_destination -= steps * wheelController.StepSpace();
            // True when a move is now pending; zero steps returns false.
            return wheelController.offset_destination != wheelController.offset;
        }

        public bool MoveRight(int steps)
        {
            if (detached)
            {
                return false;
            }

            EndMoving();

            wheelController.offset_destination += steps * wheelController.StepSpace();
            return wheelController.offset_destination != wheelController.offset;
        }

        public bool MoveToObject(string objectName)
        {
            return MoveToObject(GetObjectIndex(objectName));
        }

        public bool MoveToObject(int index)
        {
            int steps;
            bool rotateLeft;
            // StepFromItem picks the shorter direction; step is -1 when the target is missing,
            // already selected, unknown while scrolling, or the wheel is detached.
            StepFromItem(index, out steps, out rotateLeft);
            if (steps <= 0)
            {
                return false;
            }
            if (rotateLeft)
            {
                return MoveLeft(steps);
            }
            else
            {
                return MoveRight(steps);
            }
        }

        public void StepFromItem(string objectName, out int step, out bool rotateLeft)
        {
            StepFromItem(GetObjectIndex(objectName), out step, out rotateLeft);
        }

        //Returns the steps from the selected item and the index param, as like if
        //you want to change the carousel many times as: MoveLeft(4) <- Index | MoveRight(4)
        public void StepFromItem(int index, out int step, out bool rotateLeft)
        {
            // The -1 default tells callers no move is possible.
            rotateLeft = false;
            step = -1;
            if (detached)
            {
                return;
            }
            int currentIndex = GetSelectedIndex();
            if (currentIndex < 0)
            {
                return;
            }
            if (index < 0 || index >= wheelController.items.Count || index == currentIndex)
            {
                return;
            }
            // Left means toward higher indexes. With 10 items and current 2: target 5 gives 3
            // steps left; target 9 gives 7, not under 5, so 3 steps right. Current 8, target 1
            // gives 7 above 5, so 3 steps left. An exact half-turn goes right.
            step = Mathf.Abs(index - currentIndex);
            if (index - currentIndex > 0)
            {
                if (step < wheelController.items.Count / 2f)
                {
                    rotateLeft = true;
                }
                else
                {
                    step = wheelController.items.Count - step;
                }
            }
            else if (step > wheelController.items.Count / 2f)
            {
                rotateLeft = true;
                step = wheelController.items.Count - step;
            }
        }

        public void SetByStep(int steps)
        {
            if (detached)
            {
                return;
            }

            // Clamping to plus or minus Count means one addition of Count makes a negative index
            // non-negative; with 5 items, current 1 and -3 steps, 1-3=-2 becomes 3.
            steps = Mathf.Clamp(steps, -wheelController.items.Count, wheelController.items.Count);
            wheelController.currentIndex += steps;
            if (wheelController.currentIndex < 0)
            {
                wheelController.currentIndex += wheelController.items.Count;
            }
            wheelController.currentIndex %= wheelController.items.Count;
            // Jumps without animation.
            MoveImmediate(GetObjectOffset(wheelController.currentIndex));
        }

        public bool SetObject(string objectName)
        {
            return SetObject(GetObjectIndex(objectName));
        }

        public bool SetObject(int index)
        {
            // Only the lower bound is checked, so a name that is not found (-1) returns false.
            if (detached || index < 0)
            {
                return false;
            }

            MoveImmediate(GetObjectOffset(index));
            return true;
        }

        public void MoveImmediate(float destination)
        {
            // Equal offset and destination leave Moving() false.
            wheelController.offset = wheelController.offset_destination = destination;
            wheelController.Move(true);
        }

        public bool Moving()
        {
            return wheelController.offset != wheelController.offset_destination;
        }

        public void EndMoving()
        {
            wheelController.offset = wheelController.offset_destination;
        }

        public int GetObjectIndex(string objectName)
        {
            // Case-insensitive name match; -1 when absent.
            return wheelController.items.FindIndex(x => x.name.ToUpper() == objectName.ToUpper());
        }

        public GameObject GetObject(string objectName)
        {
            int index = wheelController.items.FindIndex(x => x.name.ToUpper() == objectName.ToUpper());
            if (index >= 0)
            {
                return wheelController.items[index].gameObject;
            }
            else
            {
                return null;
            }
        }
        public int GetSelectedIndex()
        {
            // No stable selection exists during scrolling, so callers treat a negative index as
            // none.
            if (IsScrolling())
            {
                return -1;
            }

            return wheelController.currentIndex;
        }
        public InfiniteWheelItem GetSelectedItem()
        {
            if (wheelController.items.Count == 0)
            {
                return null;
            }
            int currentIndex = GetSelectedIndex();
            if (currentIndex < 0)
            {
                return null;
            }
            return wheelController.items[currentIndex];
        }

        float GetObjectOffset(int index)
        {
            // With 8 items and StepSpace 0.5, index 2 gives 0.5 * 6 = 3.
            return wheelController.StepSpace() * (wheelController.items.Count - index);
        }

        public void SetOffset(float time)
        {
            if (detached)
            {
                return;
            }
            float index = GetObjectOffset(wheelController.currentIndex);
            // time is a fraction of one step past the selected item; 0.5 places the wheel halfway
            // to the next. The local shadows the public offset field.
            float offset = time * wheelController.StepSpace();
            this.MoveImmediate(index + offset);
        }

        public GameObject GetChoosenObject()
        {
            if (detached)
            {
                // While detached this returns the detached item even though its slot now holds
                // VoidItem.
                return DetachedItem.gameObject;
            }
            InfiniteWheelItem item = GetSelectedItem();
            if (item == null)
            {
                return null;
            }
            return item.gameObject;
        }

        public GameObject Detach()
        {
            if (IsScrolling())
            {
                return null;
            }

            if (detached)
            {
                return null;
            }

            // Captured before the slot is overwritten, since GetSelectedItem would otherwise
            // return VoidItem.
            DetachedItem = GetSelectedItem();
            if (DetachedItem == null)
            {
                return null;
            }

            lastMouseInteraction = MouseInteraction;
            MouseInteraction = false;
            detached = true;
            // The index is valid here because scrolling was ruled out and an item was found.
            wheelController.items[GetSelectedIndex()] = VoidItem;
            // Moves the item to the scene root so wheel transforms no longer affect it.
            DetachedItem.gameObject.transform.SetParent(null);
            Engine.BroadcastAll("Carousel", new object[] { "Detach", DetachedItem.gameObject });
            return DetachedItem.gameObject;
        }

        public GameObject Attach()
        {
            if (!detached || DetachedItem == null)
            {
                return null;
            }
            // Requires an IVE_Animation component on the item.
            DetachedItem.gameObject.GetComponent<IVE_Animation>().fbStatus = IVE_Animation.ForeBack.Background;
            DetachedItem.gameObject.transform.SetParent(transform);
            // Reinserts at the current selection; the movement methods shown return early while
            // detached and mouse input is off, which leaves the index on the VoidItem slot.
            wheelController.items[GetSelectedIndex()] = DetachedItem;
            detached = false;
            MouseInteraction = lastMouseInteraction;
            Engine.BroadcastAll("Carousel", new object[] { "Attach", DetachedItem.gameObject });
            return DetachedItem.gameObject;
        }
    }
}
