// Stand-in for the Unity engine's UnityEngine.Events: UnityAction and UnityEvent.
// Listeners are called in the order they were added; a listener that throws is logged
// (EngineLoop.LogException) and the others still run, as the engine does. Listeners are kept as
// delegates; a copy of a Button made by Instantiate points its listeners at the copies of their
// targets inside the copied hierarchy (see Button).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        // A new event with the same listeners (for a copy made by Instantiate).
        internal abstract UnityEventBase CloneListeners();

        // Each listener's target when it is an engine object, else null.
        internal abstract List<Object> ListenerTargets();

        // Points listener i at targets[i] when that is another live object of a fitting type.
        internal abstract void RetargetListeners(List<Object> targets);

        internal static List<Object> Targets<TDelegate>(List<TDelegate> listeners) where TDelegate : Delegate
        {
            var list = new List<Object>();
            foreach (TDelegate d in listeners)
            {
                list.Add(d?.Target as Object);
            }
            return list;
        }

        internal static void Retarget<TDelegate>(List<TDelegate> listeners, List<Object> targets) where TDelegate : Delegate
        {
            for (int i = 0; i < listeners.Count && i < targets.Count; i++)
            {
                TDelegate d = listeners[i];
                Object target = targets[i];
                if (d == null || target == null || ReferenceEquals(target, d.Target) || !(d.Target is Object)
                    || !d.Method.DeclaringType.IsInstanceOfType(target))
                {
                    continue;
                }
                listeners[i] = (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), target, d.Method);
            }
        }

        internal static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                EngineLoop.LogException(e);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                if (call != null)
                {
                    Call(() => call());
                }
            }
        }

        internal override UnityEventBase CloneListeners()
        {
            UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType(), true);
            copy.m_listeners.AddRange(m_listeners);
            return copy;
        }

        internal override List<Object> ListenerTargets()
        {
            return Targets(m_listeners);
        }

        internal override void RetargetListeners(List<Object> targets)
        {
            Retarget(m_listeners, targets);
        }
    }
}
