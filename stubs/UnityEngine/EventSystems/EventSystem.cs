// Stand-in for the engine's UIBehaviour and EventSystem (UnityEngine.EventSystems). No pointer is ever over the UI unless the
// host says so through pointerOverGameObject.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem last;

        // The most recently enabled event system that is still active and enabled.
        public static EventSystem current
        {
            get => last != null && last.isActiveAndEnabled ? last : null;
            set => last = value;
        }

        public bool pointerOverGameObject { get; set; }

        protected virtual void OnEnable()
        {
            last = this;
        }

        public bool IsPointerOverGameObject() => pointerOverGameObject;
        public bool IsPointerOverGameObject(int pointerId) => pointerOverGameObject;
    }
}
