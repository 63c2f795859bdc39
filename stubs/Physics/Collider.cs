// Stand-in for the Unity engine: Collider and BoxCollider (boxes that Physics.Raycast and the trigger step look at).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger;

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The world box: centre, the three unit axes and the half sizes along them.
        internal void GetWorldBox(out Vector3 worldCenter, out Quaternion rotation, out Vector3 halfSize)
        {
            Transform t = transform;
            worldCenter = t.TransformPoint(center);
            rotation = t.rotation;
            Vector3 s = Vector3.Scale(size, t.lossyScale) * 0.5f;
            halfSize = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }
}
