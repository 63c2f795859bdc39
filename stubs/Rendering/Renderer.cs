// Stand-in for the Unity engine: Renderer, MeshRenderer, SpriteRenderer (materials and settings as plain data; draws nothing).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        readonly HashSet<Material> instances = new HashSet<Material>();
        MaterialPropertyBlock block;
        bool m_Enabled = true;
        bool m_BoundsSet;
        Bounds m_Bounds;

        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

        // The mesh's own box; a unit cube unless the scene sets another.
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // Nothing hides a renderer here but being off or inactive.
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        // localBounds carried through the transform as a world-aligned box, unless a script set one.
        public Bounds bounds
        {
            get
            {
                if (m_BoundsSet) return m_Bounds;
                Transform t = transform;
                Vector3 center = t.TransformPoint(localBounds.center);
                Vector3 e = Vector3.Scale(localBounds.extents, t.lossyScale);
                Quaternion r = t.rotation;
                Vector3 ax = r * new Vector3(e.x, 0f, 0f);
                Vector3 ay = r * new Vector3(0f, e.y, 0f);
                Vector3 az = r * new Vector3(0f, 0f, e.z);
                Vector3 ext = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(center, ext * 2f);
            }
            set { m_Bounds = value; m_BoundsSet = true; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        // A copy of the array, as in Unity: writing into it changes nothing.
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // This renderer's own copy of the first material, made on first use.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = Instance(m_Materials[0]);
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                if (value != null) instances.Add(value);
            }
        }

        // This renderer's own copies of all its materials.
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) m_Materials[i] = Instance(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                foreach (Material m in m_Materials) if (m != null) instances.Add(m);
            }
        }

        Material Instance(Material shared)
        {
            if (shared != null && instances.Contains(shared)) return shared;
            // The copy keeps the source's name unchanged, whereas Unity names such an instance
            // after its source with " (Instance)" appended.
            Material copy = shared != null ? new Material(shared) : new Material();
            instances.Add(copy);
            return copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (block == null) return;
            foreach (KeyValuePair<int, object> kv in block.values) properties.values[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                block = null;
                return;
            }
            block = new MaterialPropertyBlock();
            foreach (KeyValuePair<int, object> kv in properties.values) block.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }
}
