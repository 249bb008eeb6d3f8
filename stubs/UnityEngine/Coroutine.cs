// Stand-in for the Unity engine's coroutine types and yield instructions.
using System;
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
        internal readonly IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        object m_wait;
        int m_waitFrame;
        float m_waitUntil;
        int m_waitFixedStep;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal void Wait(object instruction)
        {
            m_wait = instruction;
            m_waitFrame = Time.frameCount;
            m_waitFixedStep = EngineLoop.FixedStepCount;
            if (instruction is WaitForSeconds w)
            {
                m_waitUntil = Time.time + w.m_seconds;
            }
        }

        internal bool IsReady(EngineLoop.CoroutinePhase phase)
        {
            switch (m_wait)
            {
                case WaitForEndOfFrame _:
                    return phase == EngineLoop.CoroutinePhase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == EngineLoop.CoroutinePhase.Fixed && EngineLoop.FixedStepCount > m_waitFixedStep;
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

    public sealed class WaitForFixedUpdate : YieldInstruction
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

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
