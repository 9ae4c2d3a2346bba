// Stand-in for Unity's UnityEngine.CanvasGroup: fades a uGUI subtree and can make it non-interactable.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
