// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the base behaviour of every uGUI component.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }

        // True while the component is enabled on an active-in-hierarchy GameObject.
        public virtual bool IsActive()
        {
            return this != null && enabled && gameObject.activeInHierarchy;
        }
    }
}
