namespace IVE_Settings
{
    /// <summary>
    /// What an item is built from; the loader dispatches on it.
    /// </summary>
    public enum ItemType { NONE, DATABASE, IMAGE, MOVIE, VIDEO, NDI, BOOK, URL }

    /// <summary>
    /// Where an item lives: among the scene's 3D objects or inside a carousel.
    /// </summary>
    public enum ParentType { OBJECT3D, CAROUSEL }

    /// <summary>
    /// Kind of object a timeline track drives; the names fill the Add track dropdown.
    /// </summary>
    public enum TrackType { Object, CustomFX, Scene, View, Camera, Spline, Animation, Carousel, Audio, Movie, Chart }

    /// <summary>
    /// What one timeline event does; Timeline.GetTypeFromEventType maps each to its track type.
    /// </summary>
    public enum EventType
    {
        Undefined,
        CameraMove,
        ObjectMove, ObjectShow, ObjectHide, ObjectReset, ObjectResetState,
        CustomFX,
        AnimationPlay, AnimationPlayBack, AnimationReset,
        Spline,
        CarouselSet, CarouselScroll, CarouselScrollTo, CarouselDetach, CarouselAttach,
        ChartSet, ChartSwitch, ChartIndex, ChartAnimation, ChartShowLabel,
        AudioPlay, MoviePlay, SceneSet, ViewSet
    }

    public enum SplineLookAtMode { None, FixedPoint, Spline, Object, NormalWithTransform }

    public enum SplineMode { ONCE, LOOP, PINGPONG, REPEAT, MANY }

    public enum SplineSpeed { CONSTANT }

    public enum SplinePath { Free, Circle }

    /// <summary>
    /// Marks the things a timeline window can edit (Timeline and Spline).
    /// </summary>
    public interface ITimelineType { }
}
