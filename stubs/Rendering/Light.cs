// Stand-in for the Unity engine: Light (plain data; lights nothing).
namespace UnityEngine
{
    public enum LightType
    {
        Directional,
        Point
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
    }
}
