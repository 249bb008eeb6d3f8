// Stand-in for the Unity engine's legacy Animation component and AnimationState (namespace
// UnityEngine). Nothing moves. Clips are registered by name with AddClip (setting `clip` registers
// the default clip too). A played state advances with scaled time times its speed; a Once
// state stops when it passes its clip's end (or its start when played backwards) and its time goes
// back to 0; a Loop/PingPong state plays until stopped; a ClampForever state stays playing at its
// end. Each time a state plays through its clip, the clip's AnimationEvents are sent to the object
// with SendMessage. The default clip plays when the component is enabled; disabling stops every
// state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal bool m_enabled;
        internal int m_playFrame = -1;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        // Starts playing; a state that is already playing goes on.
        internal void Enable()
        {
            if (!m_enabled)
            {
                m_playFrame = Time.frameCount;
            }
            m_enabled = true;
        }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float normalizedTime
        {
            get
            {
                float l = length;
                return l > 0f ? time / l : 0f;
            }
            set { time = value * length; }
        }

        internal AnimationState Copy()
        {
            return new AnimationState(clip, name) { speed = speed, wrapMode = wrapMode };
        }

        internal WrapMode EffectiveWrapMode
        {
            get { return wrapMode != WrapMode.Default ? wrapMode : WrapMode.Once; }
        }
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> m_states = new List<AnimationState>();
        AnimationClip m_clip;

        // The default clip; setting it also registers it under its name when no state has that name.
        public AnimationClip clip
        {
            get { return m_clip; }
            set
            {
                m_clip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public AnimationState this[string name]
        {
            get { return m_states.Find(s => s.name == name); }
        }

        public bool isPlaying
        {
            get { return m_states.Exists(s => s.m_enabled); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                throw new NullReferenceException("AddClip: clip is null");
            }
            AnimationState old = this[newName];
            if (old != null)
            {
                m_states.Remove(old);
            }
            m_states.Add(new AnimationState(clip, newName));
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        public bool Play(PlayMode mode)
        {
            return m_clip != null && Play(m_clip.name, mode);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        // A state that is already playing goes on from where it is, as in the engine. Every state
        // is on the same layer, so either mode stops the others.
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in m_states)
            {
                if (s != state)
                {
                    StopState(s);
                }
            }
            state.Enable();
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_states)
            {
                StopState(s);
            }
        }

        static void StopState(AnimationState s)
        {
            s.m_enabled = false;
            s.time = 0f;
        }

        void OnEnable()
        {
            if (m_clip != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            foreach (AnimationState s in m_states.ToArray())
            {
                if (!s.m_enabled || s.m_playFrame == Time.frameCount)
                {
                    continue;
                }
                Advance(s, Time.deltaTime * s.speed);
            }
        }

        void Advance(AnimationState s, float dt)
        {
            float length = s.length;
            float before = s.time;
            s.time += dt;
            bool backwards = s.speed < 0f;
            bool passedEnd = backwards ? s.time <= 0f : s.time >= length;
            WrapMode mode = s.EffectiveWrapMode;
            if ((mode == WrapMode.Loop || mode == WrapMode.PingPong) && length > 0f)
            {
                // One round of events for each pass through the clip.
                int laps = backwards
                    ? (int)Math.Floor((length - s.time) / length) - (int)Math.Floor((length - before) / length)
                    : (int)Math.Floor(s.time / length) - (int)Math.Floor(before / length);
                for (int i = 0; i < laps && s.m_enabled; i++)
                {
                    s.clip?.PlayedToEnd(gameObject, backwards);
                }
                return;
            }
            if (!passedEnd)
            {
                return;
            }
            if (mode == WrapMode.ClampForever)
            {
                bool firstTime = backwards ? before > 0f : before < length;
                s.time = backwards ? 0f : length;
                if (firstTime)
                {
                    s.clip?.PlayedToEnd(gameObject, backwards);
                }
                return;
            }
            StopState(s);
            s.clip?.PlayedToEnd(gameObject, backwards);
        }

        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            // A copy made by Instantiate gets its own states, none playing.
            var states = new List<AnimationState>();
            foreach (AnimationState s in m_states)
            {
                states.Add(s.Copy());
            }
            m_states = states;
        }
    }
}
