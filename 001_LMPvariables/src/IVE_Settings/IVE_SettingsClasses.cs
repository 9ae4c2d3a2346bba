/*
 * Holds the data behind a scene's timeline and environment and applies it to the running Unity
 * scene. Timeline keeps tracks of events, each track bound to one item. Reset sorts and times
 * those events, and Init then links every event to the scene object, view, spline, carousel, chart
 * or movie its track names, so Init needs a Scene whose lists are already filled. AddEvent and
 * GetEvent place and find events by track type and item, while GetElement, SetElement, CopyFrom
 * and Equals save, copy and compare tracks in list order. Environment mirrors the main camera's
 * clear settings and RenderSettings: SetFromEnv reads them, Set writes them back, and GetElement
 * and SetFromElement store them as XML.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Xml.Linq;
using System;
using System.Linq;
using UnityEngine.UI;
using BezierSolution;
using TMPro;

namespace IVE_Settings
{
    /// <summary>
    /// A timeline stores its events per track. OrderedEvents, Duration and Version are derived from
    /// Tracks by Reset and SetLenght, so after Tracks is edited they keep their old values until
    /// one of those runs again.
    /// </summary>
    [System.Serializable]
    public class Timeline : ITimelineType
    {
        public string id = "";
        public List<Track> Tracks = new List<Track>();
        /// <summary>
        /// Stays 1.0 unless some track carries a higher version; see SetVersion.
        /// </summary>
        public float Version { get; protected set; }

        public bool playing;
        public float Duration;
        /// <summary>
        /// SetLenght replaces this with a new list on every call, so a reference kept across calls
        /// does not see the new order.
        /// </summary>
        public List<Event> OrderedEvents { get; protected set; } = new List<Event>();
        /// <summary>
        /// The first chart cluster found while SetChart or SetCustomFX link events, in track order.
        /// Reset clears it and CopyFrom assigns it as is.
        /// </summary>
        public BelneTec.Cluster FirstCluster;

        //flag to use with carousel events
        private int lastDetached = -1;


        #region INIT INHERITANCE

        /// <summary>
        /// Reset runs first, so tracks are sorted, events get their Item from their track, and
        /// Duration and OrderedEvents are rebuilt before any event is linked to scene objects.
        /// With updateOldVersion, a timeline of version 1 or less (an old-form chain) is then laid
        /// out from its events' time and waiting, and Duration and OrderedEvents follow its times.
        /// </summary>
        public void Init(Scene parent, bool updateOldVersion)
        {
            Reset();
            for (int i = 0; i < Tracks.Count; i++)
            {
                Track track = Tracks[i];
                // Each case resolves a scene reference from the track's item name. A name that
                // matches nothing leaves the event's reference null.
                switch (track.Type)
                {
                    // Object tracks go through SetCustomFX too, which records the object's
                    // starting pose and active state for these events.
                    case TrackType.Object:
                        for (int j = 0; j < track.Events.Count; j++)
                        {
                            Event evt = track.Events[j];
                            SetCustomFX(ref evt, parent);
                        }
                        break;
                    case TrackType.Chart:
                        for (int j = 0; j < track.Events.Count; j++)
                        {
                            Event evt = track.Events[j];
                            SetChart(ref evt, parent);
                        }
                        break;
                    case TrackType.Scene:
                        foreach (Event evt in track.Events)
                        {
                            // Scenes are looked up through the global manager rather than the
                            // parent scene, so a track can name any scene that manager knows.
                            evt.Scene = IVE_Main.manager.GetSceneById(track.SimpleItemName());
                        }
                        break;
                    case TrackType.View:
                        foreach (Event evt in track.Events)
                        {
                            evt.View = parent.viewList.Find(x => x.id == track.SimpleItemName());
                        }
                        break;
                    case TrackType.Camera:
                        for (int j = 0; j < track.Events.Count; j++)
                        {
                            Event evt = track.Events[j];
                            SetCameraMove(ref evt, parent);
                        }
                        break;
                    case TrackType.Movie:
                        for (int j = 0; j < track.Events.Count; j++)
                        {
                            Event evt = track.Events[j];
                            SetMovie(ref evt, parent);
                        }
                        break;
                    case TrackType.Animation:
                        foreach (Event evt in track.Events)
                        {
                            // Animations are matched by name, while views, splines and carousels
                            // are matched by id.
                            evt.Animation = parent.animationList.Find(x => x.name == track.SimpleItemName());
                        }
                        break;
                    case TrackType.Spline:
                        foreach (Event evt in track.Events)
                        {
                            evt.Spline = parent.Splines.Find(x => x.id == track.SimpleItemName());
                        }
                        break;
                    case TrackType.CustomFX:
                        for (int j = 0; j < track.Events.Count; j++)
                        {
                            Event evt = track.Events[j];
                            SetCustomFX(ref evt, parent);
                        }
                        break;
                    case TrackType.Carousel:
                        lastDetached = -1;
                        // A carousel no longer in the scene (removed or renamed since) leaves the
                        // event's Carousel null, as the other lookups do, and positions nothing.
                        for (int j = 0; j < track.Events.Count; j++)
                        {
                            Event evt = track.Events[j];
                            switch (evt.Type)
                            {
                                case EventType.CarouselSet:
                                case EventType.CarouselScrollTo:
                                    evt.Carousel = parent.carouselList.Find(x => x.id == track.SimpleItemName());
                                    // A non-empty Value is handed to SetObject when the event is
                                    // linked; an empty Value positions nothing.
                                    if (evt.Value.Length > 0)
                                    {
                                        evt.Carousel?.WheelCarousel.Scroll.SetObject(evt.Value);
                                    }
                                    break;
                                case EventType.CarouselScroll:
                                    evt.Carousel = parent.carouselList.Find(x => x.id == track.SimpleItemName());
                                    // Field decides the direction: "left" in any letter case gives
                                    // the positive step count, and any other text gives the
                                    // negative one. For example, a step of 2 with Field "Left"
                                    // calls SetByStep(2), and with "right" it calls SetByStep(-2).
                                    int num = evt.CarouselStepByValue() ;
                                    if (evt.Field.ToLower() == "left")
                                    {
                                        evt.Carousel?.WheelCarousel.Scroll.SetByStep(num);
                                    }
                                    else
                                    {
                                        evt.Carousel?.WheelCarousel.Scroll.SetByStep(-num);
                                    }
                                    break;
                                case EventType.CarouselDetach:
                                    // Detach records its index in lastDetached so a later Attach
                                    // on the same track can reuse the item and animation it took.
                                    // Each carousel track starts again from -1.
                                    evt.Carousel = parent.carouselList.Find(x => x.id == track.SimpleItemName());
                                    evt.Carousel?.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                                    evt.SetForeground();
                                    lastDetached = j;
                                    break;
                                case EventType.CarouselAttach:
                                    evt.Carousel = parent.carouselList.Find(x => x.id == track.SimpleItemName());
                                    // Reset has sorted the events by time, so the latest earlier
                                    // Detach wins. With Detach at index 1, Detach at 3 and Attach
                                    // at 5, the attach takes the item of event 3. An Attach with
                                    // no earlier Detach is only flagged and gets no item here.
                                    if (lastDetached >= 0)
                                    {
                                        evt.carouselItem = track.Events[lastDetached].carouselItem;
                                        evt.carouselAnimation = track.Events[lastDetached].carouselAnimation;
                                        evt.attachWithoutDetached = false;
                                    }
                                    else
                                        evt.attachWithoutDetached = true;
                                    break;
                            }
                        }
                        break;

                }
            }
            if (updateOldVersion)
            {
                IVE_Timeline.Instance.InitTimeline(this);
                SetLenght();
            }
        }
        /// <summary>
        /// Clears per-run state and re-derives everything from Tracks. Each track's events are
        /// sorted and given the track's Item, and carousels and movie steps are reset. Then
        /// SetLenght, SetVersion and OrderByTime run in that order.
        /// </summary>
        public void Reset()
        {
            FirstCluster = null;
            lastDetached = -1;

            foreach (Track track in Tracks)
            {
                track.OrderByTime();
                foreach (Event evt in track.Events)
                {
                    // Events take their Item from their track, so an event moved to another track
                    // needs a Reset before Init looks it up by name.
                    evt.Item = track.Item;

                    if (evt.IsCarousel())
                    {
                        evt.Carousel.Reset();
                    }

                    // Movie is set by an earlier Init. Unity's object check skips events with no
                    // movie or with a destroyed one.
                    if (evt.Type == EventType.MoviePlay && evt.Movie)
                    {
                        evt.Movie.item.step.Clear();
                    }
                }

            }

            SetLenght();
            SetVersion();
            OrderByTime();
        }

        /// <summary>
        /// Each event's Duration is set to EndTime minus StartTime, and the timeline Duration
        /// becomes the largest EndTime seen, never less than 0. For example, events 2–5 and 4–9
        /// give durations 3 and 5 and a timeline Duration of 9. An event ending before it starts
        /// gets a negative Duration; one ending at 0 or before keeps its Duration, as an old-form
        /// chain's event does until InitTimeline lays it out.
        /// </summary>
        public void SetLenght()
        {
            OrderedEvents.Clear();
            Duration = 0;

            foreach (Track track in Tracks)
            {
                foreach (Event evt in track.Events)
                {
                    if (evt.EndTime > 0)
                        evt.Duration = evt.EndTime - evt.StartTime;
                    if (evt.EndTime > Duration)
                    {
                        Duration = evt.EndTime;
                    }
                    OrderedEvents.Add(evt);
                }
            }
            //tranforma a lista de eventos em uma unica lista ordenada por horario de inicio
            OrderedEvents = OrderedEvents.OrderBy(e => e.StartTime).ThenBy(x => x.EndTime).ToList();
        }

        /// <summary>
        /// Takes the version of the first track, in list order, whose version exceeds 1.0. For
        /// example, tracks at 1.0, 2.0 and 3.0 give 2.0. With no higher track, or no tracks at all,
        /// the version stays 1.0.
        /// </summary>
        private void SetVersion()
        {
            Version = 1.0f;
            foreach (Track track in Tracks)
            {
                if (track.Version > 1.0f)
                {
                    Version = track.Version;
                    break;
                }
            }
        }

        /// <summary>
        /// Sorts the events in every track by start time, then end time. It then sorts the tracks
        /// by their first event's start and their last event's end. With no tracks, or with every
        /// track empty, the track order is left as it is.
        /// </summary>
        public void OrderByTime()
        {
            if (Tracks.Count == 0)
            {
                return;
            }

            // eventsCount only records the largest event count, to tell whether any track has
            // events at all.
            int eventsCount = 0;
            foreach (Track track in Tracks)
            {
                if (track.Events.Count > eventsCount)
                {
                    eventsCount = track.Events.Count;
                }

                if (track.Events.Count > 0)
                {
                    track.Events = track.Events.OrderBy(e => e.StartTime).ThenBy(x => x.EndTime).ToList();
                }
            }
            if (eventsCount == 0)
            {
                return;
            }

            // An empty track has null keys, and OrderBy on nullable floats places those before any
            // track that has events.
            Tracks = Tracks.OrderBy(o => o.Events.FirstOrDefault()?.StartTime).ThenBy(x => x.Events.LastOrDefault()?.EndTime).ToList();
        }

        /// <summary>
        /// Links a movie event to the IVE_Movie on its scene object and copies the event's settings
        /// onto that movie. Value holds play-on-object and the material index, Field holds the
        /// horizontal and vertical flips, and Component holds the movie path.
        /// </summary>
        private void SetMovie(ref Event e, Scene parent)
        {
            GameObject last;
            GameObject obj = parent.Find(e.Item, out last);
            // The found object must also be registered in object3dList. Otherwise no movie is
            // found here and, if Movie is still null, the method returns before parsing anything.
            if (obj)
            {
                Item item = parent.object3dList.Find(x => x.go == obj);
                if (item != null)
                {
                    e.Movie = item.go.GetComponent<global::IVE_Movie>();
                }
            }
            if (e.Movie == null)
            {
                return;
            }

            // Value is split as a string vector. Element 0 is read as a bool, and element 1 is
            // parsed as the material index, which becomes 0 when it is not a number.
            String[] values = (String[])Engine.setting.getValFromString("VectorString", e.Value);
            e.Movie.item.movie.playOnObject = SettingManager.ConvertToBool(values[0].Trim());
            Int32.TryParse(values[1].Trim(), out e.Movie.item.movie.materialIndex);
            e.Movie.item.movie.path = e.Component;

            values = (String[])Engine.setting.getValFromString("VectorString", e.Field);
            e.Movie.item.movie.flipHorizontal = SettingManager.ConvertToBool(values[0].Trim());
            e.Movie.item.movie.flipVertical = SettingManager.ConvertToBool(values[1].Trim());

            // IVE_Timeline receives the event in either case; the flag only chooses which of its
            // calls is made.
            if (e.Movie.item.movie.playOnObject == true)
            {
                IVE_Timeline.Instance.SetObjectToPlay(e);
            }
            else
            {
                IVE_Timeline.Instance.PlayOnObjectOff(e);
            }
        }

        /// <summary>
        /// Resolves a camera move's target. It looks first for a view with the item's id, then for
        /// a spline of that id, which becomes a new View at the spline object's position and
        /// rotation after spl.Reset. A name matching neither leaves View null.
        /// </summary>
        public void SetCameraMove(ref Event e, Scene parent)
        {
            // try to find a view with the current item id
            string id = e.SimpleItemName();
            e.View = parent.viewList.Find(x => x.id == id);
            // if didn't find it, try to find a spline
            if (e.View == null)
            {
                var spl = parent.Splines.Find(x => x.id == id);
                if (spl != null)
                {
                    // create a view copying the spline position
                    e.View = new View(id, parent.Views.transform);
                    spl.Reset();
                    e.View.camera.pos = spl.Obj.position;    // spline's object position
                    e.View.camera.rot = spl.Obj.eulerAngles; // spline's object rotation
                }
            }
            // Every camera move acts on the main camera's object, whatever the item is.
            e.Object3d = UnityEngine.Camera.main.gameObject;

            // Value is rewritten as the text "true" or "false", in whatever form ConvertToBool
            // accepted it.
            e.Value = SettingManager.ConvertToBool(e.Value).ToString().ToLower();
        }

        /// <summary>
        /// Finds the chart object and takes whichever bar, graph and pie managers sit under it. It
        /// records the label visibility and the starting index from the manager GetChartManager
        /// returns. For InfoStand chart animations it also sets the stand scores.
        /// </summary>
        private void SetChart(ref Event e, Scene parent)
        {
            GameObject lastItem;
            e.Object3d = parent.Find(e.Item, out lastItem);
            if (e.Object3d != null)
            {
                e.BarManager = e.Object3d.GetComponentInChildren<IVE_Bar_Manager>();
                e.GraphManager = e.Object3d.GetComponentInChildren<IVE_Graph_Manager>();
                e.PieManager = e.Object3d.GetComponentInChildren<IVE_Pie_Manager>();

                var currentManager = e.GetChartManager();
                if (currentManager != null)
                {
                    e.InitialChartIveLabelState = currentManager.IveLabel.Show;
                    // A ChartIndex event takes its starting index from Value instead of the chart;
                    // text that is not a number gives 0.
                    if (e.Type == EventType.ChartIndex)
                        int.TryParse(e.Value, out e.InitialChartIndex);
                    else
                        e.InitialChartIndex = currentManager.CurrentDateIndex;
                }

                var cluster = IVE_MainChart.ChartData?.GetClusterFromGameObject(e.Object3d);

                            // The first cluster found fills FirstCluster. A null cluster leaves it
                            // empty, so a later event can fill it.
                            if (FirstCluster == null)
                            {
                                FirstCluster = cluster;
                            }

                // No cluster while the charts are not loaded, or for an object that is no chart.
                if (cluster != null && cluster.Type == BelneTec.DataSetType.InfoStand && e.Type == EventType.ChartAnimation)
                {
                    // Random chart
                    if (SettingManager.ConvertToBool(e.Field))
                    {
                        // Each stand gets a random score between its format's MinValue and
                        // MaxValue.
                        foreach (var stand in cluster.Stands)
                        {
                            stand.Score = UnityEngine.Random.Range(stand.StandFormat.MinValue, stand.StandFormat.MaxValue);
                        }
                    // From settings
                    } else
                    {
                        // Value lists scores by stand index, comma separated, with empty entries
                        // dropped. For "3,,5", stand 0 gets 3 and stand 1 gets 5, and stands past
                        // the end of the list keep their scores.
                        var vals = e.Value.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < cluster.Stands.Count; i++)
                        {
                            if (vals.Length > i)
                            {
                                // float.Parse uses the current culture and throws on text that is
                                // not a number.
                                float val = float.Parse(vals[i]);
                                cluster.Stands[i].Score = val;
                            }
                        }
                    }
                    // ChartDataManager.Reset runs after the scores change, once for each InfoStand
                    // chart animation event.
                    IVE_MainChart.ChartDataManager.Reset();
                }
            }
        }

        /// <summary>
        /// Used for both Object and CustomFX tracks. It stores the object's world position, Euler
        /// rotation and active flag as they are when the event is linked.
        /// </summary>
        private void SetCustomFX(ref Event e, Scene parent)
        {
            GameObject lastItem;
            e.Object3d = parent.Find(e.Item, out lastItem);
            if (e.Object3d != null)
            {
                e.initialPlace.pos = e.Object3d.transform.position;
                e.initialPlace.rot = e.Object3d.transform.eulerAngles;
                e.initialState = e.Object3d.activeSelf;

                // Only CustomFX events update materials and may supply FirstCluster, and only
                // while chart data is loaded.
                if (e.Type == EventType.CustomFX)
                {
                    e.UpdateMaterials();

                    if (IVE_MainChart.ChartData != null)
                    {
                        BelneTec.Cluster cluster = IVE_MainChart.ChartData.GetClusterFromGameObject(e.Object3d);
                        if (cluster != null && FirstCluster == null)
                        {
                            FirstCluster = cluster;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an event type to the type of track that holds it. Any type not listed falls back to
        /// Scene.
        /// </summary>
        public TrackType GetTypeFromEventType(EventType evtType)
        {
            switch (evtType)
            {
                case EventType.CameraMove:
                    return TrackType.Camera;
                case EventType.ObjectMove:
                case EventType.ObjectShow:
                case EventType.ObjectHide:
                case EventType.ObjectReset:
                case EventType.ObjectResetState:
                    return TrackType.Object;
                case EventType.CarouselSet:
                case EventType.CarouselScroll:
                case EventType.CarouselScrollTo:
                case EventType.CarouselDetach:
                case EventType.CarouselAttach:
                    return TrackType.Carousel;
                case EventType.Spline:
                    return TrackType.Spline;
                case EventType.AnimationPlay:
                case EventType.AnimationPlayBack:
                case EventType.AnimationReset:
                    return TrackType.Animation;
                case EventType.SceneSet:
                    return TrackType.Scene;
                case EventType.ViewSet:
                    return TrackType.View;
                case EventType.CustomFX:
                    return TrackType.CustomFX;
                case EventType.AudioPlay:
                    return TrackType.Audio;
                case EventType.MoviePlay:
                    return TrackType.Movie;
                case EventType.ChartSet:
                case EventType.ChartSwitch:
                case EventType.ChartIndex:
                case EventType.ChartAnimation:
                case EventType.ChartShowLabel:
                    return TrackType.Chart;
            }
            return TrackType.Scene;
        }

        /// <summary>
        /// Appends the event to the track matching its type and Item, or creates and appends a new
        /// track when none matches. Events are not sorted here, and Duration and OrderedEvents are
        /// not updated until Reset or SetLenght runs.
        /// </summary>
        public void AddEvent(Event evt)
        {
            var trackType = GetTypeFromEventType(evt.Type);
            // Matching needs both the type and the exact Item string, so the same item under two
            // track types gets two tracks.
            var track = Tracks.Find(x => x.Type == trackType && x.Item == evt.Item);
            if (track ==  null)
            {
                // new track
                track = new Track() { Type = trackType, Item = evt.Item };
                track.Events.Add(evt);
                Tracks.Add(track);
            }
            else
            {
                // existing track
                track.Events.Add(evt);
            }
        }

        /// <summary>
        /// The index counts within the track's Events list, which Reset keeps sorted by start and
        /// then end time. An unknown track or an index outside 0 to Count-1 gives null.
        /// </summary>
        public Event GetEvent(TrackType trackType, string item, int index)
        {
            var track = Tracks.Find(x => x.Type == trackType && x.Item == item);
            if (track == null)
            {
                return null;
            }
            if (index < 0 || index >= track.Events.Count)
            {
                return null;
            }
            return track.Events[index];
        }
        #endregion

        #region SETTINGS
        /// <summary>
        /// Builds a new timeline element with the id, then one track element per track carrying
        /// type and item attributes and each event's own element, in list order.
        /// </summary>
        public XElement GetElement()
        {
            XElement element = new XElement("timeline");

            element.SetAttributeValue("id", id);

            for (int i = 0; i < Tracks.Count; i++)
            {
                XElement trackElement = new XElement("track");

                // atributos
                trackElement.SetAttributeValue("type", Tracks[i].Type.ToString());
                trackElement.SetAttributeValue("item", Tracks[i].Item);

                foreach (Event evt in Tracks[i].Events)
                {
                    trackElement.Add(evt.GetElement());
                }

                element.Add(trackElement);
            }
            return element;
        }


        /// <summary>
        /// Preenche os valores da scene utilizando um elemento de xml como base.
        /// </summary>
        /// <param name="e">Elemento de Xml com dados salvos de uma scene</param>
        public void SetElement(XElement e)
        {
            // Children and attributes are removed first, so the element keeps its name and its
            // place in its parent while its content becomes what GetElement would write.
            e.RemoveAll();
            e.Attributes().Remove();

            e.Add(new XAttribute("id", this.id));

            // Setar cada track
            for (int i = 0; i < Tracks.Count; i++)
            {
                XElement trackElement = new XElement("track");

                // atributos
                trackElement.SetAttributeValue("type", Tracks[i].Type.ToString());
                trackElement.SetAttributeValue("item", Tracks[i].Item);

                foreach (Event evt in Tracks[i].Events)
                {
                    trackElement.Add(evt.GetElement());
                }

                e.Add(trackElement);
            }
        }

        /// <summary>
        /// Replaces the tracks with new Track and Event objects, with each event filled through
        /// Event.CopyFrom. OrderedEvents and Version keep their current values until Reset.
        /// </summary>
        public void CopyFrom(Timeline other)
        {
            this.id = other.id;
            this.FirstCluster = other.FirstCluster;
            this.Duration = other.Duration;

            Tracks.Clear();
            foreach (Track track in other.Tracks)
            {
                Track newtrack = new Track
                {
                    Item = track.Item,
                    Type = track.Type,
                    Version = track.Version,
                };
                foreach (Event evt in track.Events)
                {
                    Event newevt = new Event();
                    newevt.CopyFrom(evt);
                    newtrack.Events.Add(newevt);
                }
                Tracks.Add(newtrack);
            }
        }

        /// <summary>
        /// Two timelines are equal when their ids match and their tracks are equal pairwise in list
        /// order. Duration and FirstCluster are not compared, and the same tracks in another order
        /// compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Timeline other))
            {
                return false;
            }

            if (this.id != other.id)
            {
                return false;
            }

            if (Tracks.Count != other.Tracks.Count)
            {
                return false;
            }

            for (int i = 0; i < Tracks.Count; i++)
            {
                if (!Tracks[i].Equals(other.Tracks[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion


    }

    /// <summary>
    /// Holds the camera clear mode, light, title color and render settings a scene uses. The
    /// defaults apply until SetFromElement or SetFromEnv replace them.
    /// </summary>
    [System.Serializable]
    public class Environment
    {
        public CameraClearFlags clearFlag = CameraClearFlags.SolidColor;
        public Color backgroundColor = new Color(0.1921569f, 0.3019608f, 0.4745098f);
        public Light light = new Light();
        public Color titleColor = Color.white;

        public LightingSettings lightingSettings;
        public Color realTimeShadowColor = new Color(0.42f, 0.478f, 0.627f, 1f);
        public Color envLightColor = new Color(0.212f, 0.227f, 0.259f);
        public Material skybox;
        public AmbientMode envLightSource;
        public bool fog;
        public FogMode fogMode = FogMode.ExponentialSquared;
        public Color fogColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public float fogDensity = 0.01f;
        public float fogStart;
        public float fogEnd = 300f;
        public DefaultReflectionMode reflectionSource = DefaultReflectionMode.Custom;
        public Cubemap reflectionCubemap;


        /// <summary>
        /// Applies the settings to the camera and RenderSettings before the light is initialized
        /// with the given transform.
        /// </summary>
        public void Init(Transform t)
        {
            Set();
            light.Init(t);
        }
        /// <summary>
        /// Writes the clear flag and background color on the environment element, followed by the
        /// light's element, a render element and a gui element. Colors use Unity's Color.ToString
        /// with three decimals. A missing skybox or cubemap is written as an empty name.
        /// </summary>
        public XElement GetElement()
        {
            XElement env = new XElement("environment");
            env.Add(new XAttribute("clearFlag", clearFlag));
            env.Add(new XAttribute("color", backgroundColor.ToString("F3")));

            env.Add(light.GetElement());


            XElement render = new XElement("render");

            if (skybox)
            {
                render.Add(new XAttribute("skybox", skybox.name));
            }
            else
            {
                render.Add(new XAttribute("skybox", ""));
            }

            render.Add(new XAttribute("realTimeShadowColor", realTimeShadowColor.ToString("F3")));
            render.Add(new XAttribute("envLightSource", envLightSource.ToString()));
            render.Add(new XAttribute("envLightColor", envLightColor.ToString("F3")));
            render.Add(new XAttribute("fog", fog.ToString()));
            render.Add(new XAttribute("fogMode", fogMode.ToString()));
            render.Add(new XAttribute("fogColor", fogColor.ToString("F3")));
            render.Add(new XAttribute("fogDensity", fogDensity.ToString()));
            render.Add(new XAttribute("fogStart", fogStart.ToString()));
            render.Add(new XAttribute("fogEnd", fogEnd.ToString()));
            render.Add(new XAttribute("reflectionSource", reflectionSource.ToString()));
            if (reflectionCubemap)
            {
                render.Add(new XAttribute("reflectionCubemap", reflectionCubemap.name));
            }
            else
            {
                render.Add(new XAttribute("reflectionCubemap", ""));
            }

            env.Add(render);

            XElement _gui = new XElement("gui");

            _gui.Add(new XAttribute("titleColor", titleColor.ToString("F3")));

            env.Add(_gui);

            return env;
        }
        /// <summary>
        /// Each value is read only when its attribute or child element exists; any value that is
        /// missing keeps its current setting.
        /// </summary>
        public void SetFromElement(XElement element)
        {
            if (element == null)
                return;

            // atributos
            XAttribute att = element.Attribute("clearFlag");
            if (att != null)
            {
                CameraClearFlags val;
                // clearFlag is parsed into a local, so an unrecognized name leaves it unchanged.
                // The other enums are parsed straight into their fields, where Enum.TryParse
                // writes the enum's default value on failure.
                if (Enum.TryParse(att.Value, true, out val))
                {
                    clearFlag = val;
                }
            }

            att = element.Attribute("color");
            if (att != null)
            {
                // Only the first three components are used, so every color loaded here has alpha
                // 1. A saved fogColor with alpha 0.5 comes back opaque.
                float[] rgb = (float[])Engine.setting.getValFromString("Vector", att.Value);
                backgroundColor = new Color(rgb[0], rgb[1], rgb[2]);
            }

            light.SetFromElement(element.Element("light"));

            //gui
            XElement gui = element.Element("gui");
            if (gui != null)
            {
                att = gui.Attribute("titleColor");
                if (att != null)
                {
                    float[] rgb = (float[])Engine.setting.getValFromString("Vector", att.Value);
                    titleColor = new Color(rgb[0], rgb[1], rgb[2]);
                }
            }

            XElement render = element.Element("render");
            if (render != null)
            {
                att = render.Attribute("skybox");
                if (att != null)
                {
                    // Skyboxes are loaded by name from a Skybox folder under Resources. A name
                    // that loads nothing, or loads something that is not a Material, sets skybox
                    // to null.
                    skybox = Resources.Load("Skybox/" + att.Value) as Material;
                }

                att = render.Attribute("realTimeShadowColor");
                if (att != null)
                {
                    float[] rgb = (float[])Engine.setting.getValFromString("Vector", att.Value);
                    realTimeShadowColor = new Color(rgb[0], rgb[1], rgb[2]);
                }

                att = render.Attribute("envLightSource");
                if (att != null)
                {
                    Enum.TryParse(att.Value, true, out envLightSource);
                }

                att = render.Attribute("envLightColor");
                if (att != null)
                {
                    float[] rgb = (float[])Engine.setting.getValFromString("Vector", att.Value);
                    envLightColor = new Color(rgb[0], rgb[1], rgb[2]);
                }

                att = render.Attribute("fog");
                if (att != null)
                {
                    fog = SettingManager.ConvertToBool(att.Value);
                }

                att = render.Attribute("fogMode");
                if (att != null)
                {
                    Enum.TryParse(att.Value, true, out fogMode);
                }

                att = render.Attribute("fogColor");
                if (att != null)
                {
                    float[] rgb = (float[])Engine.setting.getValFromString("Vector", att.Value);
                    fogColor = new Color(rgb[0], rgb[1], rgb[2]);
                }

                att = render.Attribute("fogDensity");
                if (att != null)
                {
                    fogDensity = SettingManager.ConvertToFloat(att.Value);
                }

                att = render.Attribute("fogStart");
                if (att != null)
                {
                    fogStart = SettingManager.ConvertToFloat(att.Value);
                }

                att = render.Attribute("fogEnd");
                if (att != null)
                {
                    fogEnd = SettingManager.ConvertToFloat(att.Value);
                }

                att = render.Attribute("reflectionSource");
                if (att != null)
                {
                    Enum.TryParse(att.Value, true, out reflectionSource);
                }

                att = render.Attribute("reflectionCubemap");
                if (att != null)
                {
                    // The cubemap is loaded by its bare name, without the Skybox folder prefix.
                    reflectionCubemap = Resources.Load(att.Value) as Cubemap;
                }
            }

        }

        /// <summary>
        /// Captures the live settings from the main camera, the light and RenderSettings, which is
        /// the reverse of Set. titleColor is not read here.
        /// </summary>
        public void SetFromEnv()
        {
            clearFlag = UnityEngine.Camera.main.clearFlags;
            backgroundColor = UnityEngine.Camera.main.backgroundColor;
            light.SetFromTransform();

            skybox = RenderSettings.skybox;
            realTimeShadowColor = RenderSettings.subtractiveShadowColor;
            envLightSource = RenderSettings.ambientMode;
            envLightColor = RenderSettings.ambientLight;
            fog = RenderSettings.fog;
            fogMode = RenderSettings.fogMode;
            fogColor = RenderSettings.fogColor;
            fogDensity = RenderSettings.fogDensity;
            fogStart = RenderSettings.fogStartDistance;
            fogEnd = RenderSettings.fogEndDistance;
            reflectionSource = RenderSettings.defaultReflectionMode;
            reflectionCubemap = (Cubemap)RenderSettings.customReflection;
        }

        /// <summary>
        /// Pushes every render field to the main camera and RenderSettings and stores the
        /// background color as the CameraBackgroundColor setting. DynamicGI.UpdateEnvironment then
        /// recomputes the environment lighting for the new values.
        /// </summary>
        public void Set()
        {
            UnityEngine.Camera.main.clearFlags = clearFlag;
            UnityEngine.Camera.main.backgroundColor = backgroundColor;

            Engine.setting.setSettingVal("CameraBackgroundColor", backgroundColor.ToString());

            RenderSettings.subtractiveShadowColor = realTimeShadowColor;
            RenderSettings.ambientMode = envLightSource;
            RenderSettings.ambientLight = envLightColor;
            RenderSettings.fog = fog;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogDensity = fogDensity;
            RenderSettings.fogStartDistance = fogStart;
            RenderSettings.fogEndDistance = fogEnd;
            RenderSettings.skybox = skybox;
            RenderSettings.customReflection = reflectionCubemap;
            RenderSettings.defaultReflectionMode = reflectionSource;

            DynamicGI.UpdateEnvironment();
        }

        /// <summary>
        /// The skybox is cloned into a new Material, so later edits to one environment's skybox
        /// material do not reach the other environment.
        /// </summary>
        public void CopyFrom(Environment other)
        {
            light.CopyFrom(other.light);
            clearFlag = other.clearFlag;
            if (other.skybox)
            {
                skybox = new Material(other.skybox);
            } else
            {
                skybox = null;
            }
            envLightSource = other.envLightSource;
            fog = other.fog;
            backgroundColor = other.backgroundColor;
            realTimeShadowColor = other.realTimeShadowColor;
            titleColor = other.titleColor;
            envLightColor = other.envLightColor;
            fogColor = other.fogColor;
            fogMode = other.fogMode;
            fogDensity = other.fogDensity;

        }

        /// <summary>
        /// The light is compared first. Skyboxes are compared by presence and then by name,
        /// fogDensity with Mathf.Approximately, and the remaining fields with their own equality
        /// operators.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Environment other))
            {
                return false;
            }

            if (!light.Equals(other.light))
            {
                return false;
            }

            if (skybox == null && other.skybox != null)
            {
                return false;
            }

            if (skybox != null && other.skybox == null)
            {
                return false;
            }


            if (clearFlag != other.clearFlag
                || (skybox && skybox.name != other.skybox.name)
                || envLightSource != other.envLightSource
                || fog != other.fog
                || backgroundColor != other.backgroundColor
                || realTimeShadowColor != other.realTimeShadowColor
                || titleColor != other.titleColor
                || envLightColor != other.envLightColor
                || fogColor != other.fogColor
                || fogMode != other.fogMode
                || !Mathf.Approximately(fogDensity, other.fogDensity))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
