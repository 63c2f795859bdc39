// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour and the EventSystem's selection; no pointer handling).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}
