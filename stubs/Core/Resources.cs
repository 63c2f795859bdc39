// Stand-in for the Unity engine: Resources (text from Resources/<path>.txt, else registered assets) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_text;

        public TextAsset(string text)
        {
            m_text = text;
        }

        public string text
        {
            get { return m_text; }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        // Registers an asset under a path. A GameObject registered here is a prefab: it leaves the
        // scenes (no messages, not found by Find) and is only a source for Instantiate.
        public static void Register(string path, Object asset)
        {
            s_assets[Normalize(path)] = asset;
            if (asset is GameObject go)
            {
                go.transform.SetParent(null, true);
                go.SetSceneOfTree(SceneManagement.SceneManager.AssetScene);
                Lifecycle.Refresh(go);
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            string p = Normalize(path);
            if (s_assets.TryGetValue(p, out Object asset) && asset is T t && asset) return t;
            if (typeof(T) == typeof(TextAsset)) return (T)(Object)ReadText(p);
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T))) return null;
            // A path with no registered asset still gives an object for any concrete type other
            // than TextAsset, GameObject or a component. That object is one cached placeholder per
            // type and path, named after the path's last part, where Unity's Load returns null.
            string key = typeof(T).FullName + ":" + p;
            if (!s_placeholders.TryGetValue(key, out Object placeholder))
            {
                if (typeof(T).IsAbstract) return null;
                bool hasCtor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                placeholder = (Object)(hasCtor ? Activator.CreateInstance(typeof(T), true) : RuntimeHelpers.GetUninitializedObject(typeof(T)));
                placeholder.m_name = p.Substring(p.LastIndexOf('/') + 1);
                s_placeholders[key] = placeholder;
            }
            return (T)placeholder;
        }

        public static Object Load(string path)
        {
            string p = Normalize(path);
            if (s_assets.TryGetValue(p, out Object asset) && asset) return asset;
            return ReadText(p);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string p = Normalize(path);
            List<T> result = new List<T>();
            foreach (KeyValuePair<string, Object> kv in s_assets)
            {
                if ((kv.Key == p || p.Length == 0 || kv.Key.StartsWith(p + "/")) && kv.Value is T t && kv.Value) result.Add(t);
            }
            return result.ToArray();
        }

        static TextAsset ReadText(string path)
        {
            string rel = Path.Combine("Resources", path + ".txt");
            foreach (string dir in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                string file = Path.Combine(dir, rel);
                if (File.Exists(file))
                {
                    TextAsset asset = new TextAsset(File.ReadAllText(file));
                    asset.m_name = path.Substring(path.LastIndexOf('/') + 1);
                    return asset;
                }
            }
            return null;
        }

        internal static void ResetAll()
        {
            s_assets.Clear();
            s_placeholders.Clear();
        }
    }
}
