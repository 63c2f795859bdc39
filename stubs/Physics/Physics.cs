// Stand-in for the Unity engine: Physics (raycasts against BoxColliders and trigger messages between them; no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray, maxDistance, layerMask, out hitInfo);
        }

        static List<BoxCollider> LiveBoxes()
        {
            List<BoxCollider> list = new List<BoxCollider>();
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
                if (box.enabled && box.gameObject.activeInHierarchy) list.Add(box);
            return list;
        }

        // The nearest box, trigger or not, the ray enters in front of its origin (a ray that starts inside a box does not hit it).
        static bool Cast(Ray ray, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            float best = maxDistance;
            foreach (BoxCollider box in LiveBoxes())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                box.GetWorldBox(out Vector3 c, out Quaternion r, out Vector3 h);
                Quaternion inv = Quaternion.Inverse(r);
                Vector3 o = inv * (ray.origin - c);
                Vector3 d = inv * ray.direction;
                if (!EnterBox(o, d, h, out float t)) continue;
                if (t > best) continue;
                best = t;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(t), collider = box };
            }
            return found;
        }

        // Slab test against the box -h..h; t is where the ray enters.
        static bool EnterBox(Vector3 o, Vector3 d, Vector3 h, out float t)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -h[i] || o[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i];
                float t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) tMin = t1;
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;
            t = tMin;
            return true;
        }

        // Separating-axis test for two oriented boxes.
        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            a.GetWorldBox(out Vector3 ca, out Quaternion ra, out Vector3 ha);
            b.GetWorldBox(out Vector3 cb, out Quaternion rb, out Vector3 hb);
            Vector3[] A = { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward };
            Vector3[] B = { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
            Vector3 d = cb - ca;
            List<Vector3> axes = new List<Vector3>(15);
            axes.AddRange(A);
            axes.AddRange(B);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Vector3 c = Vector3.Cross(A[i], B[j]);
                    if (c.sqrMagnitude > 1e-10f) axes.Add(c);
                }
            foreach (Vector3 axis in axes)
            {
                float pa = ha.x * Math.Abs(Vector3.Dot(A[0], axis)) + ha.y * Math.Abs(Vector3.Dot(A[1], axis)) + ha.z * Math.Abs(Vector3.Dot(A[2], axis));
                float pb = hb.x * Math.Abs(Vector3.Dot(B[0], axis)) + hb.y * Math.Abs(Vector3.Dot(B[1], axis)) + hb.z * Math.Abs(Vector3.Dot(B[2], axis));
                if (Math.Abs(Vector3.Dot(d, axis)) > pa + pb) return false;
            }
            return true;
        }

        // Pairs that overlapped at the last step, keyed by the two instance ids (smaller first).
        static Dictionary<(int, int), (BoxCollider, BoxCollider)> touching = new Dictionary<(int, int), (BoxCollider, BoxCollider)>();

        // Called by the frame loop after each fixed step: OnTriggerEnter / Stay / Exit for box pairs,
        // at least one of them a trigger, that do not share an object or a Rigidbody.
        internal static void Step()
        {
            List<BoxCollider> boxes = LiveBoxes();
            Dictionary<(int, int), (BoxCollider, BoxCollider)> now = new Dictionary<(int, int), (BoxCollider, BoxCollider)>();
            List<(BoxCollider, BoxCollider, string)> messages = new List<(BoxCollider, BoxCollider, string)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject) continue;
                    Rigidbody rba = a.attachedRigidbody, rbb = b.attachedRigidbody;
                    if (rba != null && rba == rbb) continue;
                    if (!Overlap(a, b)) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { BoxCollider tmp = a; a = b; b = tmp; }
                    (int, int) key = (a.GetInstanceID(), b.GetInstanceID());
                    now[key] = (a, b);
                    messages.Add((a, b, touching.ContainsKey(key) ? "OnTriggerStay" : "OnTriggerEnter"));
                }
            }
            // A pair stops touching only while both boxes are still live; a box switched off or destroyed sends no exit.
            foreach (KeyValuePair<(int, int), (BoxCollider, BoxCollider)> kv in touching)
            {
                if (now.ContainsKey(kv.Key)) continue;
                BoxCollider a = kv.Value.Item1, b = kv.Value.Item2;
                if (a != null && b != null && boxes.Contains(a) && boxes.Contains(b)) messages.Add((a, b, "OnTriggerExit"));
            }
            touching = now;
            foreach ((BoxCollider a, BoxCollider b, string method) in messages)
            {
                Send(a, b, method);
                Send(b, a, method);
            }
        }

        // To the collider's object and, when its Rigidbody lives on a parent, to that object too.
        static void Send(Collider self, Collider other, string method)
        {
            if (self == null || other == null) return;
            GameObject go = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            go.SendMessageToBehaviours(method, other);
            if (rb != null && rb.gameObject != go && rb.gameObject != null) rb.gameObject.SendMessageToBehaviours(method, other);
        }
    }
}
