/// <summary>
/// Carousel commands that IVE_Gesture turns into moves of the carousel wheel.
/// </summary>
public enum GestureAction
{
    CarouselLeft,
    CarouselRight
}
