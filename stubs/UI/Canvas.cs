// Stand-in for the Unity engine: Canvas, CanvasGroup and UI.CanvasScaler (plain data).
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
    // Nothing is laid out, so only the match the scripts set is kept.
    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight;
    }
}
