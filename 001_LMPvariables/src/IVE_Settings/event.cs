/*
 * Describes one timed action of a sequence: its kind, the scene item it targets, its time window
 * and the live scene objects it drives. GetElement turns it into an XML event element whose
 * attributes depend on the type, CopyFrom and Equals copy and compare events, and the Is… helpers
 * sort the type into groups. SetForeground makes a carousel show its target item and leaves the
 * scroll detached or attached as it found it. For CustomFX, UpdateMaterials caches each renderer
 * slot's original material and a dissolve copy in parallel lists, and SetOriginalMaterial or
 * SetDissolveMaterial, after ValidateMaterials passes, swap whole renderers between them.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BezierSolution;
using UnityEngine;

namespace IVE_Settings
{
    [Serializable]
    public class Event
    {
        public EventType Type = EventType.ObjectHide;
        /// <summary>
        /// Waiting starts at -1 and Duration at 0; GetElement writes neither of them, and Duration
        /// is the time handed to OnForeground in SetForeground.
        /// </summary>
        public float Waiting = -1;
        public float Duration = 0;
        public string Item = "";
        public string Component = "";
        public string Field = "";
        public string Value = "";
        public Spline Spline = new Spline();
        public Carousel Carousel = new Carousel();
        /// <summary>
        /// Activable starts as an IVE_Activate built with null, so IsActivable depends entirely on
        /// that object's IsValid check.
        /// </summary>
        public IVE_Activate Activable = new IVE_Activate(null);
        public IVE_AnimatorManager Animation = null;
        public IVE_Pie_Manager PieManager = null;
        public IVE_Bar_Manager BarManager = null;
        public IVE_Graph_Manager GraphManager = null;
        /// <summary>
        /// Chart start state kept beside the managers; CopyFrom carries both over, but Equals does
        /// not compare them.
        /// </summary>
        public bool InitialChartIveLabelState = false;
        public int InitialChartIndex = 0;
        public GameObject Object3d = null;
        public Scene Scene = new Scene();
        public View View = new View();
        public AudioClip Audio = null;
        public IVE_Movie Movie;
        public IVE_Animation carouselAnimation = null;
        public Item carouselItem = null;
        public System.Collections.IEnumerator Coroutine = null;
        public Place initialPlace = new Place();
        /// <summary>
        /// The time window is written by GetElement with one decimal, compared by Equals with
        /// Mathf.Approximately, and used by Track.OrderByTime for sorting.
        /// </summary>
        public float StartTime = 0;
        public float EndTime = 0;
        public bool attachWithoutDetached = false;
        public bool initialState = false;

        // Layers Support
        public int TrackIndex = 0;

        //IV-170
        [SerializeField]
        private System.Collections.Generic.List<CustomFxMaterials> OriginalMaterials = new System.Collections.Generic.List<CustomFxMaterials>();
        /// <summary>
        /// The three material lists run in parallel: entry n in each refers to the same renderer
        /// instance id and material slot, in the order UpdateMaterials walks
        /// GetComponentsInChildren.
        /// </summary>
        [SerializeField]
        public System.Collections.Generic.List<CustomFxMaterials> CurrentMaterials = new System.Collections.Generic.List<CustomFxMaterials>();
        [SerializeField]
        public System.Collections.Generic.List<CustomFxMaterials> DissolveMaterials = new System.Collections.Generic.List<CustomFxMaterials>();

        /// <summary>
        /// Last non-empty segment of Item, split on either slash, so "a/b/c" and "a\b\c" both give
        /// "c". An Item that is empty or only slashes gives "".
        /// </summary>
        public string SimpleItemName()
        {
            
            string[] path = Item.Split(new[] {Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries);

            // Only the last segment is trimmed, so "a/ b " gives "b".
            return path.Length == 0 ? "" : path[path.Length-1].Trim();
        }

        /// <summary>
        /// Always adds a type attribute, then per type the time window and some of component, field
        /// and value. A type not named in the switch gets only the type attribute, and Item,
        /// Waiting and Duration are never written here.
        /// </summary>
        public XElement GetElement()
        {
            XElement element = new XElement("event");
            element.Add(new XAttribute("type", Type.ToString()));

            switch (Type)
            {
                case EventType.CameraMove:                    
                    ElementTimeAndWaiting(ref element);

                    // The value attribute is added only when Value converts to true through
                    // SettingManager.ConvertToBool, so a value that converts to false is left out
                    // instead of being written.
                    if (SettingManager.ConvertToBool(Value))
                    {
                        element.Add(new XAttribute("value", Value));                        
                    }
                    break;
                case EventType.ObjectReset:
                case EventType.ObjectResetState:
                    ElementTimeAndWaiting(ref element);
                    break;                
                case EventType.ObjectMove:
                    ElementTimeAndWaiting(ref element);

                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;                
                case EventType.CarouselScroll:
                    ElementTimeAndWaiting(ref element);

                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;                    
                case EventType.CarouselScrollTo:
                    ElementTimeAndWaiting(ref element);
                    element.Add(new XAttribute("value", Value));
                    break;
                case EventType.CarouselSet:
                    ElementTimeAndWaiting(ref element);
                    element.Add(new XAttribute("value", Value));
                    break;                
                case EventType.CarouselDetach:
                    ElementTimeAndWaiting(ref element);
                    break;
                case EventType.CarouselAttach:
                    ElementTimeAndWaiting(ref element);
                    break;
                case EventType.Spline:
                    ElementTimeAndWaiting(ref element);                    
                    break;
                case EventType.AnimationPlay:
                case EventType.AnimationPlayBack:
                    ElementTimeAndWaiting(ref element);
                    break;
                case EventType.ObjectShow:
                case EventType.ObjectHide:
                case EventType.AnimationReset:
                case EventType.SceneSet:
                case EventType.ViewSet:
                case EventType.ChartSet:
                    ElementTimeAndWaiting(ref element);
                    break;
                // CustomFX, MoviePlay, ChartSwitch and ChartAnimation write the full component,
                // field and value set; ChartIndex writes field and value, and ChartShowLabel
                // writes only value.
                case EventType.CustomFX:
                    ElementTimeAndWaiting(ref element);
                    element.Add(new XAttribute("component", Component));
                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;
                case EventType.AudioPlay:
                    ElementTimeAndWaiting(ref element);
                    break;
                case EventType.MoviePlay:
                    ElementTimeAndWaiting(ref element);
                    element.Add(new XAttribute("component", Component));
                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;                    
                case EventType.ChartSwitch:
                    ElementTimeAndWaiting(ref element);
                    element.Add(new XAttribute("component", Component));
                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;
                case EventType.ChartAnimation:
                    ElementTimeAndWaiting(ref element);
                    element.Add(new XAttribute("component", Component));
                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;
                case EventType.ChartIndex:
                    ElementTimeAndWaiting(ref element);                    
                    element.Add(new XAttribute("field", Field));
                    element.Add(new XAttribute("value", Value));
                    break;
                case EventType.ChartShowLabel:
                    ElementTimeAndWaiting(ref element);                    
                    element.Add(new XAttribute("value", Value));
                    break;
            }

            return element;
        }

        /// <summary>
        /// Writes only start_time and end_time, each formatted with one decimal under the current
        /// culture, so 3 gives "3.0" and 1.26 gives "1.3".
        /// </summary>
        private void ElementTimeAndWaiting(ref XElement e)
        {
            e.Add(new XAttribute("start_time", StartTime.ToString("0.0")));
            e.Add(new XAttribute("end_time", EndTime.ToString("0.0")));
        }

        /// <summary>
        /// Assigns the descriptive fields and scene references from other. TrackIndex, Coroutine,
        /// attachWithoutDetached and the three material lists keep their current values.
        /// </summary>
        public void CopyFrom(Event other)
        {
            Type = other.Type;
            Duration = other.Duration;
            Waiting = other.Waiting;
            Item = other.Item;
            Component = other.Component;
            Field = other.Field;
            Value = other.Value;
            Carousel = other.Carousel;
            Activable = other.Activable;
            Animation = other.Animation;            
            BarManager = other.BarManager;
            GraphManager = other.GraphManager;
            PieManager = other.PieManager;
            InitialChartIndex = other.InitialChartIndex;
            InitialChartIveLabelState = other.InitialChartIveLabelState;
            Object3d = other.Object3d;            
            Scene = other.Scene;
            View = other.View;
            Audio = other.Audio;
            Movie = other.Movie;
            Spline = other.Spline;
            StartTime = other.StartTime;
            EndTime = other.EndTime;
            initialState = other.initialState;
            initialPlace = other.initialPlace;
            carouselItem = other.carouselItem;
            carouselAnimation = other.carouselAnimation;
        }

        /// <summary>
        /// Each reference is compared only when this side is non-null. When this side has a value
        /// and the other's is null, the events are not equal. Times are compared with
        /// Mathf.Approximately.
        /// </summary>
        public override bool Equals(object obj)
        {
            var e = obj as Event;
            if (e == null)
            {
                return false;
            }

            // Type and times are checked first, then the four strings by value. After that, each
            // scene reference is checked by a key: id for Spline, Carousel, Scene and View; g for
            // Activable; gameObject for the chart and animation managers; name for Audio; player
            // url plus item movie for Movie; and Object3d directly.
            if (Type != e.Type || !Mathf.Approximately(StartTime, e.StartTime) || !Mathf.Approximately(EndTime, e.EndTime) ||
                Item != e.Item || Component != e.Component || Field != e.Field || Value != e.Value ||                                 
                (Spline != null && (e.Spline == null || Spline.id != e.Spline.id)) || (Carousel != null && (e.Carousel == null || Carousel.id != e.Carousel.id)) ||
                (Activable != null && (e.Activable == null || Activable.g != e.Activable.g)) || 
                (BarManager != null && (e.BarManager == null || BarManager.gameObject != e.BarManager.gameObject)) ||
                (GraphManager != null && (e.GraphManager == null || GraphManager.gameObject != e.GraphManager.gameObject)) ||
                (PieManager != null && (e.PieManager == null || PieManager.gameObject != e.PieManager.gameObject)) ||
                (Animation != null && (e.Animation == null || Animation.gameObject != e.Animation.gameObject)) ||                
                (Object3d != null && Object3d != e.Object3d) ||                
                (Scene != null && (e.Scene == null || Scene.id != e.Scene.id)) ||               
                (Audio != null && (e.Audio == null || Audio.name != e.Audio.name)) ||
                (Movie != null && (e.Movie == null || Movie.MoviePlayer.url != e.Movie.MoviePlayer.url || !Movie.item.movie.Equals(e.Movie.item.movie))) ||
                (View != null && (e.View == null || View.id != e.View.id)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns object's reference-based hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the first chart manager that passes Unity's object truth test, checked in the
        /// order Bar, Graph, Pie; returns null when none passes.
        /// </summary>
        public IVE_AnyChart_Manager GetChartManager()
        {
            if (BarManager)
            {
                return BarManager;
            }
            if (GraphManager)
            {
                return GraphManager;
            }
            if (PieManager)
            {
                return PieManager;
            }
            return null;
        }

        public bool IsActivable()
        {
            return (Activable != null && Activable.IsValid());
        }

        /// <summary>
        /// Needs both a live WheelCarousel and a type from the carousel group; SetForeground
        /// depends on this check before it dereferences Carousel.WheelCarousel.
        /// </summary>
        public bool IsCarousel()
        {
            if (Carousel == null || Carousel.WheelCarousel == null)
            {
                return false;
            }

            return (Type == EventType.CarouselSet || Type == EventType.CarouselScroll || Type == EventType.CarouselScrollTo ||
                Type == EventType.CarouselDetach || Type == EventType.CarouselAttach);
        }

        /// <summary>
        /// IsChart and IsObject are pure type checks; they do not look at any scene object.
        /// </summary>
        public bool IsChart()
        {
            return (Type == EventType.ChartAnimation || Type == EventType.ChartSet || Type == EventType.ChartSwitch || Type == EventType.ChartIndex ||
                Type == EventType.ChartShowLabel);
        }

        public bool IsObject()
        {
            return (Type == EventType.ObjectMove || Type == EventType.ObjectShow || Type == EventType.ObjectHide || Type == EventType.ObjectReset ||
                Type == EventType.ObjectResetState);
        }

        /// <summary>
        /// Reads Value as a step count and clamps it to at least 1, writing "1" back into Value
        /// when clamped: "0" or "-2" give 1 and Value becomes "1", while "3" gives 3 and Value
        /// stays "3".
        /// </summary>
        public int CarouselStepByValue()
        {
            int step = SettingManager.ConvertToInt(Value);

            if (step <= 1)
            {
                step = 1;
                Value = "1";
            }

            return step;
        }

        /// <summary>
        /// Runs carouselAnimation.OnForeground on carouselItem over Duration inside a Detach/Attach
        /// pair, then restores the scroll's previous choice and detached state. Only IsCarousel is
        /// checked, so carouselItem and carouselAnimation must already be set.
        /// </summary>
        public void SetForeground()
        {
            if (!IsCarousel())
            {
                return;
            }

            // Recorded before anything changes, so the original detached state can be restored at
            // the end.
            bool detached = Carousel.WheelCarousel.Scroll.detached;

            var currentCarouselItem = Carousel.WheelCarousel.Scroll.GetChoosenObject();
            if (currentCarouselItem == null)
            {
                // With nothing chosen there is no current item to compare with or to return to, so
                // nothing is done.
                return;
            }

            // currentcarouselitem is the target object
            if (currentCarouselItem == carouselItem.go)
            {
                // No Events will generated from scroll
                if (detached)
                {
                    carouselAnimation.OnForeground(carouselItem, Duration);
                }
                else
                {
                    Carousel.WheelCarousel.Scroll.Detach();
                    carouselAnimation.OnForeground(carouselItem, Duration);
                    Carousel.WheelCarousel.Scroll.Attach();
                }
            }
            else
            {
                // This function should cause a event in the case sequencer is attached
                if (detached)
                {
                    Carousel.WheelCarousel.Scroll.Attach();
                }

                // Selects the target by its id; the previous choice stays in currentCarouselItem
                // and is restored by name below.
                Carousel.WheelCarousel.Scroll.SetObject(carouselItem.id);

                // No Events will generated from scroll
                Carousel.WheelCarousel.Scroll.Detach();
                carouselAnimation.OnForeground(carouselItem, Duration);
                Carousel.WheelCarousel.Scroll.Attach();

                // Returning the choosed object
                Carousel.WheelCarousel.Scroll.SetObject(currentCarouselItem.name);
                // If the scroll was detached on entry it is detached again and the previous item's
                // IVE_Animation is set to 1, so the scroll ends in the same detached state it
                // started in.
                if (detached)
                {
                    // No Events will generated from scroll
                    Carousel.WheelCarousel.Scroll.Detach();
                    currentCarouselItem.GetComponent<IVE_Animation>().Set(1);
                }
            }
        }

        /// <summary>
        /// Drops a leading "carousels" folder, in any letter case, from Item and rejoins the rest
        /// with Path.Combine. For example, "Carousels/Wheel/Slot" becomes "Wheel" and "Slot" joined
        /// by the platform separator. Empty entries are kept, so "/carousels/x" has an empty first
        /// segment and stays unchanged.
        /// </summary>
        public void CarouselPath()
        {
            string[] folders = this.Item.Split(new[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
            if (folders[0].ToLower().Equals("carousels"))
            {
                string path = folders[1];
                for (int i = 2; i < folders.Length; i++)
                {
                    path = Path.Combine(path, folders[i]);
                }
                this.Item = path;
            }
        }

        /// <summary>
        /// Requires Object3d to be set. Walks every Renderer under it and every material slot to
        /// fill the three lists: a changed slot count rebuilds them all, and an equal count
        /// refreshes them in place.
        /// </summary>
        public void UpdateMaterials()
        {
            var renderers = Object3d.GetComponentsInChildren<Renderer>();

            // Example: renderers with 2 and 1 materials give 3, and entries 0, 1 and 2 map to
            // first slot 0, first slot 1 and second slot 0.
            var materialCount = 0;
            foreach (var renderer in renderers)
            {
                materialCount += renderer.materials.Length;
            }
            
            if (OriginalMaterials.Count != materialCount)
            {
                OriginalMaterials = new System.Collections.Generic.List<CustomFxMaterials>();
                CurrentMaterials = new System.Collections.Generic.List<CustomFxMaterials>();
                DissolveMaterials = new System.Collections.Generic.List<CustomFxMaterials>();
                foreach (var renderer in renderers)
                {
                    for (int i = 0; i < renderer.materials.Length; i++)
                    {
                        OriginalMaterials.Add(new CustomFxMaterials { instanceId = renderer.GetInstanceID(), material = renderer.materials[i], materialIndex = i });
                        CurrentMaterials.Add(new CustomFxMaterials { instanceId = renderer.GetInstanceID(), material = renderer.materials[i], materialIndex = i });
                        // Each rebuild makes a fresh dissolve copy for every slot, so new Material
                        // instances are created every time.
                        DissolveMaterials.Add(new CustomFxMaterials { instanceId = renderer.GetInstanceID(), material = SetFxDissolve(renderer.materials[i]), materialIndex = i });
                    }
                }
            }
            else
            {
                var index = 0;
                for (int j = 0; j < renderers.Length; j++)
                {
                    for (int k = 0; k < renderers[j].materials.Length; k++)
                    {
                        // An original that is missing or destroyed is taken from the renderer
                        // again and its dissolve copy is remade. An existing original is kept, so
                        // a renderer that is currently showing its dissolve copy does not
                        // overwrite the stored original.
                        if (!OriginalMaterials[index].material)
                        {
                            OriginalMaterials[index].material = renderers[j].materials[k];
                            DissolveMaterials[index].material = SetFxDissolve(OriginalMaterials[index].material);
                        }

                        // Ids and slot indices are rewritten on each pass, so lookups by instance
                        // id and slot match the current renderers even when they are not the ones
                        // cached earlier.
                        OriginalMaterials[index].instanceId = DissolveMaterials[index].instanceId = CurrentMaterials[index].instanceId = renderers[j].GetInstanceID();
                        OriginalMaterials[index].materialIndex = DissolveMaterials[index].materialIndex = CurrentMaterials[index].materialIndex = k;
                        // CurrentMaterials is reset to the original on every refresh.
                        CurrentMaterials[index].material = OriginalMaterials[index].material;

                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a material from the "Dissolve" template in Resources and carries over the
        /// Standard-shader look of original: its textures, color, smoothness, metallic, specular
        /// highlights and render queue. Missing properties fall back to null textures, white with
        /// alpha 0, 0 for the floats, and specular on.
        /// </summary>
        private Material SetFxDissolve(Material original)
        {
            Texture bumpMap = null, mainTexture = null, metallicMap = null;
            Color color = original.HasProperty("_Color") ? original.GetColor("_Color") : new Color(1f, 1f, 1f, 0f);
            // Smoothness comes from _GlossMapScale when either gloss-map keyword is enabled and
            // from _Glossiness otherwise; a missing property gives 0.
            float glossiness = original.IsKeywordEnabled("_METALLICGLOSSMAP") ? (original.HasProperty("_GlossMapScale") ? original.GetFloat("_GlossMapScale") : 0f) : 
                (original.IsKeywordEnabled("_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A") ? (original.HasProperty("_GlossMapScale") ? original.GetFloat("_GlossMapScale") : 0f) : 
                (original.HasProperty("_Glossiness") ? original.GetFloat("_Glossiness") : 0f));
            float metallic = original.HasProperty("_Metallic") ? original.GetFloat("_Metallic") : 0f;
            float specular = original.HasProperty("_SpecularHighlights") ? original.GetFloat("_SpecularHighlights") : 1f;

            if (original.HasProperty("_BumpMap"))
            {
                bumpMap = original.GetTexture("_BumpMap");
            }

            if (original.HasProperty("_MainTex"))
            {
                mainTexture = original.GetTexture("_MainTex");
            }

            if (original.HasProperty("_MetallicGlossMap"))
            {
                metallicMap = original.GetTexture("_MetallicGlossMap");
            }

            var newMaterial = new Material(Resources.Load("Dissolve") as Material);

            newMaterial.SetTexture("_BumpMap", bumpMap);
            newMaterial.SetTexture("_MainTex", mainTexture);
            newMaterial.SetTexture("_MetallicGlossMap", metallicMap);
            newMaterial.SetColor("_Color", color);
            newMaterial.SetFloat("_Glossiness", glossiness);
            newMaterial.SetFloat("_Metallic", metallic);

            // Specular is reduced to on or off: any positive value turns highlights on and stores
            // 1, and anything else enables _SPECULARHIGHLIGHTS_OFF and stores 0.
            if (specular > 0)
            {
                newMaterial.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
                newMaterial.SetFloat("_SpecularHighlights", 1f);
            }
            else
            {
                newMaterial.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                newMaterial.SetFloat("_SpecularHighlights", 0f);
            }

            // Object Transparency Support
            newMaterial.renderQueue = original.renderQueue;

            return newMaterial;
        }
        
        /// <summary>
        /// Finds the cached entry for a renderer instance id and slot, or returns null when no
        /// entry matches; GetDissolveMaterial does the same lookup on the dissolve list.
        /// </summary>
        private Material GetOriginalMaterial(int instanceId, int materialIndex)
        {
            var fxMaterial = OriginalMaterials.Find(x => x.instanceId == instanceId && x.materialIndex == materialIndex);

            return fxMaterial != null ? fxMaterial.material : null;
        }

        private Material GetDissolveMaterial(int instanceId, int materialIndex)
        {
            var fxMaterial = DissolveMaterials.Find(x => x.instanceId == instanceId && x.materialIndex == materialIndex);

            return fxMaterial != null ? fxMaterial.material : null;
        }

        /// <summary>
        /// Returns false when Object3d is unset or Value is neither "dissolve" nor "standard" in
        /// any letter case. If any slot has no usable original, one UpdateMaterials call refreshes
        /// every slot, so the loop stops there; in both of these cases the result is true.
        /// </summary>
        private bool ValidateMaterials()
        {
            if (!Object3d)
            {
                return false;
            }

            if (Value.ToLower() != "dissolve" && Value.ToLower() != "standard")
            {
                return false;
            }

            var renderers = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    if (!GetOriginalMaterial(renderer.GetInstanceID(), i))
                    {
                        UpdateMaterials();                       
                        return true;                        
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Flattens the renderers' current materials in the same child order, so the list reflects
        /// what the swap just assigned.
        /// </summary>
        private System.Collections.Generic.List<Material> GetMaterials()
        {
            var materials = new System.Collections.Generic.List<Material>();
            foreach (var renderer in Object3d.GetComponentsInChildren<Renderer>())
            {
                foreach (var mat in renderer.materials)
                {
                    materials.Add(mat);
                }
            }

            return materials;
        }

        /// <summary>
        /// Puts each slot's cached original back on its renderer and returns the flattened result;
        /// an empty list means validation failed and nothing was changed.
        /// </summary>
        public System.Collections.Generic.List<Material> SetOriginalMaterial()
        {
            if (!ValidateMaterials())
            {
                return new System.Collections.Generic.List<Material>();
            }

            var renderers = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                var materials = new System.Collections.Generic.List<Material>();
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    materials.Add(GetOriginalMaterial(renderer.GetInstanceID(), i));
                }

                // The whole array is assigned at once, because Renderer.materials returns an array
                // and changing only its elements does not update the renderer.
                renderer.materials = materials.ToArray();
            }

            return GetMaterials();
        }

        /// <summary>
        /// Same walk as SetOriginalMaterial, but it assigns the dissolve copies instead of the
        /// originals.
        /// </summary>
        public System.Collections.Generic.List<Material> SetDissolveMaterial()
        {
            if (!ValidateMaterials())
            {
                return new System.Collections.Generic.List<Material>();
            }

            var renderers = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                var materials = new System.Collections.Generic.List<Material>();
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    materials.Add(GetDissolveMaterial(renderer.GetInstanceID(), i));
                }

                renderer.materials = materials.ToArray();
            }

            return GetMaterials();
        }
    }
}
