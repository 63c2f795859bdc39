// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour and the EventSystem's selection; no pointer handling).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
    }

    public class EventSystem : UIBehaviour
    {
        GameObject m_Selected;

        // The first enabled EventSystem on an active object.
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem es in FindObjectsOfType<EventSystem>())
                    if (es.enabled) return es;
                return null;
            }
        }

        // Set by the player or a test when the pointer is over an interface element.
        public bool pointerOverGameObject;

        public bool IsPointerOverGameObject() { return pointerOverGameObject; }
        public bool IsPointerOverGameObject(int pointerId) { return pointerOverGameObject; }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }
    }
}
