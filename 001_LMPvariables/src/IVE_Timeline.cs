/*
 * Lays a scripted sequence of scene events along one time axis and plays or scrubs it. The events
 * cover camera moves, object transforms and visibility, animations, splines, carousels, charts,
 * material effects, audio and movies. InitTimeline gives each event its StartTime and EndTime and
 * gives the timeline its total Duration. Play then runs a frame clock and starts each event, often
 * as a coroutine on this component, when the clock reaches it. Timeline instead jumps to any time
 * t: it resets the scene and pushes every started event to its fraction of progress through
 * TimelineSet. ResetTimeline runs before both paths, and Stop, Stop_Coroutine and LightStop end
 * playback and restore state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public class IVE_Timeline : MonoBehaviour
{

    #region Singleton

    /// <summary>
    /// Cached scene instance; it stays null until Instance is first read.
    /// </summary>
    private static IVE_Timeline _instance;

    public static IVE_Timeline Instance
    {
        get
        {
            // The lookup runs only while nothing is cached. If the scene holds no IVE_Timeline,
            // the getter returns null and searches again on every later read.
            if (_instance == null)
            {
                _instance = FindObjectOfType<IVE_Timeline>();
            }

            return _instance;
        }
    }

    #endregion

    /// <summary>
    /// Sets the event's EndTime from its explicit Duration if positive, otherwise from the clip
    /// length, and returns how far the timeline cursor advances. Example: StartTime 2, Duration 0,
    /// length 5 and Waiting -1 give EndTime 7 and a return of 5.
    /// </summary>
    float TimeFromClip(IVE_Settings.Event e, float length)
    {
        if (e.Duration > 0)
        {
            e.EndTime = e.StartTime + e.Duration;
        }
        else
        {
            e.EndTime = e.StartTime + length;
        }

        // A non-negative Waiting only decides the cursor step, not EndTime. With Waiting 1 in the
        // example above the next event starts at 3 while this one still runs to 7, so events
        // overlap.
        if (e.Waiting >= 0)
            return e.Waiting;

        return (e.Duration > 0) ? e.Duration : length;
    }


    /// <summary>
    /// Returns the cursor advance for a scroll-to-item event: Waiting first, then a positive
    /// Duration, else an estimate from the carousel's speed. EndTime is left as the caller set it.
    /// </summary>
    float TimeFromScrollTo(IVE_Settings.Event e)
    {
        if (e.Waiting >= 0)
            return e.Waiting;

        if (e.Duration > 0)
            return e.Duration;

        // Estimated time is the seconds per step times the step count that StepFromItem reports
        // for reaching the target item. Example: 0.5 s per step and 4 steps give 2 s. The
        // direction flag is ignored here.
        float auxSecondsPerStep = e.Carousel.WheelCarousel.Controller.SecondsPerStep;

        e.Carousel.WheelCarousel.Scroll.StepFromItem(e.Value, out int i, out bool j);
        return auxSecondsPerStep * i;
    }

    /// <summary>
    /// Seconds elapsed since Play started the current run; Play sets it to zero and advances it
    /// once per frame.
    /// </summary>
    public float currentTime { get; protected set; }

    /// <summary>
    /// Lays out all events end to end: every track in list order, and within a track every event in
    /// list order. Each event starts where the previous one's advance ended, and the sum of
    /// advances becomes the timeline's Duration.
    /// </summary>
    public void InitTimeline(IVE_Settings.Timeline chain)
    {
        // Timelines whose Version is above 1 are left untouched, with their stored times and
        // Duration.
        if (chain.Version > 1)
            return;

        // Duration doubles as the running cursor while the loop runs, so it must start at zero.
        chain.Duration = 0;

        foreach (IVE_Settings.Track t in chain.Tracks)
        {
            foreach (IVE_Settings.Event e in t.Events)
            {
                // Every event starts at the current cursor. Types with no case below add nothing,
                // so the next event starts at the same moment. This applies to scene and view
                // sets, show and hide, resets and chart sets.
                e.StartTime = chain.Duration;
                // Default end time; the clip and spline cases below replace it.
                e.EndTime = e.StartTime + e.Duration;

                switch (e.Type)
                {
                    case IVE_Settings.EventType.CameraMove:
                    case IVE_Settings.EventType.ObjectMove:
                    case IVE_Settings.EventType.CustomFX:
                        // A non-negative Waiting overrides the event's Duration as the step to the
                        // next event, even when the event itself runs longer.
                        chain.Duration += (e.Waiting >= 0) ? e.Waiting : e.Duration;
                        break;

                    case IVE_Settings.EventType.AnimationPlay:
                    case IVE_Settings.EventType.AnimationPlayBack:
                        // Clip-based events take their end time and advance from the animation's
                        // length when no Duration is given, through TimeFromClip.
                        chain.Duration += TimeFromClip(e, e.Animation.duration);
                        break;

                    case IVE_Settings.EventType.Spline:
                        // A spline's span covers all laps. Example: Duration 2 and 3 laps give
                        // EndTime StartTime+6 and an advance of 6 unless Waiting is set.
                        e.EndTime = e.StartTime + e.Duration * e.Spline.laps;
                        chain.Duration += (e.Waiting >= 0) ? e.Waiting : e.Duration * e.Spline.laps;
                        break;

                    case IVE_Settings.EventType.CarouselScroll:
                    case IVE_Settings.EventType.CarouselDetach:
                    case IVE_Settings.EventType.CarouselAttach:
                        chain.Duration += (e.Waiting >= 0) ? e.Waiting : e.Duration;
                        break;

                    case IVE_Settings.EventType.CarouselScrollTo:
                        chain.Duration += TimeFromScrollTo(e);
                        break;

                    case IVE_Settings.EventType.ChartSwitch:
                    case IVE_Settings.EventType.ChartAnimation:
                        chain.Duration += (e.Waiting >= 0) ? e.Waiting : e.Duration;
                        break;

                    case IVE_Settings.EventType.AudioPlay:
                        // An audio event without a clip neither advances the cursor nor gets a new
                        // EndTime.
                        if (e.Audio)
                            chain.Duration += TimeFromClip(e, e.Audio.length);
                        break;

                    case IVE_Settings.EventType.MoviePlay:
                        // The movie player reports its length as a double, hence the cast to
                        // float.
                        if (e.Movie)
                            chain.Duration += TimeFromClip(e, (float)e.Movie.MoviePlayer.length);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Puts every event's target back into its starting state before a play or a scrub.
    /// setForeground chooses how detached carousel items are restored: Play passes true and
    /// Timeline passes false.
    /// </summary>
    void ResetTimeline(IVE_Settings.Timeline timeline, bool setForeground = true)
    {
        // Once-only guards: only the first qualifying CameraMove sets the view, only the first
        // CarouselSet per carousel id applies its item, and only the first ChartIndex with a chart
        // manager resets the date index.
        bool cameraMoved = false;
        var carouselColl = new System.Collections.Generic.List<string>();
        var firstChartEnable = true;

        for (int tr = 0; tr < timeline.Tracks.Count; tr++)
        {
            IVE_Settings.Track t = timeline.Tracks[tr];

            foreach (IVE_Settings.Event e in t.Events)
            {
                IVE_AnyChart_Manager chartManager = e.GetChartManager();

                switch (e.Type)
                {
                    case IVE_Settings.EventType.CameraMove:
                        // Only a CameraMove whose Value reads as true resets the view, so the
                        // scene opens on that event's view rather than the current one.
                        if (!cameraMoved && SettingManager.ConvertToBool(e.Value))
                        {
                            IVE_Main.manager.SetView(e.View.id);
                            cameraMoved = true;
                        }
                        break;

                    case IVE_Settings.EventType.Spline:
                        e.Spline.Reset();
                        break;

                    case IVE_Settings.EventType.ObjectMove:
                    case IVE_Settings.EventType.ObjectReset:
                        if (e.Object3d != null)
                        {
                            // The snapshot of the object's starting transform and active state is
                            // kept on the first event of the track. Every object event in the
                            // track restores from there, not from its own fields.
                            t.Events[0].initialPlace.SetTransform(e.Object3d.transform);
                        }
                        break;

                    case IVE_Settings.EventType.ObjectShow:
                    case IVE_Settings.EventType.ObjectHide:
                    case IVE_Settings.EventType.ObjectResetState:
                        // Objects with an activable component reset through it. Otherwise the
                        // GameObject's active flag returns to the track's stored initial state.
                        if (e.IsActivable())
                        {
                            e.Activable.Reset();
                        }
                        else if (e.Object3d != null)
                        {
                            e.Object3d.SetActive(t.Events[0].initialState);
                        }
                        break;

                    case IVE_Settings.EventType.AnimationPlay:
                    case IVE_Settings.EventType.AnimationPlayBack:
                    case IVE_Settings.EventType.AnimationReset:
                        e.Animation.Reset();
                        break;

                    case IVE_Settings.EventType.CarouselSet:
                        // A later CarouselSet for the same carousel is ignored here, so the first
                        // one in track order sets the starting item. An empty Value never counts.
                        if (!carouselColl.Contains(e.Carousel.id) && e.Value.Length > 0)
                        {
                            e.Carousel.WheelCarousel.Scroll.SetObject(e.Value);
                            carouselColl.Add(e.Carousel.id);
                        }
                        break;

                    case IVE_Settings.EventType.CarouselScroll:
                        e.Carousel.Reset();
                        break;

                    case IVE_Settings.EventType.CarouselScrollTo:
                        e.Carousel.Reset();
                        break;

                    case IVE_Settings.EventType.CarouselAttach:
                        // For an attach that has no matching detach, the carousel's current item
                        // and animation are captured into the event now. CarouselAttach during
                        // Play reads these fields.
                        if (e.attachWithoutDetached)
                        {
                            e.Carousel.GetCurrentItem(out e.carouselItem, out e.carouselAnimation);
                        }
                        e.Carousel.Reset();
                        break;

                    case IVE_Settings.EventType.CarouselDetach:
                        // When playing, the detached item is moved to the foreground. When
                        // scrubbing, its animation is sent to its target point, and TimelineSet
                        // then drives it by progress.
                        if (setForeground)
                        {
                            e.SetForeground();
                        }
                        else
                        {
                            e.carouselAnimation.SetTargetPoint();
                        }
                        e.Carousel.Reset();
                        break;

                    case IVE_Settings.EventType.ChartIndex:
                        // Restores the date index from the first ChartIndex event only; later ones
                        // are replayed by Timeline or fired by Play.
                        if (chartManager && firstChartEnable)
                        {
                            firstChartEnable = false;
                            chartManager.SetDateIndex(e.InitialChartIndex);
                        }
                        break;

                    case IVE_Settings.EventType.ChartAnimation:
                        if (e.Object3d != null)
                        {
                            BelneTec.Cluster c = IVE_MainChart.ChartData.GetClusterFromGameObject(e.Object3d);
                            // The chart data manager is reset only when the event's object belongs
                            // to an InfoStand cluster.
                            if (c != null && c.Type == BelneTec.DataSetType.InfoStand)
                            {
                                IVE_MainChart.ChartDataManager.Reset();
                            }
                        }
                        break;

                    case IVE_Settings.EventType.CustomFX:
                        e.SetOriginalMaterial();
                        break;

                    case IVE_Settings.EventType.MoviePlay:
                        // Stops the movie and rebuilds its on-object material binding using the
                        // stored material index.
                        e.Movie.Stop();
                        e.Movie.item.movie.UpdatePlayOnObject(e.Movie.item.movie.materialIndex);
                        break;

                    case IVE_Settings.EventType.ChartShowLabel:
                        break;
                }

                // The chart whose object is the timeline's first cluster gets its initial label
                // visibility back (stands have no chart manager and no labels).
                if (chartManager && e.IsChart() && e.Object3d != null && timeline.FirstCluster != null && timeline.FirstCluster.Go == e.Object3d)
                {
                    chartManager.IveLabel.Show = e.InitialChartIveLabelState;
                    chartManager.EnableIveLabels();
                }
            }
        }

        if (timeline.FirstCluster != null)
        {
            // Shows the timeline's first cluster at once, without a fade, as the starting chart.
            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(timeline.FirstCluster.Name);
        }
    }

    /// <summary>
    /// Scrubs the timeline to time t in seconds. It resets everything, then applies each event that
    /// has started by t at its normalized progress. Negative t is ignored, and t beyond the end is
    /// clamped to Duration.
    /// </summary>
    public void Timeline(IVE_Settings.Timeline ec, float t)
    {
        if (t < 0)
            return;

        if (t > ec.Duration)
            t = ec.Duration;

        // Turned off while scrubbing; Play and both stop methods set it back to true.
        IVE_MainChart.ChartDataManager.disableOnScaleZero = false;

        // Resetting first makes the result depend only on t and not on where the previous scrub or
        // play left things.
        ResetTimeline(ec, false);

        for (int i = 0; i < ec.OrderedEvents.Count; i++)
        {
            var e = ec.OrderedEvents[i];
            // The event's track is found by matching the track's Item to the event's Item.
            IVE_Settings.Track track = ec.Tracks.Find(x => x.Item == e.Item);

            // An event counts as started when t is past its StartTime or within float tolerance of
            // it, so an event starting exactly at t is included.
            if ((t > e.StartTime || Mathf.Approximately(t - e.StartTime, 0f)))
            {
                switch (e.Type)
                {
                    case IVE_Settings.EventType.ObjectMove:
                        if (e.Object3d != null)
                        {
                            // Rebuilds the object's pose from the track's first-event snapshot. It
                            // then reapplies the end pose of every other ObjectMove in the same
                            // track that ended by this event's start, in track order. Rotate and
                            // translate targets are added to the current transform, so these
                            // replays stack, and this event then moves on from the rebuilt pose.
                            track.Events[0].initialPlace.SetTransform(e.Object3d.transform);

                            foreach (var re in track.Events.FindAll(x => x.TrackIndex != e.TrackIndex && x.EndTime <= e.StartTime && x.Type == IVE_Settings.EventType.ObjectMove))
                            {
                                float[] v = (float[])Engine.setting.getValFromString("Vector", re.Value);
                                Vector3 target = ObjectTarget(re.Object3d, re.Field, new Vector3(v[0], v[1], v[2]));
                                ObjectSet(re.Object3d, re.Field, target);
                            }
                        }
                        break;
                    case IVE_Settings.EventType.CarouselAttach:
                    case IVE_Settings.EventType.CarouselDetach:
                        // The attach or detach is skipped when another attach or detach in the
                        // same track has started by t and ends later. Only the latest such event
                        // then shapes the carousel.
                        var detatched = track.Events.FindAll(x => x.EndTime > e.EndTime && x.StartTime <= t &&
                            (x.Type == IVE_Settings.EventType.CarouselDetach ||
                            x.Type == IVE_Settings.EventType.CarouselAttach));
                        if (detatched.Count > 0)
                        {
                            continue;
                        }
                        break;
                }

                // Progress is the fraction of the event's span reached at t, and it exceeds 1 for
                // events already over. Example: StartTime 2, EndTime 4 and t 5 give 1.5, and
                // TimelineSet treats that as finished. Zero-length events always get 1.
                float time;
                // event in time
                if (Mathf.Approximately(e.EndTime, e.StartTime))
                    time = 1f;
                else
                    time = (t - e.StartTime) / (e.EndTime - e.StartTime);

                TimelineSet(e, time);
            }
        }
    }

    /// <summary>
    /// Applies one event's state for a normalized progress t without any coroutine. 0 is the start,
    /// 1 the end, and values above 1 come from Timeline for finished events. Timeline uses it, and
    /// so does EndTimeline with t fixed at 1.
    /// </summary>
    void TimelineSet(IVE_Settings.Event e, float t)
    {
        if (e == null)
            return;

        // Chart, object, scene-set and custom-effect events with no object are ignored. Other
        // types go on, because they act through a view, carousel, animation or movie instead.
        if (e.Object3d == null)
        {
            if (e.IsChart() ||
                e.IsObject() ||
                e.Type == IVE_Settings.EventType.SceneSet ||
                e.Type == IVE_Settings.EventType.CustomFX)
            {
                return;
            }
        }

        // Span in seconds from the laid-out times; it converts the progress fraction back into
        // clip and chart times below.
        float duration = e.EndTime - e.StartTime;

        IVE_Settings.Scene currentScene = IVE_Main.manager.GetCurrentScene();
        IVE_Settings.View currentView = IVE_Main.manager.GetCurrentView();
        BelneTec.Cluster ic = IVE_MainChart.ChartData?.GetClusterFromGameObject(e.Object3d);
        IVE_AnyChart_Manager chartManager = e.GetChartManager();

        float[] vals = null;

        switch (e.Type)
        {
            case IVE_Settings.EventType.SceneSet:
                IVE_Main.manager.SetScene(e.Item);
                break;

            case IVE_Settings.EventType.ViewSet:
                IVE_Main.manager.SetView(e.Item);
                break;

            case IVE_Settings.EventType.CameraMove:
                // Here the event's object is the camera being moved. It is placed between the
                // current view's stored camera pose and the event view's pose. The view is
                // switched only at t of 1 or more, and only when Value reads as true.
                e.Object3d.transform.position = Vector3.Lerp(currentView.camera.pos, e.View.camera.pos, t);
                e.Object3d.transform.rotation = Quaternion.Slerp(Quaternion.Euler(currentView.camera.rot), Quaternion.Euler(e.View.camera.rot), t);

                if (t >= 1)
                {
                    if (SettingManager.ConvertToBool(e.Value))
                        IVE_Main.manager.SetView(e.View.id);
                }

                break;

            case IVE_Settings.EventType.ObjectMove:
                vals = (float[])Engine.setting.getValFromString("Vector", e.Value);
                // Origin is read from the object as it stands now, so scrubbing relies on Timeline
                // having rebuilt the pose first. t at or below 0 keeps the origin, t of 1 or more
                // snaps to the target, and values between interpolate.
                Vector3 origin = ObjectOrigin(e.Object3d, e.Field);
                Vector3 target = ObjectTarget(e.Object3d, e.Field, new Vector3(vals[0], vals[1], vals[2]));

                if (t <= 0)
                {
                    ObjectSet(e.Object3d, e.Field, origin);
                }
                else if (t >= 1)
                {
                    ObjectSet(e.Object3d, e.Field, target);
                }
                else
                {
                    ObjectMove(e.Object3d, e.Field, origin, target, t);
                }
                break;

            case IVE_Settings.EventType.ObjectShow:
                if (e.Object3d)
                    e.Object3d.SetActive(true);
                break;

            case IVE_Settings.EventType.ObjectHide:
                if (e.Object3d)
                    e.Object3d.SetActive(false);
                break;

            case IVE_Settings.EventType.ObjectResetState:
                if (e.Object3d)
                    e.Object3d.SetActive(e.initialState);
                break;

            case IVE_Settings.EventType.ObjectReset:
                if (e.Object3d)
                    e.initialPlace.SetTransform(e.Object3d.transform);
                break;

            case IVE_Settings.EventType.CustomFX:
                UnityEngine.Object component = GetFxComponent(e);
                if (component)
                {
                    CustomFxSet(e, component, t);
                }
                break;

            case IVE_Settings.EventType.Spline:
                e.Spline.Position(t);
                break;

            case IVE_Settings.EventType.AnimationPlay:
                // A looping animation's time keeps scaling with t even past 1. A one-shot
                // animation is clamped to its end, and stopped there only when the event has an
                // explicit Duration.
                if (e.Animation.HasLoop())
                {
                    e.Animation.SetTime(t * duration);
                }
                else if (t >= 1)
                {
                    e.Animation.SetTime(duration);
                    if (e.Duration > 0)
                        e.Animation.Stop();
                }
                else
                {
                    e.Animation.SetTime(t * duration);
                }
                break;

            case IVE_Settings.EventType.AnimationPlayBack:
                if (t >= 1)
                {
                    e.Animation.SetTime(0f);
                    if (e.Duration > 0)
                        e.Animation.Stop();
                }
                else
                {
                    // Reverse playback maps progress to time from the end. Example: span 4 and t
                    // 0.25 give an animation time of 3.
                    e.Animation.SetTime(duration - t * duration);
                }
                break;

            case IVE_Settings.EventType.AnimationReset:
                e.Animation.Reset();
                break;

            case IVE_Settings.EventType.CarouselSet:
                if (e.Value.Length > 0)
                {
                    e.Carousel.WheelCarousel.Scroll.SetObject(e.Value);
                }
                else
                {
                    // An empty Value clears the carousel setting for this scene instead of
                    // selecting an item.
                    currentScene.SetCarousel(e.Carousel.id, false);
                }
                break;

            case IVE_Settings.EventType.CarouselScroll:
                float st;
                // The offset is the progress fraction times the step count, negative when Field is
                // "left". Example: 3 steps at t 0.5 give an offset of 1.5, or -1.5 to the left. A
                // zero Duration or finished progress applies all steps.
                if (e.Duration == 0 || t >= 1)
                {
                    st = 1;
                }
                else
                {
                    st = Mathf.Clamp01(t);
                }

                int step = e.CarouselStepByValue();
                st *= step;

                if (e.Field.ToLower() == "left")
                    e.Carousel.WheelCarousel.Scroll.SetOffset(-st);
                else
                    e.Carousel.WheelCarousel.Scroll.SetOffset(st);
                break;

            case IVE_Settings.EventType.CarouselScrollTo:
                // With no Duration, or once finished, the target item is set directly. Between 0
                // and 1 the offset grows with the step count and direction from StepFromItem. At t
                // 0 nothing changes.
                if (e.Duration == 0 || t >= 1)
                {
                    e.Carousel.WheelCarousel.Scroll.SetObject(e.Value);
                }
                else if (t > 0)
                {
                    e.Carousel.WheelCarousel.Scroll.StepFromItem(e.Value, out int step2, out bool rotateLeft);
                    t *= step2;
                    if (rotateLeft)
                        e.Carousel.WheelCarousel.Scroll.SetOffset(-t);
                    else
                        e.Carousel.WheelCarousel.Scroll.SetOffset(t);
                }
                break;

            case IVE_Settings.EventType.CarouselDetach:
                currentScene.SetCarousel(e.Carousel.id, false);
                // At t of 0 or less the item stays attached. Past 0 it is detached and its
                // animation is set to the progress, capped at 1.
                if (t <= 0)
                {
                    e.Carousel.WheelCarousel.Scroll.Attach();
                }
                else
                {
                    e.Carousel.WheelCarousel.Scroll.Detach();
                    if (t >= 1)
                    {
                        e.carouselAnimation.Set(1);
                    }
                    else
                    {
                        e.carouselAnimation.Set(t);
                    }
                }
                break;

            case IVE_Settings.EventType.CarouselAttach:
                currentScene.SetCarousel(e.Carousel.id, false);
                // The mirror of a detach: while progress is under 1 the item stays detached with
                // its animation at 1 - t, so it travels back, and it is attached at 1.
                if (t < 1)
                {
                    e.Carousel.WheelCarousel.Scroll.Detach();
                    e.carouselAnimation.Set(1 - t);
                }
                else if (t >= 1)
                {
                    e.Carousel.WheelCarousel.Scroll.Attach();
                }
                break;

            case IVE_Settings.EventType.ChartShowLabel:
                if (chartManager != null)
                {
                    chartManager.IveLabel.Show = SettingManager.ConvertToBool(e.Value);
                    chartManager.EnableIveLabels();
                    chartManager.ResetIveLabels();
                }
                break;

            case IVE_Settings.EventType.ChartIndex:
                if (chartManager != null && int.TryParse(e.Value, out int indexValue))
                {
                    chartManager.SetDateIndex(indexValue);
                    if (e.BarManager)
                    {
                        // Field chooses how the bar chart's vertical axis follows: "index" uses
                        // the parsed index, and "overtime" passes -1. Comparison is
                        // case-insensitive.
                        if (e.Field.ToLower() == "index")
                            e.BarManager.UpdateVerticalAxis(indexValue);
                        else if (e.Field.ToLower() == "overtime")
                            e.BarManager.UpdateVerticalAxis(-1);
                    }
                }
                break;

            case IVE_Settings.EventType.ChartSet:
                // Shows the event's cluster at once, moves the chart to its last date, and syncs a
                // bar chart's axis to that date.
                if (ic != null)
                    IVE_MainChart.ChartDataManager.FadeObjectsImmediate(ic.Name);
                if (chartManager != null)
                {
                    chartManager.SetLastDate();
                    if (e.BarManager)
                    {
                        e.BarManager.UpdateVerticalAxis(chartManager.CurrentDateIndex);
                    }
                }
                break;

            case IVE_Settings.EventType.ChartSwitch:
                if (t >= 0 && t <= 1)
                {
                    // The fade parameters come from the event's strings. When they do not parse,
                    // the event is skipped. With a positive span the fade is placed at the elapsed
                    // seconds t times duration, otherwise it is applied at once.
                    if (!GetClusterFromEvent(e, out ic, out BelneTec.FadeEffect fadeEffectIn, out BelneTec.FadeEffect fadeEffectOut, out float[] fadeTime, out float[] slideSpace))
                        break;

                    if (duration > 0)
                    {
                        IVE_MainChart.ChartDataManager.FadeObjectsByPoint(ic.Name, t * duration, fadeTime[0], fadeTime[1], fadeEffectIn, fadeEffectOut, slideSpace);
                    }
                    else
                    {
                        IVE_MainChart.ChartDataManager.FadeObjectsImmediate(ic.Name);
                    }
                }
                else
                {
                    // Outside progress 0 to 1 the cluster from the lookup at the top of this
                    // method is shown at once, with no fade.
                    IVE_MainChart.ChartDataManager.FadeObjectsImmediate(ic.Name);
                }
                break;

            case IVE_Settings.EventType.ChartAnimation:
                if (chartManager != null)
                {
                    // At either end the chart animation is closed and labels reset. EndAnimation
                    // gets true only when t is strictly past 1.
                    if (t <= 0 || t >= 1)
                    {
                        if (e.BarManager)
                            e.BarManager.EndAnimation(t > 1);
                        else if (e.PieManager)
                            e.PieManager.EndAnimation();
                        else if (e.GraphManager)
                            e.GraphManager.EndAnimation();
                        chartManager.ResetIveLabels();
                        break;
                    }

                    // Label positions for the current date are stored once, before the first
                    // in-progress frame changes them.
                    if (!chartManager.StoredPositionExist(chartManager.CurrentDateIndex) && t >= 0)
                    {
                        chartManager.IveLabelClearStored();
                        chartManager.StoreIveLabel(chartManager.CurrentDateIndex);
                    }

                    // Field holds the label fade-in and fade-out seconds, which split the span
                    // into three phases. Example: span 10 and Field values 2 and 3 give timeIn 2
                    // and timeOut 7. At t 0.1 (1 s) labels scale to 0.5. At t 0.5 (5 s) the chart
                    // plays at (5-2)/(7-2) = 0.6. At t 0.8 (8 s) labels scale back to (8-7)/3 ≈
                    // 0.33.
                    vals = (float[])Engine.setting.getValFromString("Vector", e.Field);
                    float timeIn = vals[0];
                    float timeOut = duration - vals[1];
                    float timePlay = t * duration;
                    if (timePlay <= timeIn && timeIn > 0)
                    {
                        // During the fade-in phase labels shrink from full size toward 0 while the
                        // chart stays at its end pose.
                        chartManager.ScaleIveLabel(timeIn == 0 ? 0 : 1 - timePlay / timeIn);
                        if (e.BarManager)
                            e.BarManager.EndAnimation(t > 1);
                        else if (e.PieManager)
                            e.PieManager.EndAnimation();
                        else if (e.GraphManager)
                            e.GraphManager.EndAnimation();
                    }
                    else if (timePlay > timeIn && timePlay < timeOut)
                    {
                        if (vals[0] > 0)
                            chartManager.ScaleIveLabel(0);
                        if (e.BarManager)
                        {
                            if (!System.Enum.TryParse(e.Component, out IVE_Bar_Manager.AnimationMode animationType))
                                break;
                            // The chart's own progress is rescaled to the middle phase only. The
                            // animation mode comes from Component, and an unparsable mode skips
                            // the frame.
                            e.BarManager.Play((timePlay - timeIn) / (timeOut - timeIn), animationType);
                        }
                        else if (e.PieManager)
                        {
                            if (!System.Enum.TryParse(e.Component, out IVE_Pie_Manager.AnimationMode animationType))
                                break;
                            e.PieManager.Play((timePlay - timeIn) / (timeOut - timeIn), animationType);
                        }
                        else if (e.GraphManager)
                        {
                            e.GraphManager.Play((timePlay - timeIn) / (timeOut - timeIn));
                        }
                    }
                    else if (timePlay >= timeOut)
                    {
                        // With a zero fade-out length nothing is scaled in this phase.
                        if (vals[1] > 0)
                            chartManager.ScaleIveLabel(timeOut == duration ? 1 : (timePlay - timeOut) / vals[1]);
                    }
                }
                else if (t >= 0 && t <= 1)
                {
                    // Without a chart manager, the progress is passed directly to the chart data
                    // manager.
                    IVE_MainChart.ChartDataManager.InstantPlay(t);
                }
                break;

            case IVE_Settings.EventType.MoviePlay:
                // The movie position is set from progress over the explicit Duration if given,
                // otherwise over the clip length. Looping is turned off so positions stay inside
                // one pass.
                e.Movie.MoviePlayer.isLooping = false;
                e.Movie.MoviePlayer.skipOnDrop = true;
                if (e.Duration > 0)
                {
                    e.Movie.MoviePlayer.time = t * e.Duration;
                }
                else
                {
                    e.Movie.MoviePlayer.time = t * e.Movie.MoviePlayer.length;
                }
                break;
        }
    }

    /// <summary>
    /// Pushes every event in every track to its finished state at t 1, in track order rather than
    /// by start time.
    /// </summary>
    void EndTimeline(IVE_Settings.Timeline ec)
    {
        for (int tr = 0; tr < ec.Tracks.Count; tr++)
        {
            for (int ev = 0; ev < ec.Tracks[tr].Events.Count; ev++)
            {
                IVE_Settings.Event e = ec.Tracks[tr].Events[ev];
                TimelineSet(e, 1);
            }
        }
    }

    /// <summary>
    /// Plays the timeline in real time. Each frame it starts every event whose StartTime falls in
    /// the time window that frame covers, then advances the clock. The loop stops once the clock
    /// passes Duration or when a stop method clears playing.
    /// </summary>
    public IEnumerator Play(IVE_Settings.Timeline timeline)
    {
        // A second call for a timeline that is already playing ends at once, so two clocks never
        // drive the same timeline.
        if (timeline.playing)
            yield break;

        // Charts use disableOnScaleZero during playback; Timeline turns it off for scrubbing.
        IVE_MainChart.ChartDataManager.disableOnScaleZero = true;

        timeline.playing = true;
        ResetTimeline(timeline, true);

        IVE_Settings.Scene currentScene = IVE_Main.manager.GetCurrentScene();
        IVE_Settings.View currentView = IVE_Main.manager.GetCurrentView();
        BelneTec.Cluster firstCluster = null;

        currentTime = 0;
        // The first window runs from 0 to a tiny epsilon, so events at exactly 0 fire on the first
        // frame before any real frame time is known.
        float deltaTime = Mathf.Epsilon;

        while (timeline.playing)
        {
            for (int ev = 0; ev < timeline.OrderedEvents.Count; ev++)
            {
                IVE_Settings.Event e = timeline.OrderedEvents[ev];
                // Windows follow each other without gaps or overlap, so each event fires exactly
                // once and at most one frame late. Example: after a first frame of 0.02 s, the
                // second window covers epsilon up to epsilon+0.02.
                if (e.StartTime >= currentTime && e.StartTime < currentTime + deltaTime)
                {
                    IVE_AnyChart_Manager chartManager = e.GetChartManager();

                    // The event's Duration is overwritten with its laid-out span, and the handlers
                    // below read that. For a spline with Duration 2 and 3 laps laid out by
                    // InitTimeline the span is 6, so PlaySpline gets 6 s per pass.
                    e.Duration = e.EndTime - e.StartTime;

                    switch (e.Type)
                    {
                        case IVE_Settings.EventType.SceneSet:
                            IVE_Main.manager.SetScene(e.Item);
                            break;

                        case IVE_Settings.EventType.ViewSet:
                            IVE_Main.manager.SetView(e.Item);
                            break;

                        case IVE_Settings.EventType.CameraMove:
                            bool setView = SettingManager.ConvertToBool(e.Value);
                            // The source view is the one current when Play began, captured once
                            // above, for every CameraMove in this run.
                            e.Coroutine = CameraMove(currentView, e.View, e.Duration, -1f, setView);
                            StartCoroutine(e.Coroutine);
                            break;

                        case IVE_Settings.EventType.ObjectMove:
                            float[] vals = (float[])Engine.setting.getValFromString("Vector", e.Value);
                            Vector3 values = new Vector3(vals[0], vals[1], vals[2]);
                            e.Coroutine = ObjectMove(e.Object3d, e.Field, values, e.Duration, -1f);
                            StartCoroutine(e.Coroutine);
                            break;

                        case IVE_Settings.EventType.ObjectShow:
                            if (e.Object3d)
                                e.Object3d.SetActive(true);
                            break;

                        case IVE_Settings.EventType.ObjectHide:
                            if (e.Object3d)
                                e.Object3d.SetActive(false);
                            break;

                        case IVE_Settings.EventType.ObjectResetState:
                            if (e.Object3d)
                                e.Object3d.SetActive(e.initialState);
                            break;

                        case IVE_Settings.EventType.ObjectReset:
                            if (e.Object3d)
                                e.initialPlace.SetTransform(e.Object3d.transform);
                            break;

                        case IVE_Settings.EventType.CustomFX:
                            StartCoroutine(CustomFX(e));
                            break;

                        case IVE_Settings.EventType.Spline:
                            StartCoroutine(PlaySpline(e.Spline, e.Duration));
                            break;

                        case IVE_Settings.EventType.AnimationPlay:
                            StartCoroutine(PlayForward(e));
                            break;

                        case IVE_Settings.EventType.AnimationPlayBack:
                            StartCoroutine(PlayBackward(e));
                            break;

                        case IVE_Settings.EventType.AnimationReset:
                            e.Animation.Reset();
                            break;

                        case IVE_Settings.EventType.ChartShowLabel:
                            if (chartManager != null)
                            {
                                chartManager.IveLabel.Show = SettingManager.ConvertToBool(e.Value);
                                chartManager.EnableIveLabels();
                                chartManager.ResetIveLabels();
                            }
                            break;

                        case IVE_Settings.EventType.ChartIndex:
                            if (!int.TryParse(e.Value, out int indexValue))
                                break;
                            if (chartManager != null)
                            {
                                chartManager.SetDateIndex(indexValue);
                                if (e.BarManager)
                                {
                                    if (e.Field.ToLower() == "index")
                                        e.BarManager.UpdateVerticalAxis(indexValue);
                                    else if (e.Field.ToLower() == "overtime")
                                        e.BarManager.UpdateVerticalAxis(-1);
                                }
                            }
                            break;

                        case IVE_Settings.EventType.ChartSet:
                            firstCluster = IVE_MainChart.ChartData?.GetClusterFromGameObject(e.Object3d);
                            if (firstCluster != null)
                                IVE_MainChart.ChartDataManager.FadeObjectsImmediate(firstCluster.Name);
                            break;

                        case IVE_Settings.EventType.ChartAnimation:
                            StartCoroutine(ExecCharAnimation(e));
                            break;

                        case IVE_Settings.EventType.ChartSwitch:
                            if (!GetClusterFromEvent(e, out BelneTec.Cluster ic, out BelneTec.FadeEffect fadeEffectIn, out BelneTec.FadeEffect fadeEffectOut, out float[] fadeTime, out float[] slideSpace))
                                break;

                            // With both fade times at zero the cluster switches at once. Otherwise
                            // the fade runs as a coroutine on the chart data manager, not on this
                            // component.
                            if ((fadeTime[0] + fadeTime[1]) == 0)
                            {
                                IVE_MainChart.ChartDataManager.FadeObjectsImmediate(ic.Name);
                            }
                            else
                            {
                                StartCoroutine(IVE_MainChart.ChartDataManager.FadeObjects(ic.Name, fadeTime[0], fadeTime[1], fadeEffectIn, fadeEffectOut, slideSpace));
                            }
                            break;

                        case IVE_Settings.EventType.CarouselSet:
                            if (e.Value.Length > 0)
                            {
                                e.Carousel.WheelCarousel.Scroll.SetObject(e.Value);
                            }
                            else
                            {
                                currentScene.SetCarousel(e.Carousel.id, false);
                            }
                            break;

                        case IVE_Settings.EventType.CarouselScroll:
                            StartCoroutine(CarouselScroll(e, e.CarouselStepByValue(), false));
                            break;

                        case IVE_Settings.EventType.CarouselScrollTo:
                            e.Carousel.WheelCarousel.Scroll.StepFromItem(e.Value, out int step, out bool rotateLeft);
                            // A zero step count means the carousel is already on the target item,
                            // so no scroll starts.
                            if (step > 0)
                                StartCoroutine(CarouselScroll(e, step, rotateLeft));
                            break;

                        case IVE_Settings.EventType.CarouselDetach:
                            // Fires only when the carousel is attached. It stores the current item
                            // and its animation on this event, detaches, brings the item forward
                            // over the event's Duration, and plays all of the item's steps.
                            if (!e.Carousel.WheelCarousel.Scroll.detached)
                            {
                                currentScene.SetCarousel(e.Carousel.id, false);
                                e.Carousel.GetCurrentItem(out e.carouselItem, out e.carouselAnimation);
                                e.Carousel.WheelCarousel.Scroll.Detach();
                                e.carouselAnimation.OnForeground(e.carouselItem, e.Duration);
                                StartCoroutine(e.carouselAnimation.Play(e.carouselItem.step, 0, e.carouselItem.step.Count - 1));
                            }
                            break;

                        case IVE_Settings.EventType.CarouselAttach:
                            // Fires only when detached and the attach event's own animation is
                            // idle. That animation was captured by ResetTimeline when
                            // attachWithoutDetached is set.
                            if (e.Carousel.WheelCarousel.Scroll.detached && !e.carouselAnimation.playing)
                            {
                                currentScene.SetCarousel(e.Carousel.id, false);
                                e.carouselAnimation.journeyTime = e.Duration;
                                e.carouselAnimation.OnBackground(e.carouselItem);
                            }
                            break;

                        case IVE_Settings.EventType.AudioPlay:
                            StartCoroutine(PlayAudio(e));
                            break;

                        case IVE_Settings.EventType.MoviePlay:
                            StartCoroutine(PlayMovie(e));
                            break;
                    }
                }
            }

            yield return null;

            // The clock moves on by the window just checked, so the windows follow each other
            // without gap or overlap; the length of the frame just finished, read after the
            // yield, sizes the next one.
            currentTime += deltaTime;

            // The end check below compares the clock with Duration; coroutines already started
            // keep running after the loop exits.
            deltaTime = Time.deltaTime;

            // end of all events
            if (currentTime > timeline.Duration)
                timeline.playing = false;
        }
    }

    /// <summary>
    /// Runs the stop sequence as a coroutine on this component so it can wait frames between steps.
    /// </summary>
    public void Stop(IVE_Settings.Timeline ec, bool resetTimeline = true)
    {
        StartCoroutine(Stop_Coroutine(ec, resetTimeline));
    }

    public IEnumerator Stop_Coroutine(IVE_Settings.Timeline ec, bool resetTimeline = true)
    {
        ec.playing = false;
        // This halts every coroutine this component started, including spline, camera, object and
        // clip runs from Play, and it stops any camera move in progress.
        StopAllCoroutines();
        Engine.camera.StopMove();

        foreach (IVE_Settings.Track t in ec.Tracks)
        {
            foreach (IVE_Settings.Event e in t.Events)
            {
                IVE_AnyChart_Manager chartManager = e.GetChartManager();

                switch (e.Type)
                {
                    case IVE_Settings.EventType.Spline:
                        e.Spline.playing = false;
                        break;

                    case IVE_Settings.EventType.AnimationPlay:
                    case IVE_Settings.EventType.AnimationPlayBack:
                    case IVE_Settings.EventType.AnimationReset:
                        e.Animation.Stop();
                        break;

                    case IVE_Settings.EventType.CarouselSet:
                    case IVE_Settings.EventType.CarouselScroll:
                    case IVE_Settings.EventType.CarouselScrollTo:
                    case IVE_Settings.EventType.CarouselDetach:
                    case IVE_Settings.EventType.CarouselAttach:
                        if (e.carouselAnimation != null)
                        {
                            e.carouselAnimation.Stop();
                            // One frame passes after stopping the item animation before the
                            // carousel is reset.
                            yield return null;
                        }
                        e.Carousel.Reset();
                        break;

                    case IVE_Settings.EventType.ChartSwitch:
                        IVE_MainChart.ChartDataManager.StopAllCoroutines();
                        yield return null;
                        break;

                    case IVE_Settings.EventType.ChartAnimation:
                        if (e.BarManager)
                            e.BarManager.Stop();
                        else if (e.PieManager)
                            e.PieManager.Stop();
                        else if (e.GraphManager)
                            e.GraphManager.Stop();
                        else
                            IVE_MainChart.ChartDataManager.Stop();
                        break;

                    case IVE_Settings.EventType.CustomFX:
                        e.SetOriginalMaterial();
                        break;

                    case IVE_Settings.EventType.MoviePlay:
                        e.Movie.Pause();
                        break;

                    case IVE_Settings.EventType.AudioPlay:
                        IVE_Main.Environment.GetComponent<AudioSource>().Stop();
                        break;
                }

                // Chart labels go back to their initial visibility and the chart to its last date,
                // for every chart event whatever its type.
                if (e.IsChart() && chartManager)
                {
                    chartManager.IveLabel.Show = e.InitialChartIveLabelState;
                    chartManager.EnableIveLabels();
                    chartManager.SetLastDate();
                    chartManager.ResetIveLabels();
                }
            }
        }

        // With resetTimeline the scene is scrubbed to time 0. Otherwise only the first cluster is
        // shown at once.
        if (resetTimeline == true)
        {
            Timeline(ec, 0);
        }
        else if (ec.FirstCluster != null)
        {
            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(ec.FirstCluster.Name);
        }

        // Timeline(ec, 0) turns the flag off, so it is set back on as the last step.
        IVE_MainChart.ChartDataManager.disableOnScaleZero = true;
    }

    /// <summary>
    /// Same stop sequence as Stop_Coroutine, but run synchronously without waiting frames between
    /// steps.
    /// </summary>
    public void LightStop(IVE_Settings.Timeline ec, bool resetTimeline)
    {
        ec.playing = false;
        StopAllCoroutines();
        Engine.camera.StopMove();

        foreach (IVE_Settings.Track t in ec.Tracks)
        {
            foreach (IVE_Settings.Event e in t.Events)
            {
                IVE_AnyChart_Manager chartManager = e.GetChartManager();

                switch (e.Type)
                {
                    case IVE_Settings.EventType.Spline:
                        e.Spline.playing = false;
                        break;

                    case IVE_Settings.EventType.AnimationPlay:
                    case IVE_Settings.EventType.AnimationPlayBack:
                    case IVE_Settings.EventType.AnimationReset:
                        e.Animation.Stop();
                        break;

                    case IVE_Settings.EventType.CarouselSet:
                    case IVE_Settings.EventType.CarouselScroll:
                    case IVE_Settings.EventType.CarouselScrollTo:
                    case IVE_Settings.EventType.CarouselDetach:
                    case IVE_Settings.EventType.CarouselAttach:
                        if (e.carouselAnimation != null)
                        {
                            e.carouselAnimation.Stop();
                        }
                        e.Carousel.Reset();
                        break;

                    case IVE_Settings.EventType.ChartSwitch:
                        IVE_MainChart.ChartDataManager.StopAllCoroutines();
                        break;

                    case IVE_Settings.EventType.ChartAnimation:
                        if (e.BarManager)
                            e.BarManager.Stop();
                        else if (e.PieManager)
                            e.PieManager.Stop();
                        else if (e.GraphManager)
                            e.GraphManager.Stop();
                        else
                            IVE_MainChart.ChartDataManager.Stop();
                        break;

                    case IVE_Settings.EventType.CustomFX:
                        e.SetOriginalMaterial();
                        break;

                    case IVE_Settings.EventType.MoviePlay:
                        e.Movie.Pause();
                        break;

                    case IVE_Settings.EventType.AudioPlay:
                        IVE_Main.Environment.GetComponent<AudioSource>().Stop();
                        break;
                }

                if (e.IsChart() && chartManager)
                {
                    chartManager.IveLabel.Show = e.InitialChartIveLabelState;
                    chartManager.EnableIveLabels();
                    chartManager.SetLastDate();
                    chartManager.ResetIveLabels();
                }
            }
        }

        if (resetTimeline == true)
        {
            Timeline(ec, 0);
        }
        else if (ec.FirstCluster != null)
        {
            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(ec.FirstCluster.Name);
        }

        IVE_MainChart.ChartDataManager.disableOnScaleZero = true;
    }

    /// <summary>
    /// Starts a carousel scroll of step items without waiting for it. The carousel's seconds per
    /// step are set for the duration of the call so the whole scroll spans the event's Duration,
    /// then restored.
    /// </summary>
    IEnumerator CarouselScroll(IVE_Settings.Event e, int step, bool rotateLeft)
    {
        float auxSecondsPerStep = e.Carousel.WheelCarousel.Controller.SecondsPerStep;

        // Example: Duration 3 over 2 steps gives 1.5 s per step; without a positive Duration the
        // carousel's own speed is used.
        if (e.Duration > 0)
            e.Carousel.WheelCarousel.Controller.SecondsPerStep = e.Duration / step;

        // A Field of "left" or "right", in any case, overrides the direction passed in. Any other
        // Field keeps it.
        if (e.Field.ToLower() == "left")
            rotateLeft = true;
        if (e.Field.ToLower() == "right")
            rotateLeft = false;

        if (rotateLeft)
            e.Carousel.WheelCarousel.Scroll.MoveLeft(step);
        else
            e.Carousel.WheelCarousel.Scroll.MoveRight(step);

        e.Carousel.WheelCarousel.Controller.SecondsPerStep = auxSecondsPerStep;

        yield break;
    }

    /// <summary>
    /// Moves along a spline according to its mode: REPEAT loops forward until playing is cleared,
    /// ONCE runs a single forward pass, and any other mode runs laps passes, each followed by a
    /// backward pass in PINGPONG. time is the length of each pass in seconds.
    /// </summary>
    public IEnumerator PlaySpline(IVE_Settings.Spline s, float time)
    {
        if (!s.IsValid())
            yield break;
        s.playing = true;

        if (s.splineMode == IVE_Settings.SplineMode.REPEAT)
        {
            while (s.playing == true)
            {
                yield return StartCoroutine(PlaySplineForward(s, time));
            }
        }
        else if (s.splineMode == IVE_Settings.SplineMode.ONCE)
        {
            yield return StartCoroutine(PlaySplineForward(s, time));
        }
        else
        {
            // After each pass the loop checks playing, so Stop or a failed pass ends the laps
            // early.
            for (int i = 0; i < s.laps; i++)
            {
                yield return StartCoroutine(PlaySplineForward(s, time));
                if (!s.playing)
                    break;

                if (s.splineMode == IVE_Settings.SplineMode.PINGPONG)
                {
                    yield return StartCoroutine(PlaySplineBackward(s, time));
                    if (!s.playing)
                        break;
                }
            }
        }
        s.playing = false;
    }

    /// <summary>
    /// One forward pass from the spline's start to its end over time seconds. A non-positive time
    /// snaps to the start and clears playing, which also ends the outer loops.
    /// </summary>
    IEnumerator PlaySplineForward(IVE_Settings.Spline s, float time)
    {
        s.Position(0);
        if (time <= 0)
        {
            s.playing = false;
            yield break;
        }

        s.currentTime = 0;

        if (s.speed == IVE_Settings.SplineSpeed.CONSTANT && s.spline.length >= 0.001f)
        {
            // At constant speed the step per frame is the spline length over time, scaled by the
            // nominal frame interval. Example: length 10, time 5 and 50 FPS give 0.02 × 2 = 0.04
            // per frame. Position then advances currentTime by that distance.
            float step = 1f / IVE_Main.Stats.FPS;
            float speed = step * (s.spline.length / time);
            while (s.currentTime <= 1)
            {
                if (!s.playing)
                    yield break;

                s.Position(ref s.currentTime, speed);
                yield return null;
            }

            yield break;
        }

        while (s.currentTime <= 1)
        {
            if (!s.playing)
                yield break;

            // Otherwise the parameter grows by real frame time over time, so the pass lasts about
            // time seconds whatever the frame rate.
            s.currentTime += (Time.deltaTime / time);
            s.Position(s.currentTime);
            yield return null;
        }
    }

    /// <summary>
    /// Mirror of the forward pass, from the end back to the start; constant speed here uses a fixed
    /// 0.01 step instead of the frame interval.
    /// </summary>
    IEnumerator PlaySplineBackward(IVE_Settings.Spline s, float time)
    {
        s.Position(1);
        if (time <= 0)
        {
            s.playing = false;
            yield break;
        }

        s.currentTime = 1;

        if (s.speed == IVE_Settings.SplineSpeed.CONSTANT && s.spline.length >= 0.001f)
        {
            float step = 0.01f;
            float speed = step * (s.spline.length / time);
            while (s.currentTime >= 0)
            {
                if (!s.playing)
                    yield break;

                s.Position(ref s.currentTime, -speed);
                yield return null;
            }

            yield break;
        }

        while (s.currentTime >= 0)
        {
            if (!s.playing)
                yield break;

            s.currentTime -= (Time.deltaTime / time);
            s.Position(s.currentTime);
            yield return null;
        }
    }

    /// <summary>
    /// Moves the camera to destination over time seconds. The performer follows, fades out or fades
    /// in depending on which of the two views has one; an index below 0 means none. Field of view
    /// is blended alongside.
    /// </summary>
    public IEnumerator CameraMove(IVE_Settings.View source, IVE_Settings.View destination, float time, float waiting = 0f, bool setView = true)
    {
        IVE_Settings.PerformerSettings orig = source.GetPerformer();
        IVE_Settings.PerformerSettings dest = destination.GetPerformer();

        // same performer
        if (orig.index == dest.index)
        {
            // move with performer
            if (orig.index >= 0)
                Performer.Play.MoveTo(dest.place.pos, time, CameraMovement.MovementInterpolation.Smoothstep);
        }
        // stop performer before camera ends
        else if (orig.index >= 0 && dest.index < 0)
        {
            Performer.Play.FadeOut(time);
        }
        // a hidden performer appears before camera ends
        else if (orig.index < 0 && dest.index >= 0)
        {
            Performer.Go.SetActive(true);
            Performer.Play.FadeIn(time);
        }

        float startFov = Camera.main.fieldOfView;
        float endFov = destination.camera.fov;

        Engine.camera.MoveTo(destination.camera.pos, destination.camera.rot, time, CameraMovement.MovementInterpolation.Smootherstep);

        // Field of view follows the camera movement's own interpolant, so it stays in step with
        // the smootherstep easing.
        while (Engine.camera.MovementTimeLeft > 0)
        {
            Camera.main.fieldOfView = Mathf.Lerp(startFov, endFov, Engine.camera.Interpolant);
            yield return null;
        }

        // If the movement was stopped early the source view is restored. Otherwise the destination
        // view is set only when setView is true.
        if (Engine.camera.MovementStopped)
        {
            IVE_Main.manager.SetView(source.id);
        }
        else if (setView)
        {
            IVE_Main.manager.SetView(destination.id);
        }
    }

    /// <summary>
    /// Finishes the field-of-view blend for a camera movement started elsewhere, then optionally
    /// sets the view by id.
    /// </summary>
    IEnumerator CameraMoveEnding(float startFov, float endFov, string viewId, bool setView)
    {
        while (Engine.camera.MovementTimeLeft > 0)
        {
            Camera.main.fieldOfView = Mathf.Lerp(startFov, endFov, Engine.camera.Interpolant);
            yield return null;
        }

        if (setView)
        {
            IVE_Main.manager.SetView(viewId);
        }
    }

    /// <summary>
    /// Moves, turns or scales the object toward a target over timeToMove seconds. Origin and target
    /// are fixed at the start, and a zero time snaps directly to the target.
    /// </summary>
    public IEnumerator ObjectMove(GameObject obj, string operation, Vector3 values, float timeToMove, float waiting = 0)
    {
        Vector3 origin = ObjectOrigin(obj, operation);
        Vector3 target = ObjectTarget(obj, operation, values);

        if (timeToMove == 0)
        {
            ObjectSet(obj, operation, target);
            yield break;
        }

        float t = 0f;
        // t is increased before each write, so the last frame passes 1. Vector3.Lerp and
        // Quaternion.Slerp clamp it, so the move ends exactly on the target.
        while (t <= 1f)
        {
            t += Time.deltaTime / timeToMove;
            ObjectMove(obj, operation, origin, target, t);
            yield return null;
        }
    }

    IEnumerator ObjectMoveEnding(GameObject obj, string operation, Vector3 origin, Vector3 target, float timeToMove)
    {

        float t = 0f;
        while (t <= 1f)
        {
            t += Time.deltaTime / timeToMove;
            ObjectMove(obj, operation, origin, target, t);
            yield return null;
        }
    }

    /// <summary>
    /// Writes a local transform value. "rotate" and "rotation" take Euler angles, "translate" and
    /// "position" set the position, "scale" sets the scale, in any case; other operations do
    /// nothing.
    /// </summary>
    void ObjectSet(GameObject obj, string operation, Vector3 target)
    {
        if (operation.ToLower() == "rotate" || operation.ToLower() == "rotation")
            obj.transform.localRotation = Quaternion.Euler(target);
        else if (operation.ToLower() == "translate" || operation.ToLower() == "position")
            obj.transform.localPosition = target;
        else if (operation.ToLower() == "scale")
            obj.transform.localScale = target;
    }

    /// <summary>
    /// Same operation names as ObjectSet. The value is interpolated from origin to target, with
    /// rotations going through quaternions on the shortest path.
    /// </summary>
    void ObjectMove(GameObject obj, string operation, Vector3 origin, Vector3 target, float time)
    {
        if (operation.ToLower() == "rotate" || operation.ToLower() == "rotation")
            obj.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(origin), Quaternion.Euler(target), time);
        else if (operation.ToLower() == "translate" || operation.ToLower() == "position")
            obj.transform.localPosition = Vector3.Lerp(origin, target, time);
        else if (operation.ToLower() == "scale")
            obj.transform.localScale = Vector3.Lerp(origin, target, time);
    }

    /// <summary>
    /// Returns the current local value the operation would change, or zero for an unknown
    /// operation.
    /// </summary>
    Vector3 ObjectOrigin(GameObject obj, string operation)
    {
        Vector3 origin = Vector3.zero;
        if (operation.ToLower() == "rotate" || operation.ToLower() == "rotation")
            origin = obj.transform.localRotation.eulerAngles;
        else if (operation.ToLower() == "translate" || operation.ToLower() == "position")
            origin = obj.transform.localPosition;
        else if (operation.ToLower() == "scale")
            origin = obj.transform.localScale;

        return origin;
    }

    /// <summary>
    /// Only "rotate" and "translate" are relative and added to the current value. "rotation",
    /// "position", "scale" and any other name use values as an absolute target. Example: position
    /// (1,0,0) with values (0,2,0) gives (1,2,0) for translate but (0,2,0) for position.
    /// </summary>
    Vector3 ObjectTarget(GameObject obj, string operation, Vector3 values)
    {
        Vector3 target = Vector3.zero;

        if (operation.ToLower() == "rotate")
            target = obj.transform.localRotation.eulerAngles + values;
        else if (operation.ToLower() == "translate")
            target = obj.transform.localPosition + values;
        else
            target = values;

        return target;
    }

    /// <summary>
    /// Plays an animation forward. A positive Duration plays then stops after that many seconds. A
    /// non-negative Waiting plays for that long without stopping. Otherwise the animation runs from
    /// its first sequence entry on its own.
    /// </summary>
    public IEnumerator PlayForward(IVE_Settings.Event e)
    {
        if (e.Type != IVE_Settings.EventType.AnimationPlay)
            yield break;

        if (e.Duration > 0)
        {
            e.Animation.PlayForward();
            yield return new WaitForSeconds(e.Duration);
            e.Animation.Stop();
        }
        else if (e.Waiting >= 0)
        {
            e.Animation.PlayForward();
            yield return new WaitForSeconds(e.Waiting);
        }
        else
        {
            // A looping animation is started and left running; a one-shot one is waited on until
            // its coroutine finishes.
            e.Animation.IndexPlaying = 0;
            if (e.Animation.HasLoop())
                e.Animation.PlayForward();
            else
                yield return StartCoroutine(e.Animation.PlayForwardCoroutine());
        }

    }

    /// <summary>
    /// Plays an animation backward with the same choices as PlayForward, except Waiting must be
    /// strictly positive to be used.
    /// </summary>
    public IEnumerator PlayBackward(IVE_Settings.Event e)
    {
        if (e.Type != IVE_Settings.EventType.AnimationPlayBack)
            yield break;

        if (e.Duration > 0)
        {
            e.Animation.PlayBackward();
            yield return new WaitForSeconds(e.Duration);
            e.Animation.Stop();
        }
        else if (e.Waiting > 0)
        {
            e.Animation.PlayBackward();
            yield return new WaitForSeconds(e.Waiting);
        }
        else
        {
            // Backward playback without a time limit starts at the last entry of the animation's
            // sequence.
            e.Animation.IndexPlaying = e.Animation.IVE_Sequence.Count - 1;
            if (e.Animation.HasLoop())
                e.Animation.PlayBackward();
            else
                yield return StartCoroutine(e.Animation.PlayBackwardCoroutine());
        }
    }

    /// <summary>
    /// Rewinds the movie, waits until the rewind shows time 0, and plays it until its position
    /// passes the event's Duration. It then pauses one frame later.
    /// </summary>
    IEnumerator PlayMovie(IVE_Settings.Event e)
    {
        if (!e.Movie)
            yield break;

        e.Movie.Rewind();
        yield return new WaitUntil(() => e.Movie.MoviePlayer.time <= 0);

        e.Movie.Play();
        yield return new WaitWhile(() => e.Movie.MoviePlayer.time <= e.Duration);
        yield return null;
        e.Movie.Pause();
    }

    /// <summary>
    /// Removes the movie's on-object player, points the scene's object entry back at the scene
    /// child named by Item, shows it, and rebuilds the on-object binding. Nothing happens if no
    /// such child exists.
    /// </summary>
    public void PlayOnObjectOff(IVE_Settings.Event currentEvent)
    {
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();

        Transform transf = scene.Go.transform.Find(currentEvent.Item);
        if (!transf)
            return;

        currentEvent.Movie.item.movie.DestroyPlayOnObject();

        // The object list entry is matched by SimpleItemName, while the child is found by the full
        // Item path.
        scene.object3dList.Find(x => x.id == currentEvent.SimpleItemName()).go = transf.gameObject;
        transf.gameObject.SetActive(true);
        currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);
    }

    /// <summary>
    /// When the loader creates a movie object for the item, the scene child named by Item is hidden
    /// so only the movie version shows.
    /// </summary>
    public void SetObjectToPlay(IVE_Settings.Event currentEvent)
    {
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        if (IVE_Main.IVE_Loader.CreateMovieOnObject(currentEvent.Movie.item, scene))
        {
            Transform transf = scene.Go.transform.Find(currentEvent.Item);
            if (transf)
            {
                transf.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Plays the clip on the environment's shared AudioSource for the event's Duration, then stops
    /// it. With no positive Duration the clip is assigned but not started.
    /// </summary>
    IEnumerator PlayAudio(IVE_Settings.Event e)
    {
        if (!e.Audio)
            yield break;

        AudioSource source = IVE_Main.Environment.GetComponent<AudioSource>();
        source.clip = e.Audio;
        if (e.Duration > 0)
        {
            source.Play();
            yield return new WaitForSeconds(e.Duration);
            source.Stop();
            yield break;
        }
    }

    /// <summary>
    /// Resets the movie object's transform to the origin, no rotation and unit scale, then selects
    /// its item and brings it forward through a new interaction.
    /// </summary>
    public void OnMovieForeground(IVE_Settings.Event e)
    {
        e.Movie.gameObject.transform.position = Vector3.zero;
        e.Movie.gameObject.transform.rotation = Quaternion.identity;
        e.Movie.gameObject.transform.localScale = Vector3.one;

        IVE_Interaction interaction = new IVE_Interaction();
        interaction.SetSelected(e.Movie.item.go);
        interaction.selectedAnimation.OnForeground(interaction);
    }

    /// <summary>
    /// Pauses the movie, resets its transform to the origin, no rotation and unit scale, and
    /// rewinds it to time 0.
    /// </summary>
    public void OnMovieBackground(IVE_Settings.Event e)
    {
        e.Movie.Pause();

        e.Movie.gameObject.transform.position = Vector3.zero;
        e.Movie.gameObject.transform.rotation = Quaternion.identity;
        e.Movie.gameObject.transform.localScale = Vector3.one;

        e.Movie.MoviePlayer.time = 0;
    }

    /// <summary>
    /// Starts a chart animation sized to the event's span. Chart managers get the time left after
    /// the label fades; charts without one play through the chart data manager.
    /// </summary>
    IEnumerator ExecCharAnimation(IVE_Settings.Event e)
    {
        e.Duration = e.EndTime - e.StartTime;
        IEnumerator coroutine = null;

        if (e.GetChartManager())
        {
            float[] vals = (float[])Engine.setting.getValFromString("Vector", e.Field);
            // With labels hidden, both fade times are dropped so the chart animation gets the
            // whole span.
            if (!e.GetChartManager().IveLabel.Show)
                vals[0] = vals[1] = 0;

            // Example: span 10 and fade times 2 and 3 leave 5 s of chart animation between the
            // label fades.
            float time = e.Duration - vals[0] - vals[1];

            if (e.BarManager)
            {
                if (System.Enum.TryParse(e.Component, out IVE_Bar_Manager.AnimationMode animationType))
                    coroutine = e.BarManager.Play(time, vals[0], vals[1], animationType);
            }
            else if (e.PieManager)
            {
                if (System.Enum.TryParse(e.Component, out IVE_Pie_Manager.AnimationMode animationType))
                    coroutine = e.PieManager.Play(time, vals[0], vals[1], animationType);
            }
            else if (e.GraphManager)
            {
                coroutine = e.GraphManager.Play(time, vals[0], vals[1]);
            }
        }
        else
        {
            // When Field reads as true, each stand in the cluster first gets a random score
            // between its format's minimum and maximum.
            if (SettingManager.ConvertToBool(e.Field))
            {
                BelneTec.Cluster cluster = IVE_MainChart.ChartData.GetClusterFromGameObject(e.Object3d);
                foreach (InfoStand stand in cluster.Stands)
                {
                    stand.Score = Random.Range(stand.StandFormat.MinValue, stand.StandFormat.MaxValue);
                }
            }

            coroutine = IVE_MainChart.ChartDataManager.Play(e.Duration);
        }

        StartCoroutine(coroutine);
        yield break;
    }

    /// <summary>
    /// Reads a chart switch's fade settings from the event's strings. Component holds the fade-in
    /// and fade-out effect names, Field the two fade times, and Value the slide spacing. It returns
    /// false when the event has no object or either effect name fails to parse.
    /// </summary>
    bool GetClusterFromEvent(IVE_Settings.Event e,
        out BelneTec.Cluster cluster,
        out BelneTec.FadeEffect fadeEffectIn,
        out BelneTec.FadeEffect fadeEffectOut,
        out float[] fadeTime,
        out float[] slideSpace)
    {
        fadeEffectOut = fadeEffectIn = BelneTec.FadeEffect.None;
        fadeTime = null;
        slideSpace = null;
        cluster = null;
        if (!e.Object3d)
        {
            return false;
        }
        cluster = IVE_MainChart.ChartData.GetClusterFromGameObject(e.Object3d);

        // Component is split into a string pair; the first entry is the fade-in effect and the
        // second the fade-out effect.
        string[] attr = (string[])Engine.setting.getValFromString("VectorString", e.Component);

        if (!System.Enum.TryParse(attr[0], out fadeEffectIn))
            return false;

        if (!System.Enum.TryParse(attr[1], out fadeEffectOut))
            return false;

        // Fade times are read as two numbers: [0] for fading in and [1] for fading out.
        fadeTime = (float[])Engine.setting.getValFromString("Vector", e.Field);
        slideSpace = (float[])Engine.setting.getValFromString("Vector", e.Value);
        return true;
    }

    /// <summary>
    /// Finds the component named by Component on the event's object or its children. The search
    /// starts with the object itself and returns the first match, or null.
    /// </summary>
    Object GetFxComponent(IVE_Settings.Event e)
    {
        // An event with no object resolves it from the current scene by Item and stores it on the
        // event for later calls.
        if (!e.Object3d)
        {
            e.Object3d = IVE_Main.manager.GetCurrentScene().Find(e.Item, out GameObject go);
        }
        if (!e.Object3d)
        {
            return null;
        }

        // GetComponentsInChildren includes the object itself and by default skips inactive
        // children.
        Transform[] objColl = e.Object3d.GetComponentsInChildren<Transform>();
        foreach (var obj in objColl)
        {
            var go = obj.gameObject.GetComponent(e.Component) as MonoBehaviour;
            var go2 = obj.gameObject.GetComponent(e.Component);
            Object component = go == null ? go2 : go as Object;
            if (component != null)
                return component;
        }

        return null;
    }

    /// <summary>
    /// Coroutine wrapper that looks up the effect component, then applies the effect at once and
    /// starts its fades.
    /// </summary>
    IEnumerator CustomFX(IVE_Settings.Event e)
    {
        Object component = GetFxComponent(e);
        if (!component)
            yield break;

        CustomFX(e, component);
    }

    /// <summary>
    /// Finds the member named by Field on the component, public or not, trying the name as written
    /// and then lowercased. For int, float, string, Vector3 and Color members it writes the parsed
    /// Value and returns false. Only a Material member returns true, which lets callers go on to
    /// the material effects.
    /// </summary>
    bool CustomFxFieldType(IVE_Settings.Event e, Object component)
    {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo field = component.GetType().GetField(e.Field, flags);
        PropertyInfo prop = component.GetType().GetProperty(e.Field, flags);
        if (field == null && prop == null)
        {
            field = component.GetType().GetField(e.Field.ToLower(), flags);
            prop = component.GetType().GetProperty(e.Field.ToLower(), flags);
        }
        if (field == null && prop == null)
            return false;

        // Properties take part only when no field of that name exists, because the field's type
        // wins when both are found.
        System.Type fieldType = field == null ? prop.PropertyType : field.FieldType;

        if (fieldType == typeof(int))
        {
            field?.SetValue(component, int.Parse(e.Value));
            prop?.SetValue(component, int.Parse(e.Value));
        }
        else if (fieldType == typeof(float))
        {
            // float.Parse uses the current culture, and both Parse calls throw on text that is not
            // a number.
            field?.SetValue(component, float.Parse(e.Value));
            prop?.SetValue(component, float.Parse(e.Value));
        }
        else if (fieldType == typeof(string))
        {
            field?.SetValue(component, e.Value);
            prop?.SetValue(component, e.Value);
        }
        else if (fieldType == typeof(Vector3))
        {
            float[] vals = (float[])Engine.setting.getValFromString("Vector", e.Value);
            Vector3 newValue = new Vector3(vals[0], vals[1], vals[2]);
            field?.SetValue(component, newValue);
            prop?.SetValue(component, newValue);
        }
        else if (fieldType == typeof(Color))
        {
            float[] vals = (float[])Engine.setting.getValFromString("Vector", e.Value);
            Color newValue = new Color(vals[0], vals[1], vals[2], vals[3]);
            field?.SetValue(component, newValue);
            prop?.SetValue(component, newValue);
        }
        else if (fieldType == typeof(Material))
        {
            // For a Material member Value is not written; callers read it as the name of the
            // effect to run.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts a timed material effect on the event's object over its span. Value chooses the
    /// effect: "dissolve" and "standard" fade the dissolve cutoff, a BlendMode name fades alpha,
    /// and four numbers fade to that color.
    /// </summary>
    void CustomFX(IVE_Settings.Event e, Object component)
    {
        e.Duration = e.EndTime - e.StartTime;
        if (!CustomFxFieldType(e, component))
            return;

        List<Material> matList;
        // Dissolve-style effects swap in dissolve materials. Every other effect works on the
        // original materials, which are restored first.
        if (e.Value.ToLower() == "dissolve" || e.Value.ToLower() == "standard")
        {
            matList = e.SetDissolveMaterial();
        }
        else
        {
            matList = e.SetOriginalMaterial();
        }

        foreach (Material mat in matList)
        {
            if (e.Value.ToLower() == "dissolve")
            {
                // "dissolve" takes the cutoff from 0 to 1 over the span, and "standard" runs it
                // back from 1 to 0.
                StartCoroutine(MaterialCutOff(mat, e.Duration, 0, 1));
            }
            else if (e.Value.ToLower() == "standard")
            {
                StartCoroutine(MaterialCutOff(mat, e.Duration, 1, 0));
            }
            else if (System.Enum.TryParse(e.Value, out Engine.ShaderUtils.BlendMode renderingMode))
            {
                // Ghost fades to transparent white and Opaque to opaque white. Enum.TryParse also
                // accepts a plain number here, and other blend modes change nothing.
                if (renderingMode == Engine.ShaderUtils.BlendMode.Ghost)
                {
                    StartCoroutine(MaterialColor(mat, new Color(1, 1, 1, 0), e.Duration));
                }
                else if (renderingMode == Engine.ShaderUtils.BlendMode.Opaque)
                {
                    StartCoroutine(MaterialColor(mat, new Color(1, 1, 1, 1), e.Duration));
                }
            }
            else
            {
                // Anything else is read as a color; values that do not give four numbers are
                // ignored.
                float[] vect = (float[])Engine.setting.getValFromString("Vector", e.Value);
                if (vect.Length == 4)
                {
                    StartCoroutine(MaterialColor(mat, new Color(vect[0], vect[1], vect[2], vect[3]), e.Duration));
                }
            }
        }
    }

    /// <summary>
    /// Scrub version of CustomFX: the same effects, but set directly from progress t instead of
    /// animated.
    /// </summary>
    void CustomFxSet(IVE_Settings.Event e, Object component, float t)
    {
        if (!CustomFxFieldType(e, component))
            return;

        List<Material> matList;
        // Dissolve shows the original materials only at t 0, and standard only at t 1. In between,
        // dissolve materials are used.
        if (e.Value.ToLower() == "dissolve")
        {
            if (Mathf.Approximately(t, 0))
            {
                matList = e.SetOriginalMaterial();
            }
            else
            {
                matList = e.SetDissolveMaterial();
            }
        }
        else if (e.Value.ToLower() == "standard")
        {
            if (Mathf.Approximately(t, 1))
            {
                matList = e.SetOriginalMaterial();
            }
            else
            {
                matList = e.SetDissolveMaterial();
            }
        }
        else
        {
            matList = e.SetOriginalMaterial();
        }

        foreach (Material mat in matList)
        {
            if (e.Value.ToLower() == "dissolve" || e.Value.ToLower() == "standard")
            {
                // Example: at t 0.3 the cutoff is 0.3 for dissolve and 0.7 for standard.
                float cutOff = t;
                if (e.Value.ToLower() == "standard")
                    cutOff = 1 - t;
                mat.SetFloat("_CutOff", cutOff);
            }
            else if (System.Enum.TryParse(e.Value, out Engine.ShaderUtils.BlendMode renderingMode))
            {
                float alpha;
                if (renderingMode == Engine.ShaderUtils.BlendMode.Ghost)
                {
                    alpha = 1 - t;
                }
                else
                {
                    alpha = t;
                }
                // Alpha falls with progress for Ghost and rises for every other blend mode. The
                // material is switched to Ghost so alpha shows, and MaterialColorEnd makes it
                // opaque again only when alpha ends at exactly 1.
                Engine.ShaderUtils.ChangeRenderMode(mat, Engine.ShaderUtils.BlendMode.Ghost);
                MaterialColorEnd(mat, new Color(mat.color.r, mat.color.g, mat.color.b, alpha));
            }
            else
            {
                // A color effect is set in full regardless of t.
                float[] vect = (float[])Engine.setting.getValFromString("Vector", e.Value);
                if (vect.Length == 4)
                {
                    mat.color = new Color(vect[0], vect[1], vect[2], vect[3]);
                }
            }
        }
    }

    /// <summary>
    /// Moves the material's _CutOff value from start to end over timeToFade seconds, writing it
    /// each frame. A zero time sets end at once.
    /// </summary>
    IEnumerator MaterialCutOff(Material mat, float timeToFade, float start, float end)
    {
        if (timeToFade == 0)
        {
            mat?.SetFloat("_CutOff", end);
            yield break;
        }

        float direction = start > end ? -1 : 1;

        float dist = Mathf.Abs(start - end);

        float t = start;
        float distDone = 0f;
        // The loop stops once the value has moved farther than the distance between start and end.
        // Example: 0 to 1 over 2 s changes it by about 0.008 per frame at 60 FPS. The last write
        // sets end exactly.
        while (distDone <= dist)
        {
            mat?.SetFloat("_CutOff", t);
            yield return null;
            t += direction * Time.deltaTime / timeToFade;
            distDone = Mathf.Abs(t - start);
        }

        mat?.SetFloat("_CutOff", end);
    }

    /// <summary>
    /// Fades the material's color channel by channel to the target over timeToFade seconds, then
    /// applies the target through MaterialColorEnd.
    /// </summary>
    IEnumerator MaterialColor(Material mat, Color target, float timeToFade)
    {
        // Ghost render mode is set first so changes in alpha are visible while fading.
        Engine.ShaderUtils.ChangeRenderMode(mat, Engine.ShaderUtils.BlendMode.Ghost);
        if (timeToFade == 0)
        {
            MaterialColorEnd(mat, target);
            yield break;
        }

        Color origin = mat.color;

        float t = 0f;
        // t is tested before each write, so no written color goes past the target. The exact
        // target is applied after the loop.
        while (t <= 1f)
        {
            mat.color = new Color(
                origin.r + (target.r - origin.r) * t,
                origin.g + (target.g - origin.g) * t,
                origin.b + (target.b - origin.b) * t,
                origin.a + (target.a - origin.a) * t
                );

            yield return null;
            t += Time.deltaTime / timeToFade;
        }

        MaterialColorEnd(mat, target);
    }

    /// <summary>
    /// Applies the final color and returns the material to opaque rendering only when alpha is
    /// exactly 1; any other alpha leaves the render mode as it is.
    /// </summary>
    void MaterialColorEnd(Material mat, Color target)
    {
        mat.color = target;
        if (target.a == 1)
        {
            Engine.ShaderUtils.ChangeRenderMode(mat, Engine.ShaderUtils.BlendMode.Opaque);
        }
    }
}
