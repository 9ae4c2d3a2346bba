using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace IVE_Settings
{
    /// <summary>
    /// One layout of a carousel: the wheel preset (index), the first item shown, the time of a
    /// step, the wheel's amplitude and where the carousel stands.
    /// </summary>
    [Serializable]
    public class CarouselConfig
    {
        public int index;
        public int startingItem;
        public float steptime = 0.5f;
        public Vector3 amplitud = Vector3.one;
        public Place place = new Place();

        /// <summary>
        /// Takes the live state of the current scene's carousel: its amplitude and its pose.
        /// </summary>
        public void Set()
        {
            InfiniteWheel.Carousel wheel = IVE_Main.manager.GetCurrentWheelCarousel();
            if (wheel == null)
            {
                return;
            }
            amplitud = wheel.Scroll.GetAmplitud();
            place.SetFrom(wheel.Go.transform);
        }

        public void CopyFrom(CarouselConfig other)
        {
            index = other.index;
            startingItem = other.startingItem;
            steptime = other.steptime;
            amplitud = other.amplitud;
            place.CopyFrom(other.place);
        }

        public XElement GetElement()
        {
            XElement e = new XElement("config",
                new XAttribute("index", index),
                new XAttribute("startingItem", startingItem),
                new XAttribute("steptime", steptime.ToString()),
                new XElement("amplitud", amplitud.ToString("F3")));
            place.GetElement(e);
            return e;
        }

        public override bool Equals(object obj)
        {
            CarouselConfig other = obj as CarouselConfig;
            return other != null && index == other.index && startingItem == other.startingItem &&
                Mathf.Approximately(steptime, other.steptime) && amplitud == other.amplitud && place.Equals(other.place);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// A carousel of a scene (Carousels/carousel): its items, its layouts and the wheel that shows
    /// them.
    /// </summary>
    [Serializable]
    public class Carousel
    {
        public string id = "";
        public GameObject go;
        public List<Item> itemList = new List<Item>();
        public List<CarouselConfig> configList = new List<CarouselConfig>();
        public int currentConfig;
        public int editedItemIndex = -1;
        public InfiniteWheel.Carousel WheelCarousel;

        /// <summary>
        /// Builds the wheel under parent; a carousel without layouts gets a default one.
        /// </summary>
        public void Init(Transform parent)
        {
            if (configList.Count == 0)
            {
                configList.Add(new CarouselConfig());
            }
            WheelCarousel = new InfiniteWheel.Carousel(this, parent);
            go = WheelCarousel.Go;
        }

        public CarouselConfig GetCurrentConfig()
        {
            if (configList.Count == 0)
            {
                return null;
            }
            currentConfig = Mathf.Clamp(currentConfig, 0, configList.Count - 1);
            return configList[currentConfig];
        }

        /// <summary>
        /// Selects the layout of the given wheel preset; a preset not used yet gets a copy of the
        /// current layout.
        /// </summary>
        public void SetCurrentConfig(int index)
        {
            int i = configList.FindIndex(x => x.index == index);
            if (i < 0)
            {
                CarouselConfig config = new CarouselConfig();
                if (GetCurrentConfig() != null)
                {
                    config.CopyFrom(GetCurrentConfig());
                }
                config.index = index;
                configList.Add(config);
                i = configList.Count - 1;
            }
            currentConfig = i;
        }

        /// <summary>
        /// Stands the carousel 5 units in front of the camera, upright and facing it.
        /// </summary>
        public void SetConfigPosFrom(UnityEngine.Camera cam)
        {
            CarouselConfig config = GetCurrentConfig();
            config.place.pos = cam.transform.position + cam.transform.forward * 5f;
            config.place.rot = new Vector3(0f, cam.transform.eulerAngles.y, 0f);
            if (go)
            {
                config.place.SetTransform(go.transform);
            }
        }

        public void GetCurrentItem(out Item item, out IVE_Animation animation)
        {
            item = WheelCarousel != null ? WheelCarousel.GetSelectedItem() : null;
            animation = item != null && item.go ? item.go.GetComponent<IVE_Animation>() : null;
        }

        public Item GetEditedItem()
        {
            if (editedItemIndex < 0 || editedItemIndex >= itemList.Count)
            {
                return null;
            }
            return itemList[editedItemIndex];
        }

        public Item SetEditedItem(string itemId)
        {
            editedItemIndex = itemList.FindIndex(x => x.id == itemId);
            return GetEditedItem();
        }

        /// <summary>
        /// Brings back a detached item and turns the wheel to the starting item.
        /// </summary>
        public void Reset()
        {
            if (WheelCarousel == null || !WheelCarousel.Scroll)
            {
                return;
            }
            if (WheelCarousel.Scroll.detached)
            {
                WheelCarousel.Scroll.Attach();
            }
            CarouselConfig config = GetCurrentConfig();
            if (config != null && WheelCarousel.Controller.items.Count > 0)
            {
                WheelCarousel.Scroll.SetObject(config.startingItem);
            }
        }

        /// <summary>
        /// The carousel element with its items; all layouts, or the current one only.
        /// </summary>
        public XElement GetElement(bool currentConfigOnly)
        {
            XElement e = new XElement("carousel", new XAttribute("id", id));
            foreach (Item item in itemList)
            {
                e.Add(item.GetElement(true));
            }
            if (currentConfigOnly)
            {
                e.Add(GetCurrentConfig().GetElement());
            }
            else
            {
                foreach (CarouselConfig config in configList)
                {
                    e.Add(config.GetElement());
                }
            }
            return e;
        }
    }
}
