// Stand-in for the Unity engine's Animator, AnimatorStateInfo and StateMachineBehaviour (namespace
// UnityEngine). There is no controller asset: the host registers each state with its clip (and
// behaviours) through the stand-in-only StandInAddState, and may add trigger and exit-time
// transitions and a default state. A played state lasts its clip's length (0 when it has no clip
// or no length is set: done at the next frame), in scaled time (unscaled with the update mode
// UnscaledTime, for panels shown while the game is paused); normalizedTime grows from 0 to 1
// over it (and on, as in the engine). When the clip has played through, its AnimationEvents are
// sent to the object with SendMessage. A state's behaviours get OnStateEnter when it is played.
// Bool parameters are accepted; no transition reads them. Disabling the Animator forgets its state
// and triggers, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public sealed class Animator : Behaviour
    {
        sealed class State
        {
            public string m_name;
            public AnimationClip m_clip;
            public StateMachineBehaviour[] m_behaviours = new StateMachineBehaviour[0];

            public float Length
            {
                get { return m_clip != null ? m_clip.length : 0f; }
            }
        }

        sealed class TriggerTransition
        {
            public string m_trigger;
            public string m_state;
        }

        Dictionary<string, State> m_states = new Dictionary<string, State>();
        List<TriggerTransition> m_triggerTransitions = new List<TriggerTransition>();
        Dictionary<string, string> m_exitTransitions = new Dictionary<string, string>();
        HashSet<string> m_triggers = new HashSet<string>();

        State m_current;
        float m_time;
        int m_playFrame = -1;
        bool m_ended;

        // ---- stand-in-only: the controller ----

        // Stand-in-only: the state entered whenever the Animator is running without one (after it
        // is enabled, as the engine enters the controller's default state). Null: none.
        public string StandInDefaultState { get; set; }

        // Stand-in-only: registers (or replaces) a state, its clip and its behaviours.
        public void StandInAddState(string stateName, AnimationClip clip, params StateMachineBehaviour[] behaviours)
        {
            m_states[stateName] = new State
            {
                m_name = stateName,
                m_clip = clip,
                m_behaviours = (behaviours ?? new StateMachineBehaviour[0]).Where(b => !ReferenceEquals(b, null)).ToArray(),
            };
        }

        // Stand-in-only: setting trigger plays stateName (and consumes the trigger). Without any
        // transition for a trigger, the trigger plays the registered state of its own name.
        public void StandInAddTrigger(string trigger, string stateName)
        {
            m_triggerTransitions.Add(new TriggerTransition { m_trigger = trigger, m_state = stateName });
        }

        // Stand-in-only: when fromState's clip has played to its end, toState plays.
        public void StandInAddTransition(string fromState, string toState)
        {
            m_exitTransitions[fromState] = toState;
        }

        // ---- engine API ----

        public AnimatorUpdateMode updateMode { get; set; }

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        // Without a normalizedTime, a state that is already playing and not finished goes on;
        // otherwise it starts at normalizedTime (0 by default). An unregistered state counts as a
        // state without a clip.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (!m_states.TryGetValue(stateName ?? "", out State state))
            {
                state = new State { m_name = stateName };
            }
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (m_current != null && m_current.m_name == state.m_name && !m_ended)
                {
                    return;
                }
                normalizedTime = 0f;
            }
            Enter(state, normalizedTime);
        }

        public void SetTrigger(string name)
        {
            m_triggers.Add(name);
            EvaluateTriggers();
        }

        // No transition reads parameters here: the value changes nothing.
        public void SetBool(string name, bool value)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return Info(m_current);
        }

        // ---- the running state ----

        AnimatorStateInfo Info(State s)
        {
            if (s == null)
            {
                return new AnimatorStateInfo();
            }
            float length = s.Length;
            float normalized = length > 0f ? m_time / length : (m_ended ? 1f : 0f);
            return new AnimatorStateInfo { normalizedTime = normalized };
        }

        void Enter(State state, float normalizedTime)
        {
            m_current = state;
            m_time = normalizedTime * state.Length;
            m_ended = false;
            m_playFrame = Time.frameCount;
            CallBehaviours(state, (b, info) => b.OnStateEnter(this, info, 0));
        }

        void CallBehaviours(State s, Action<StateMachineBehaviour, AnimatorStateInfo> call)
        {
            if (s.m_behaviours.Length == 0)
            {
                return;
            }
            AnimatorStateInfo info = Info(s);
            foreach (StateMachineBehaviour b in s.m_behaviours)
            {
                try
                {
                    call(b, info);
                }
                catch (Exception e)
                {
                    EngineLoop.LogException(e);
                }
            }
        }

        void EvaluateTriggers()
        {
            foreach (string trigger in m_triggers.ToArray())
            {
                if (!m_triggers.Contains(trigger))
                {
                    continue;
                }
                string target = null;
                bool hasTransition = false;
                foreach (TriggerTransition t in m_triggerTransitions)
                {
                    if (t.m_trigger == trigger)
                    {
                        hasTransition = true;
                        target = t.m_state;
                        break;
                    }
                }
                if (!hasTransition && m_states.ContainsKey(trigger))
                {
                    target = trigger;
                }
                if (target != null)
                {
                    m_triggers.Remove(trigger);
                    Play(target, 0, 0f);
                }
            }
        }

        void Update()
        {
            if (m_current == null)
            {
                if (StandInDefaultState != null)
                {
                    Play(StandInDefaultState, 0, 0f);
                }
                return;
            }
            if (m_triggers.Count > 0)
            {
                EvaluateTriggers();
            }
            if (m_playFrame == Time.frameCount)
            {
                return;
            }
            State s = m_current;
            float length = s.Length;
            m_time += updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (m_ended || m_time < length)
            {
                return;
            }
            m_ended = true;
            s.m_clip?.PlayedToEnd(gameObject, false);
            if (m_current == s && m_exitTransitions.TryGetValue(s.m_name ?? "", out string next))
            {
                Play(next, 0, 0f);
            }
        }

        void OnDisable()
        {
            m_current = null;
            m_ended = false;
            m_time = 0f;
            m_triggers.Clear();
        }

        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            // A copy made by Instantiate gets its own controller: states (with their own
            // behaviours), transitions and triggers, and no current state.
            var states = new Dictionary<string, State>();
            foreach (var pair in m_states)
            {
                states[pair.Key] = new State
                {
                    m_name = pair.Value.m_name,
                    m_clip = pair.Value.m_clip,
                    m_behaviours = pair.Value.m_behaviours.Select(b => (StateMachineBehaviour)b.ShallowCopy()).ToArray(),
                };
            }
            m_states = states;
            m_triggerTransitions = new List<TriggerTransition>(m_triggerTransitions);
            m_exitTransitions = new Dictionary<string, string>(m_exitTransitions);
            m_triggers = new HashSet<string>(m_triggers);
            m_current = null;
            m_time = 0f;
            m_ended = false;
            m_playFrame = -1;
        }
    }
}
