using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace IVE_Settings
{
    /// <summary>
    /// One scene of the project XML (scene[@id]): its GameObject with the children Object3D,
    /// Carousels, Views, Spline and Chart, the lists of what it holds and which view and carousel
    /// are current.
    /// </summary>
    [Serializable]
    public class Scene
    {
        public string id = "";
        public GameObject Go;
        public GameObject Object3D;
        public GameObject Carousels;
        public GameObject Views;
        public GameObject Spline;
        public GameObject Chart;
        public GameObject Light;
        public Environment environment = new Environment();
        public List<Item> object3dList = new List<Item>();
        public List<Carousel> carouselList = new List<Carousel>();
        public List<View> viewList = new List<View>();
        public List<IVE_AnimatorManager> animationList = new List<IVE_AnimatorManager>();
        public List<IVE_Activate> activableList = new List<IVE_Activate>();
        public List<Spline> Splines = new List<Spline>();
        public List<Timeline> Timelines = new List<Timeline>();
        public List<PerformerSettings> performer = new List<PerformerSettings>();
        public int currentView;
        public int currentCarousel = -1;
        public int editedItemIndex = -1;
        public XElement voiceRootElement;

        public Scene()
        {
        }

        public Scene(string id)
        {
            this.id = id;
            Go = new GameObject(id);
            Object3D = Child("Object3D");
            Carousels = Child("Carousels");
            Views = Child("Views");
            Spline = Child("Spline");
            Chart = Child("Chart");
            Light = Child("Light");
            UnityEngine.Light l = Light.AddComponent<UnityEngine.Light>();
            l.type = LightType.Directional;
        }

        private GameObject Child(string name)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(Go.transform);
            return g;
        }

        /// <summary>
        /// Finds an object by its path under the scene (e.g. "Object3D/item/child"). root is the
        /// item the object belongs to: the second level, or the third one under Carousels.
        /// </summary>
        public GameObject Find(string path, out GameObject root)
        {
            root = null;
            Transform t = Go.transform.Find(path);
            if (!t)
            {
                return null;
            }
            string[] parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            int depth = parts[0].Equals(Carousels.name, StringComparison.OrdinalIgnoreCase) ? 3 : 2;
            Transform r = t;
            for (int i = parts.Length; i > depth && r.parent; i--)
            {
                r = r.parent;
            }
            root = r.gameObject;
            return t.gameObject;
        }

        public List<Item> GetAllItems()
        {
            List<Item> list = new List<Item>(object3dList);
            foreach (Carousel c in carouselList)
            {
                list.AddRange(c.itemList);
            }
            return list;
        }

        public Item SetEditedItem(string itemId)
        {
            editedItemIndex = object3dList.FindIndex(x => x.id == itemId);
            return editedItemIndex >= 0 ? object3dList[editedItemIndex] : null;
        }

        #region CAROUSEL
        public Carousel GetCurrentCarousel()
        {
            if (currentCarousel < 0 || currentCarousel >= carouselList.Count)
            {
                return null;
            }
            return carouselList[currentCarousel];
        }

        public InfiniteWheel.Carousel GetCurrentWheelCarousel()
        {
            Carousel c = GetCurrentCarousel();
            return c != null ? c.WheelCarousel : null;
        }

        public CarouselConfig GetCurrentConfig()
        {
            Carousel c = GetCurrentCarousel();
            return c != null ? c.GetCurrentConfig() : null;
        }

        /// <summary>
        /// Shows only the carousel at index (none when out of range) and gives it to the gestures.
        /// With attach, an item taken out of the previous carousel goes back first.
        /// </summary>
        public Carousel SetCarousel(int index, bool attach = true)
        {
            if (attach && IVE_Gesture.carousel && IVE_Gesture.carousel.detached)
            {
                IVE_Gesture.carousel.Attach();
            }
            currentCarousel = index >= 0 && index < carouselList.Count ? index : -1;
            for (int i = 0; i < carouselList.Count; i++)
            {
                carouselList[i].go.SetActive(i == currentCarousel);
            }
            Carousel c = GetCurrentCarousel();
            IVE_Gesture.carousel = c != null ? c.WheelCarousel.Scroll : null;
            return c;
        }

        public Carousel SetCarousel(string carouselId, bool attach = true)
        {
            return SetCarousel(carouselList.FindIndex(x => x.id == carouselId), attach);
        }

        /// <summary>
        /// Keeps the current carousel if the current view lists it, else takes the view's first.
        /// </summary>
        public Carousel ViewCarousel(bool attach = true)
        {
            View v = currentView >= 0 && currentView < viewList.Count ? viewList[currentView] : null;
            if (v == null)
            {
                return SetCarousel(-1, attach);
            }
            Carousel c = GetCurrentCarousel();
            if (c != null && v.carousels.Contains(c.id))
            {
                return SetCarousel(currentCarousel, attach);
            }
            int index = -1;
            foreach (string carouselId in v.carousels)
            {
                index = carouselList.FindIndex(x => x.id == carouselId);
                if (index >= 0)
                {
                    break;
                }
            }
            return SetCarousel(index, attach);
        }

        /// <summary>
        /// The next carousel of the current view, wrapping from the last to the first.
        /// </summary>
        public Carousel NextCarousel(bool attach = true)
        {
            if (currentView < 0 || currentView >= viewList.Count)
            {
                return null;
            }
            List<string> ids = viewList[currentView].carousels;
            Carousel c = GetCurrentCarousel();
            int i = c != null ? ids.IndexOf(c.id) : -1;
            for (int n = 0; n < ids.Count; n++)
            {
                i = (i + 1) % ids.Count;
                int index = carouselList.FindIndex(x => x.id == ids[i]);
                if (index >= 0)
                {
                    return SetCarousel(index, attach);
                }
            }
            return c;
        }

        /// <summary>
        /// Puts every carousel in its current layout, then shows the current view's one.
        /// </summary>
        public void SetAllCarousel()
        {
            foreach (Carousel c in carouselList)
            {
                c.WheelCarousel.Set(c.GetCurrentConfig());
            }
            ViewCarousel(false);
        }
        #endregion

        /// <summary>
        /// Applies the scene's environment (render settings and its light).
        /// </summary>
        public void Init()
        {
            environment.Init(Light.transform);
        }

        /// <summary>
        /// Back to the state before the scene was shown: carousels at their start, none current.
        /// </summary>
        public void Reset()
        {
            foreach (Carousel c in carouselList)
            {
                c.Reset();
            }
            currentCarousel = -1;
            editedItemIndex = -1;
        }

        public void Clear()
        {
            foreach (Spline s in Splines)
            {
                s.Destroy();
            }
            object3dList.Clear();
            carouselList.Clear();
            viewList.Clear();
            animationList.Clear();
            activableList.Clear();
            Splines.Clear();
            Timelines.Clear();
            performer.Clear();
        }

        /// <summary>
        /// "vista N" with the first N not used by a view of the scene.
        /// </summary>
        public string ViewDefaultName()
        {
            int n = viewList.Count + 1;
            while (viewList.Exists(x => x.id == "vista " + n))
            {
                n++;
            }
            return "vista " + n;
        }

        /// <summary>
        /// Writes the scene's voice grammar (SRGS): a root rule with a phrase for each command that
        /// IVE_Grammar handles, made of fixed words (a scene, view, carousel item or book page by
        /// number, next or previous) and of the rules NomeVista, OggettoScena, OggettoCarousel and
        /// OggettoAnimazione, which the manager fills with the scene's names. Each of these holds a
        /// void item, so it is never empty.
        /// </summary>
        public void CreateVoiceFile(string path)
        {
            XNamespace ns = "http://www.w3.org/2001/06/grammar";
            voiceRootElement = new XElement(ns + "grammar",
                new XAttribute("version", "1.0"),
                new XAttribute(XNamespace.Xml + "lang", "it-IT"),
                new XAttribute("root", "Comando"),
                new XAttribute("tag-format", "semantics/1.0"),
                new XElement(ns + "rule", new XAttribute("id", "Comando"), new XAttribute("scope", "public"),
                    new XElement(ns + "one-of",
                        Command(ns, "Inquadra", "OggettoScena"),
                        Command(ns, "Inquadra", "Vista", "NomeVista"),
                        Command(ns, "Inquadra", "Vista", "Identificativo"),
                        Command(ns, "AzioneCarousel", "OggettoCarousel"),
                        Command(ns, "AzioneCarousel", "Identificativo"),
                        Command(ns, "AzioneCarousel"),
                        Command(ns, "Elemento", "Identificativo"),
                        Command(ns, "Elemento", "OggettoCarousel"),
                        Command(ns, "AzioneAnimazione", "Animazione", "OggettoAnimazione"))),
                Words(ns, "Inquadra", "inquadra", "inquadra"),
                Words(ns, "Vista", "vista", "vista", "scena", "scena"),
                Words(ns, "Identificativo", "uno", "1", "due", "2", "tre", "3", "quattro", "4", "cinque", "5", "sei", "6", "sette", "7",
                    "otto", "8", "nove", "9", "dieci", "10", "successiva", "successivo", "precedente", "precedente"),
                Words(ns, "AzioneCarousel", "scorri", "scroll", "abilita", "abilita", "disabilita", "disabilita", "pagina", "pagina"),
                Words(ns, "Elemento", "elemento", "elemento"),
                Words(ns, "AzioneAnimazione", "avvia", "abilita", "ferma", "disabilita", "ripristina", "ripristina"),
                Words(ns, "Animazione", "animazione", "animazione"),
                Names(ns, "NomeVista"),
                Names(ns, "OggettoScena"),
                Names(ns, "OggettoCarousel"),
                Names(ns, "OggettoAnimazione"));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
            doc.Add(voiceRootElement);
            doc.Save(path);
        }

        private static XElement Command(XNamespace ns, params string[] rules)
        {
            XElement item = new XElement(ns + "item");
            foreach (string r in rules)
            {
                item.Add(new XElement(ns + "ruleref", new XAttribute("uri", "#" + r)));
            }
            return item;
        }

        // words are pairs: spoken text, tag value
        private static XElement Words(XNamespace ns, string ruleId, params string[] words)
        {
            XElement oneof = new XElement(ns + "one-of");
            for (int i = 0; i + 1 < words.Length; i += 2)
            {
                oneof.Add(new XElement(ns + "item", words[i], new XElement(ns + "tag", "out=\"" + words[i + 1] + "\";")));
            }
            return new XElement(ns + "rule", new XAttribute("id", ruleId), oneof);
        }

        private static XElement Names(XNamespace ns, string ruleId)
        {
            return new XElement(ns + "rule", new XAttribute("id", ruleId),
                new XElement(ns + "one-of", new XElement(ns + "item", new XElement(ns + "ruleref", new XAttribute("special", "VOID")))));
        }
    }
}
