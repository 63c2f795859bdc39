// Stand-in for the Unity engine: GameObject and PrimitiveType.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        /// <summary>
        /// Unity's enum also has Sphere, Capsule, Cylinder, Plane and Quad.
        /// </summary>
        Cube
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        /// <summary>
        /// A new object's tag is the empty string in this stub, while Unity starts every object as
        /// "Untagged".
        /// </summary>
        internal string m_tag = "";
        internal SceneData m_scene;
        Transform m_transform;

        /// <summary>
        /// Unity names an object made this way "New Game Object", while this stub names it
        /// "GameObject".
        /// </summary>
        public GameObject() : this("GameObject")
        {
        }

        public GameObject(string name)
        {
            m_name = name;
            m_scene = SceneManager.SceneForNewObject();
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Lifecycle.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted here, while Unity throws for a tag that is not defined.
            set { m_tag = value; }
        }

        /// <summary>
        /// Any int is kept, while Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        internal bool IsAsset
        {
            get { return transform.root.gameObject.m_scene == SceneManager.AssetScene; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf) return false;
                    if (t.m_parent == null && t.m_gameObject.m_scene == SceneManager.AssetScene) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Lifecycle.Refresh(this);
        }

        internal void SetSceneOfTree(SceneData scene)
        {
            m_scene = scene;
            foreach (Transform child in m_transform.m_children) child.m_gameObject.SetSceneOfTree(scene);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentRaw(componentType);
            Lifecycle.Refresh(this);
            return c;
        }

        // Adds the component without sending any message.
        internal Component AddComponentRaw(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_transform is RectTransform existing) return existing;
                RectTransform rt = new RectTransform();
                rt.m_gameObject = this;
                m_transform.ReplaceWith(rt);
                m_components[0] = rt;
                m_transform = rt;
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) Lifecycle.Register(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed) return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed) result.Add(t);
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        // The object's own component is found even while the object is inactive, as the scripts
        // rely on (CameraMinimap asks an inactive marker for its Transform).
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            // Unity, with includeInactive false, finds nothing on an object that is inactive in
            // the hierarchy, its own components included.
            foreach (Component c in m_components)
            {
                if (c is T own && !c.m_destroyed) return own;
            }
            List<T> all = new List<T>();
            Collect(this, includeInactive, all, true);
            return all.Count > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> all = new List<T>();
            Collect(this, includeInactive, all, false);
            return all.ToArray();
        }

        static bool Collect<T>(GameObject go, bool includeInactive, List<T> result, bool firstOnly)
        {
            if (includeInactive || go.activeInHierarchy)
            {
                foreach (Component c in go.m_components)
                {
                    if (c is T t && !c.m_destroyed)
                    {
                        result.Add(t);
                        if (firstOnly) return true;
                    }
                }
            }
            foreach (Transform child in go.m_transform.m_children)
            {
                if (Collect(child.m_gameObject, includeInactive, result, firstOnly)) return true;
            }
            return false;
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                GameObject go = t.m_gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // Calls `method` with one argument on each enabled MonoBehaviour of this object that has it.
        internal void SendMessageToBehaviours(string method, object arg)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed && mb.isActiveAndEnabled)
                    Lifecycle.CallMessage(mb, method, arg);
            }
        }

        // ---- static finders ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            List<string> segs = new List<string>();
            foreach (string p in parts)
            {
                if (p.Length > 0) segs.Add(p);
            }
            if (segs.Count == 0) return null;
            foreach (GameObject go in Lifecycle.AllObjects())
            {
                if (go.m_name != segs[segs.Count - 1] || !go.activeInHierarchy) continue;
                Transform t = go.m_transform;
                bool ok = true;
                for (int i = segs.Count - 2; i >= 0; i--)
                {
                    t = t.m_parent;
                    if (t == null || t.m_gameObject.m_name != segs[i])
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok && rooted && t.m_parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Lifecycle.AllObjects())
            {
                // A tag that is not defined matches nothing here, while Unity throws.
                if (go.m_tag == tag && go.activeInHierarchy) result.Add(go);
            }
            return result.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unity's primitive also gets a MeshFilter holding the cube mesh, while this one gets
            // only a MeshRenderer and a BoxCollider.
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
