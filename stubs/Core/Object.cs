// Stand-in for the Unity engine: Object (base of every engine object), Instantiate, Destroy, Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Only None is declared, and FindObjectsByType ignores its argument; Unity's enum also has
    /// InstanceID, which sorts the results by instance ID.
    /// </summary>
    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        static int s_nextId = 1;

        internal string m_name = "";
        internal bool m_destroyed;
        internal int m_id = s_nextId++;

        internal static int NextId()
        {
            return s_nextId++;
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID()
        {
            return m_id;
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return m_id;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, default(Vector3), default(Quaternion), true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation, true);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Lifecycle.ScheduleDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.SetSceneOfTree(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Find ----

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindAll<T>(false).ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindAll<T>(includeInactive).ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return FindAll<T>(false).ToArray();
        }

        internal static List<T> FindAll<T>(bool includeInactive) where T : Object
        {
            List<T> result = new List<T>();
            foreach (GameObject go in Lifecycle.AllObjects())
            {
                if (go.IsAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g)
                {
                    result.Add(g);
                    continue;
                }
                foreach (Component c in go.m_components)
                {
                    if (c is T t && !c.m_destroyed) result.Add(t);
                }
            }
            return result;
        }
    }

    // Copies an object; for a GameObject the whole tree with every component's fields,
    // references into the original tree pointing to the clones.
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("Instantiate was given no object to copy.");
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component comp) srcRoot = comp.gameObject;
            if (srcRoot == null)
            {
                // This is a memberwise copy, so lists, arrays and nested objects stay shared with
                // the original, whereas Unity builds the copy from the serialized fields and so
                // duplicates such values.
                Object copy = (Object)CloneMemberwise(original);
                copy.m_name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Lifecycle.BeginDefer();
            GameObject dstRoot;
            try
            {
                dstRoot = CloneTree(srcRoot, map);
                dstRoot.m_name = srcRoot.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                }
                Transform t = dstRoot.transform;
                if (parent == null || worldPositionStays)
                {
                    t.localPosition = srcRoot.transform.position;
                    t.localRotation = srcRoot.transform.rotation;
                }
                if (parent != null) t.SetParent(parent, worldPositionStays);
                if (placed)
                {
                    t.position = position;
                    t.rotation = rotation;
                }
                Lifecycle.MarkPending(dstRoot);
            }
            finally
            {
                Lifecycle.EndDefer();
            }
            if (original is GameObject) return dstRoot;
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name);
            map[src] = dst;
            dst.m_tag = src.m_tag;
            dst.layer = src.layer;
            dst.m_activeSelf = src.m_activeSelf;
            Transform st = src.transform;
            if (st is RectTransform srt)
            {
                // Only sizeDelta is carried over, so anchors, pivot and anchored position start as
                // on a new RectTransform, whereas Unity copies all RectTransform settings to the
                // clone.
                RectTransform drt = dst.AddComponent<RectTransform>();
                drt.sizeDelta = srt.sizeDelta;
            }
            Transform dt = dst.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component n = dst.AddComponentRaw(c.GetType());
                if (c is Behaviour sb) ((Behaviour)n).m_enabled = sb.m_enabled;
                map[c] = n;
            }
            foreach (Transform child in st.m_children)
            {
                if (child.gameObject.m_destroyed) continue;
                GameObject dc = CloneTree(child.gameObject, map);
                dc.transform.SetParent(dt, false);
            }
            return dst;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBase(t) && t != typeof(object); t = t.BaseType)
            {
                // Private fields are copied even without SerializeField, unlike Unity, where
                // fields it does not serialize keep the values the new object was constructed
                // with.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object value = f.GetValue(src);
                    if (TryCopy(value, f.FieldType, map, out object copy)) f.SetValue(dst, copy);
                }
            }
        }

        static bool IsEvent(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.Events") return true;
            }
            return false;
        }

        static bool IsUserSerializable(Type type)
        {
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && (type.Namespace == null || !type.Namespace.StartsWith("System"));
        }

        // Values Unity would not serialize (dictionaries, other plain classes) are left as the new
        // component's own: returns false then.
        static bool TryCopy(object value, Type declared, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            if (value == null) return true;
            Type type = value.GetType();
            if (type.IsValueType || value is string) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped)) copy = mapped;
                return true;
            }
            // Delegate fields are copied, with targets inside the cloned tree moved to their
            // clones; Unity does not serialize delegates, so its clone keeps the value the new
            // object was constructed with.
            if (value is Delegate d)
            {
                copy = RebindDelegate(d, map);
                return true;
            }
            // An object reached twice stays shared in the copy, whereas Unity serializes plain
            // classes by value (without SerializeReference), so each field that referred to one
            // object gets its own copy.
            if (map.TryGetValue(value, out object seen))
            {
                copy = seen;
                return true;
            }
            if (value is Array arr)
            {
                Array na = Array.CreateInstance(type.GetElementType(), arr.Length);
                map[value] = na;
                for (int i = 0; i < arr.Length; i++)
                {
                    TryCopy(arr.GetValue(i), type.GetElementType(), map, out object e);
                    na.SetValue(e, i);
                }
                copy = na;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList nl = (IList)Activator.CreateInstance(type);
                map[value] = nl;
                foreach (object item in src)
                {
                    TryCopy(item, type.GetGenericArguments()[0], map, out object e);
                    nl.Add(e);
                }
                copy = nl;
                return true;
            }
            // Listeners added at run time (AddListener) are not serialized: a clone's events start
            // without them, as in Unity.
            if (IsEvent(type))
            {
                copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                return true;
            }
            if (IsUserSerializable(type))
            {
                object n = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = n;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        TryCopy(f.GetValue(value), f.FieldType, map, out object fv);
                        f.SetValue(n, fv);
                    }
                }
                copy = n;
                return true;
            }
            return false;
        }

        static Delegate RebindDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target != null && map.TryGetValue(part.Target, out object target))
                    p = Delegate.CreateDelegate(part.GetType(), target, part.Method);
                result = Delegate.Combine(result, p);
            }
            return result;
        }

        static object CloneMemberwise(object o)
        {
            MethodInfo mc = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            Object copy = (Object)mc.Invoke(o, null);
            copy.m_destroyed = false;
            copy.m_id = Object.NextId();
            return copy;
        }
    }
}
