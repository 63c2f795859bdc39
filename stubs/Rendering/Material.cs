// Stand-in for the Unity engine: Material (property values, keywords and pass flags kept as plain data).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly HashSet<string> disabledPasses = new HashSet<string>();

        // A blank material (what a missing asset becomes).
        public Material() { }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            values.Clear();
            foreach (KeyValuePair<int, object> kv in mat.values) values[kv.Key] = kv.Value;
            keywords.Clear();
            keywords.UnionWith(mat.keywords);
            disabledPasses.Clear();
            disabledPasses.UnionWith(mat.disabledPasses);
        }

        T Get<T>(int id, T fallback) { return values.TryGetValue(id, out object v) && v is T t ? t : fallback; }

        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Color GetColor(string name) { return Get(Shader.PropertyToID(name), default(Color)); }
        public Color GetColor(int nameID) { return Get(nameID, default(Color)); }

        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        /// <summary>
        /// Offset and scale become separate entries keyed by the texture name plus _Offset or
        /// _Scale; Unity keeps both in one _ST vector property of the texture.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) { values[Shader.PropertyToID(name + "_Offset")] = value; }
        public void SetTextureScale(string name, Vector2 value) { values[Shader.PropertyToID(name + "_Scale")] = value; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

        // Every pass is enabled until a script turns it off.
        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            if (enabled) disabledPasses.Remove(passName);
            else disabledPasses.Add(passName);
        }
        public bool GetShaderPassEnabled(string passName) { return !disabledPasses.Contains(passName); }
    }
}
