// Stand-in for the Unity engine: Rigidbody, Collision, ContactPoint (plain data; no dynamics).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;

        // Position and rotation are the transform's.
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
    }

    public struct ContactPoint
    {
        public Vector3 normal { get; internal set; }
    }

    // Never produced by the stand-in (no OnCollision messages); a test may build one.
    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
        public Vector3 impulse;
    }
}
