using UnityEngine;

namespace InfiniteWheel
{
    /// <summary>
    /// The wheel of one IVE_Settings.Carousel: a GameObject named after the carousel with the wheel
    /// controller, the scroll, one wheel preset per layout index and the placeholder of a detached
    /// item. Items are loaded into it in list order.
    /// </summary>
    public class Carousel
    {
        public GameObject Go;
        public IVE_InfiniteWheelScroll Scroll;
        public InfiniteWheelController Controller;
        public IVE_Settings.Carousel settingCarousel;
        public string error = "";

        public Carousel(IVE_Settings.Carousel setting, Transform parent)
        {
            settingCarousel = setting;
            Go = new GameObject(setting.id);
            Go.transform.SetParent(parent);
            Controller = Go.AddComponent<InfiniteWheelController>();
            Scroll = Go.AddComponent<IVE_InfiniteWheelScroll>();
            Scroll.wheelController = Controller;

            // One preset for each layout index, kept inactive: SetConfig instantiates them.
            int presets = 1;
            foreach (IVE_Settings.CarouselConfig config in setting.configList)
            {
                presets = Mathf.Max(presets, config.index + 1);
            }
            for (int i = 0; i < presets; i++)
            {
                GameObject preset = new GameObject("WheelConfig_" + i);
                preset.transform.SetParent(Go.transform);
                preset.SetActive(false);
                Scroll.WheelConfig.Add(preset.AddComponent<CurveConfig>());
            }

            GameObject voidItem = new GameObject("VoidItem");
            voidItem.transform.SetParent(Go.transform);
            voidItem.SetActive(false);
            Scroll.VoidItem = voidItem.AddComponent<InfiniteWheelItem>();
        }

        /// <summary>
        /// Builds the items that have no GameObject yet and puts them on the wheel; error lists the
        /// ones that failed.
        /// </summary>
        public void Load()
        {
            error = "";
            foreach (IVE_Settings.Item item in settingCarousel.itemList)
            {
                if (item.go)
                {
                    continue;
                }
                item.parentType = IVE_Settings.ParentType.CAROUSEL;
                IVE_Main.IVE_Loader.Load(item, null);
                if (item.error.Length > 0 || !item.go)
                {
                    error += item.error;
                    continue;
                }
                item.go.transform.SetParent(Go.transform);
                item.carouselControllerIndex = Controller.items.Count;
                Controller.items.Add(item.go.GetComponent<InfiniteWheelItem>());
            }
        }

        public void RemoveItem(string id)
        {
            int i = Controller.items.FindIndex(x => x && x.name == id);
            if (i >= 0)
            {
                Controller.items.RemoveAt(i);
            }
        }

        /// <summary>
        /// The item in front, or the detached one while it is out of the wheel.
        /// </summary>
        public IVE_Settings.Item GetSelectedItem()
        {
            GameObject g = Scroll.GetChoosenObject();
            if (!g)
            {
                return null;
            }
            IVE_Item item = g.GetComponent<IVE_Item>();
            return item ? item.Item : null;
        }

        /// <summary>
        /// Applies a layout: wheel preset and amplitude, pose and step time.
        /// </summary>
        public void Set(IVE_Settings.CarouselConfig config)
        {
            if (config == null)
            {
                return;
            }
            Scroll.SetConfig(config.index, config.amplitud);
            config.place.SetTransform(Go.transform);
            Controller.SecondsPerStep = config.steptime;
        }
    }
}
