// Stand-in for the Unity engine: Material (property values, keywords and pass flags kept as plain data).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly HashSet<string> disabledPasses = new HashSet<string>();

        public Shader shader;
        public int renderQueue = -1;

        // A blank material (what a missing asset becomes).
        public Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
            if (shader != null) name = shader.name;
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            renderQueue = source.renderQueue;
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

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        T Get<T>(int id, T fallback) { return values.TryGetValue(id, out object v) && v is T t ? t : fallback; }

        public bool HasProperty(string name) { return values.ContainsKey(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return values.ContainsKey(nameID); }

        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Color GetColor(string name) { return Get(Shader.PropertyToID(name), default(Color)); }
        public Color GetColor(int nameID) { return Get(nameID, default(Color)); }

        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
        public Vector4 GetVector(string name) { return Get(Shader.PropertyToID(name), default(Vector4)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, default(Vector4)); }

        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

        // Offset and scale live under "<name>_ST" as (scale.x, scale.y, offset.x, offset.y).
        Vector4 GetST(string name) { return Get(Shader.PropertyToID(name + "_ST"), new Vector4(1f, 1f, 0f, 0f)); }
        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            values[Shader.PropertyToID(name + "_ST")] = new Vector4(st.x, st.y, value.x, value.y);
        }
        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            values[Shader.PropertyToID(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w);
        }
        public Vector2 GetTextureOffset(string name) { Vector4 st = GetST(name); return new Vector2(st.z, st.w); }
        public Vector2 GetTextureScale(string name) { Vector4 st = GetST(name); return new Vector2(st.x, st.y); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public string[] shaderKeywords
        {
            get { return new List<string>(keywords).ToArray(); }
            set { keywords.Clear(); if (value != null) keywords.UnionWith(value); }
        }

        // Every pass is enabled until a script turns it off.
        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            if (enabled) disabledPasses.Remove(passName);
            else disabledPasses.Add(passName);
        }
        public bool GetShaderPassEnabled(string passName) { return !disabledPasses.Contains(passName); }
    }
}
