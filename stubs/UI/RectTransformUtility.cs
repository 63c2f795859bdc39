// Stand-in for the Unity engine: RectTransformUtility (plain screen-point math).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Without a camera the world point is taken as a screen point (as for an overlay canvas).
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
