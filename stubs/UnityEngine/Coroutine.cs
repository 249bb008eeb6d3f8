// Stand-in for the Unity engine's coroutine types and yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        object m_wait;
        int m_waitFrame;
        float m_waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Wait(object instruction)
        {
            m_wait = instruction;
            m_waitFrame = Time.frameCount;
            if (instruction is WaitForSeconds w)
            {
                m_waitUntil = Time.time + w.m_seconds;
            }
        }

        internal bool IsReady(EngineLoop.CoroutinePhase phase)
        {
            if (m_wait is WaitForEndOfFrame)
            {
                return phase == EngineLoop.CoroutinePhase.EndOfFrame;
            }
            if (phase != EngineLoop.CoroutinePhase.Update)
            {
                return false;
            }
            switch (m_wait)
            {
                case WaitForSeconds _:
                    return Time.time >= m_waitUntil;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case Coroutine other:
                    return other.m_done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > m_waitFrame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_seconds;
        float m_until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            m_seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f)
                {
                    m_until = Time.realtimeSinceStartup + m_seconds;
                }
                if (Time.realtimeSinceStartup < m_until)
                {
                    return true;
                }
                m_until = -1f;
                return false;
            }
        }
    }

    /// <summary>
    /// Only isDone is modelled; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal void Complete()
        {
            isDone = true;
        }
    }
}
