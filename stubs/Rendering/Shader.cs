// Stand-in for the Unity engine: Shader (a name, property ids and global values; compiles nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public Shader() { }

        // The same Shader object for the same name.
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader))
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = idNames.Count;
                idNames.Add(name);
                ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { globals[nameID] = value; }
        public static Texture GetGlobalTexture(string name) { return GetGlobal<Texture>(PropertyToID(name)); }
        public static Texture GetGlobalTexture(int nameID) { return GetGlobal<Texture>(nameID); }
        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
        public static float GetGlobalFloat(string name) { return GetGlobal<float>(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return GetGlobal<float>(nameID); }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = value; }
        public static Color GetGlobalColor(string name) { return GetGlobal<Color>(PropertyToID(name)); }
        public static Color GetGlobalColor(int nameID) { return GetGlobal<Color>(nameID); }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }

        static T GetGlobal<T>(int id)
        {
            return globals.TryGetValue(id, out object v) && v is T t ? t : default(T);
        }
    }
}
