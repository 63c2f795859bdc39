// Stand-in for the Unity engine: Shader (a name, property ids and global values; compiles nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public Shader() { }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                // Ids here count from 0 in order of first use, unlike Unity's ids.
                id = ids.Count;
                ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
        public static Texture GetGlobalTexture(string name) { return GetGlobal<Texture>(PropertyToID(name)); }

        static T GetGlobal<T>(int id)
        {
            return globals.TryGetValue(id, out object v) && v is T t ? t : default(T);
        }
    }
}
