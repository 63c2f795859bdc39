// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, the base of the interface components).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}
