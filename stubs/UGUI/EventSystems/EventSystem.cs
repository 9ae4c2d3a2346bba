// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the scene's event system (the last enabled one is current).
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
