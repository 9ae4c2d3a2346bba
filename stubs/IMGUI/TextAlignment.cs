// Stand-in for Unity's UnityEngine.TextAlignment: how text lines align (GUI code and tree-view column headers).
namespace UnityEngine
{
    public enum TextAlignment { Left, Center, Right }
}
