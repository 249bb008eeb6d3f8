// Stand-in for the Unity engine's Canvas, CanvasGroup and CanvasRenderer (namespace UnityEngine).
// They hold their values; nothing is drawn. A Canvas gives its object a RectTransform, as the
// engine's does.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public string sortingLayerName { get; set; } = "Default";
        public bool pixelPerfect { get; set; }

        public bool isRootCanvas
        {
            get
            {
                Transform parent = transform.parent;
                return parent == null || parent.GetComponentInParent<Canvas>() == null;
            }
        }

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

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_color = Color.white;

        public bool cull { get; set; }

        public void SetAlpha(float alpha)
        {
            m_color.a = alpha;
        }

        public float GetAlpha()
        {
            return m_color.a;
        }

        public void SetColor(Color color)
        {
            m_color = color;
        }

        public Color GetColor()
        {
            return m_color;
        }
    }
}
