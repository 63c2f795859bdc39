// Stand-in for the Unity engine: Canvas, CanvasGroup and UI.CanvasScaler (plain data; the scaler sets the canvas scale each frame).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;

        // The whole screen, in pixels.
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
    }

    public class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;
        public float alpha { get { return m_alpha; } set { m_alpha = Mathf.Clamp01(value); } }
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight;

        // As in Unity, the scaler puts its scale on the canvas every frame.
        protected virtual void Update()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            canvas.scaleFactor = uiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeScale() : scaleFactor;
        }

        float ScreenSizeScale()
        {
            float w = Screen.width / referenceResolution.x;
            float h = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Math.Min(w, h);
                case ScreenMatchMode.Shrink: return Math.Max(w, h);
                default:
                    float logW = (float)Math.Log(w, 2), logH = (float)Math.Log(h, 2);
                    return (float)Math.Pow(2, Mathf.Lerp(logW, logH, matchWidthOrHeight));
            }
        }
    }
}
