// Stand-in for the Unity engine's UnityEngine.UI graphics: Graphic, MaskableGraphic, Text, Image
// and RawImage. They hold their values; nothing is drawn. As in the engine, adding a graphic
// gives its object a RectTransform (replacing a plain Transform) and a CanvasRenderer.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_color = Color.white;

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            EnsureRectTransform(owner);
            if (owner.GetComponent<CanvasRenderer>() == null)
            {
                owner.AddComponent(typeof(CanvasRenderer));
            }
        }

        // Replaces a plain Transform with a RectTransform, as the engine does for UI components.
        internal static void EnsureRectTransform(GameObject owner)
        {
            if (owner != null && !(owner.transform is RectTransform))
            {
                owner.AddComponent(typeof(RectTransform));
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_text = "";

        // Null is kept as the empty string, as the engine does.
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Filled = 3 }

        public enum FillMethod { Radial360 = 4 }

        float m_fillAmount = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }

        // Clamped to [0, 1], as the engine does.
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
