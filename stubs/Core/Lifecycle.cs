// Stand-in for the Unity engine: the bookkeeping behind the frame loop (lifecycle messages, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Lifecycle
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_needStart = new List<MonoBehaviour>();
        static readonly List<GameObject> s_pending = new List<GameObject>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int s_deferDepth;
        static bool s_dirty;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            s_behaviours.Add(mb);
        }

        internal static List<GameObject> AllObjects()
        {
            if (s_dirty)
            {
                s_objects.RemoveAll(g => g.m_destroyed);
                s_behaviours.RemoveAll(b => b.m_destroyed);
                s_dirty = false;
            }
            return s_objects;
        }

        // ---- deferring Awake/OnEnable while a scene or a clone is being built ----

        internal static void BeginDefer()
        {
            s_deferDepth++;
        }

        internal static void EndDefer()
        {
            s_deferDepth--;
            if (s_deferDepth > 0) return;
            while (s_pending.Count > 0)
            {
                GameObject[] list = s_pending.ToArray();
                s_pending.Clear();
                foreach (GameObject go in list) Refresh(go);
            }
        }

        internal static void MarkPending(GameObject go)
        {
            s_pending.Add(go);
        }

        // Brings every MonoBehaviour of the tree in line with its active and enabled state:
        // Awake once when first active, OnEnable/OnDisable on changes.
        internal static void Refresh(GameObject go)
        {
            if (s_deferDepth > 0)
            {
                s_pending.Add(go);
                return;
            }
            if (go.m_destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed) RefreshOne(mb, active);
            }
            foreach (Transform child in go.transform.m_children.ToArray()) Refresh(child.m_gameObject);
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (s_deferDepth > 0)
            {
                s_pending.Add(mb.m_gameObject);
                return;
            }
            if (!mb.m_destroyed) RefreshOne(mb, mb.m_gameObject.activeInHierarchy);
        }

        static void RefreshOne(MonoBehaviour mb, bool active)
        {
            if (active)
            {
                if (!mb.m_awoken)
                {
                    mb.m_awoken = true;
                    Call(mb, "Awake");
                }
                if (mb.m_enabled && !mb.m_enabledState && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
                {
                    mb.m_enabledState = true;
                    if (!mb.m_started) s_needStart.Add(mb);
                    Call(mb, "OnEnable");
                }
                else if (!mb.m_enabled && mb.m_enabledState)
                {
                    mb.m_enabledState = false;
                    Call(mb, "OnDisable");
                }
            }
            else
            {
                if (mb.m_enabledState)
                {
                    mb.m_enabledState = false;
                    Call(mb, "OnDisable");
                }
                Coroutines.Stop(mb, c => true);
            }
        }

        // ---- per-frame calls ----

        internal static void RunPendingStarts()
        {
            while (s_needStart.Count > 0)
            {
                MonoBehaviour[] list = s_needStart.ToArray();
                s_needStart.Clear();
                foreach (MonoBehaviour mb in list)
                {
                    if (mb.m_destroyed || mb.m_started || !mb.m_enabledState) continue;
                    mb.m_started = true;
                    MethodInfo m = FindMethod(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    object result = Invoke(mb, m, null);
                    if (result is IEnumerator routine) Coroutines.Start(mb, routine, null);
                }
            }
        }

        internal static void FixedUpdateAll()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_started && mb.m_enabledState)
                {
                    Resolve(mb);
                    if (mb.m_fixedUpdate != null) Run(mb.m_fixedUpdate);
                }
            }
        }

        internal static void UpdateAll()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_started && mb.m_enabledState)
                {
                    Resolve(mb);
                    if (mb.m_update != null) Run(mb.m_update);
                }
            }
        }

        internal static void LateUpdateAll()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_started && mb.m_enabledState)
                {
                    Resolve(mb);
                    if (mb.m_lateUpdate != null) Run(mb.m_lateUpdate);
                }
            }
        }

        // The GUI pass after LateUpdate: this frame's labels start empty.
        internal static void OnGUIAll()
        {
            GUI.Labels.Clear();
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                // OnGUI runs once per frame here, while Unity calls it several times per frame,
                // once for each GUI event such as layout and repaint.
                if (!mb.m_destroyed && mb.m_started && mb.m_enabledState) Call(mb, "OnGUI");
            }
        }

        internal static void SendToAll(string method, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_awoken) CallMessage(mb, method, arg);
            }
        }

        static void Resolve(MonoBehaviour mb)
        {
            if (mb.m_resolved) return;
            mb.m_resolved = true;
            mb.m_update = MakeAction(mb, "Update");
            mb.m_fixedUpdate = MakeAction(mb, "FixedUpdate");
            mb.m_lateUpdate = MakeAction(mb, "LateUpdate");
        }

        static Action MakeAction(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return null;
            if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
            return () => m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                PlayerLoop.LogException(e);
            }
        }

        // ---- reflection ----

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                PlayerLoop.LogException(e);
                return null;
            }
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m != null) Invoke(mb, m, null);
        }

        // Calls a method with one argument (or none, when the method takes none).
        internal static void CallMessage(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            if (m != null && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            {
                Invoke(mb, m, new[] { arg });
                return;
            }
            m = FindMethod(mb.GetType(), name, 0);
            if (m != null) Invoke(mb, m, null);
        }

        internal static bool CallByName(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            Invoke(mb, m, null);
            return true;
        }

        internal static IEnumerator CallCoroutineMethod(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = null;
            if (value != null) m = FindMethod(mb.GetType(), name, 1);
            if (m == null) m = FindMethod(mb.GetType(), name, 0);
            if (m == null && value == null) m = FindMethod(mb.GetType(), name, 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("StartCoroutine(\"" + name + "\"): " + mb.GetType().Name + " has no such coroutine.");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return (IEnumerator)Invoke(mb, m, args);
        }

        // ---- destroying ----

        internal static void ScheduleDestroy(Object obj)
        {
            s_destroyQueue.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                if (s_destroyQueue.Count == 0) return;
                List<Object> due = new List<Object>(s_destroyQueue);
                s_destroyQueue.Clear();
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_enabledState)
                        {
                            mb.m_enabledState = false;
                            Call(mb, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_components) Kill(c);
                    g.m_destroyed = true;
                }
                Transform t = go.transform;
                if (t.m_parent != null) t.m_parent.m_children.RemoveAt(t.IndexIn(t.m_parent.m_children));
                s_dirty = true;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroy: a Transform goes only with its object.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.m_enabledState)
                    {
                        mb.m_enabledState = false;
                        Call(mb, "OnDisable");
                    }
                    if (mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
                }
                Kill(comp);
                comp.m_gameObject.m_components.RemoveAll(c => ReferenceEquals(c, comp));
                s_dirty = true;
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void Kill(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.m_enabledState = false;
                Coroutines.Stop(mb, x => true);
                Invokes.Cancel(mb);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_children) CollectTree(child.m_gameObject, list);
        }

        internal static void DestroyAll()
        {
            foreach (GameObject go in AllObjects().ToArray())
            {
                if (!go.m_destroyed && go.transform.m_parent == null) DestroyNow(go);
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_needStart.Clear();
            s_pending.Clear();
            s_destroyQueue.Clear();
            s_deferDepth = 0;
            s_dirty = false;
        }
    }
}
