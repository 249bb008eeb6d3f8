// Stand-in for the Unity engine's UnityEngine.Audio AudioMixer and AudioMixerGroup. SetFloat and
// GetFloat store and read exposed parameter values; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        AudioMixer()
        {
        }

        // Stand-in-only: makes a mixer.
        public static AudioMixer StandInCreate(string name)
        {
            AudioMixer mixer = new AudioMixer();
            mixer.name = name;
            return mixer;
        }

        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }

        // False when the parameter was never set.
        public bool GetFloat(string name, out float value)
        {
            return m_values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        AudioMixerGroup()
        {
        }

        // Stand-in-only: makes a group of mixer (the group does not keep it: nothing reads it).
        public static AudioMixerGroup StandInCreate(string name, AudioMixer mixer)
        {
            AudioMixerGroup group = new AudioMixerGroup();
            group.name = name;
            return group;
        }
    }
}
