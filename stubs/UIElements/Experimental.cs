// Stand-in for Unity's UnityEngine.UIElements.Experimental namespace: only imported by the project (FitOutViewEditController), so it holds the plain easing curve.
namespace UnityEngine.UIElements.Experimental
{
    public static class Easing
    {
        public static float Linear(float t) => t;
    }
}
