// Stand-in for the Unity engine's AnimationClip, AnimationEvent, WrapMode and PlayMode
// (namespace UnityEngine). A clip animates nothing: it has a name, a settable length (seconds, 0
// by default) and its events, which Animation and Animator send to their object with
// SendMessage when the clip has played to its end. SampleAnimation does nothing visible.
using System;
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

        // Sends each event to go's components, in time order (reverse order when played backwards).
        internal void SendEvents(GameObject go, bool backwards)
        {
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
