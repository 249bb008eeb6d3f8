// Stand-in for the Unity engine's AnimationClip, AnimationEvent, WrapMode and PlayMode
// (namespace UnityEngine). A clip animates only the active state of objects under its object
// (SetCurve of GameObject "m_IsActive"), which it sets to the curve's last value when it has
// played to its end: it has a name, a settable length (seconds, 0 by default) and its events,
// which Animation and Animator send to their object with SendMessage at that end.
// SampleAnimation does nothing visible.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }

        // The one parameter that is set (object reference, string, float, int), else null.
        internal object Parameter
        {
            get
            {
                if (objectReferenceParameter != null)
                {
                    return objectReferenceParameter;
                }
                if (!string.IsNullOrEmpty(stringParameter))
                {
                    return stringParameter;
                }
                if (floatParameter != 0f)
                {
                    return floatParameter;
                }
                if (intParameter != 0)
                {
                    return intParameter;
                }
                return null;
            }
        }
    }

    public sealed class AnimationClip : Object
    {
        float m_length;
        AnimationEvent[] m_events = new AnimationEvent[0];
        // The active-state curves, by the path of their object under the animated one.
        readonly Dictionary<string, AnimationCurve> m_activeCurves = new Dictionary<string, AnimationCurve>();

        public AnimationClip()
        {
        }

        // Seconds; settable in the stand-in (0 by default: the clip ends at the next frame).
        public float length
        {
            get { return m_length; }
            set { m_length = Math.Max(0f, value); }
        }

        // A copy, sorted by time, as the engine gives.
        public AnimationEvent[] events
        {
            get { return (AnimationEvent[])m_events.Clone(); }
            set { m_events = (value ?? new AnimationEvent[0]).Where(e => e != null).OrderBy(e => e.time).ToArray(); }
        }

        // Nothing is animated in the stand-in.
        public void SampleAnimation(GameObject go, float time)
        {
        }

        // Only the active state of a GameObject ("m_IsActive") is kept; other curves animate nothing.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (type == typeof(GameObject) && propertyName == "m_IsActive")
            {
                m_activeCurves[relativePath] = curve;
            }
        }

        // At the clip's end: sets the active states its curves end on, then sends each event to
        // go's components, in time order (reverse order when played backwards).
        internal void PlayedToEnd(GameObject go, bool backwards)
        {
            foreach (KeyValuePair<string, AnimationCurve> curve in m_activeCurves)
            {
                Transform target = go.transform;
                foreach (string name in curve.Key.Split('/'))
                {
                    target = target == null ? null : target.Cast<Transform>().FirstOrDefault(child => child.name == name);
                }
                if (target != null)
                {
                    target.gameObject.SetActive(curve.Value.Evaluate(backwards ? 0f : length) > 0.5f);
                }
            }
            AnimationEvent[] list = backwards ? m_events.Reverse().ToArray() : m_events;
            foreach (AnimationEvent e in list)
            {
                if (!IsAlive(go))
                {
                    return;
                }
                if (!string.IsNullOrEmpty(e.functionName))
                {
                    go.SendMessage(e.functionName, e.Parameter, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
