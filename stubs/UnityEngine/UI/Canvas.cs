// Stand-in for the Unity engine's Canvas, CanvasGroup and CanvasRenderer (namespace UnityEngine).
// They hold their values; nothing is drawn. A Canvas gives its object a RectTransform, as the
// engine's does.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;

        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            UI.Graphic.EnsureRectTransform(owner);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;

        // Clamped to [0, 1], as the engine does.
        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp01(value); }
        }

        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        // Nothing is drawn and nothing reads the alpha back.
        public void SetAlpha(float alpha)
        {
        }
    }
}
