// Stand-in for the DeltaDNA analytics SDK (DeltaDNA): DDNA.Instance records events by printing
// their name and parameters (Debug.Log) and dropping them; engagement requests answer at once
// with no message (empty JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA
    {
        private static readonly DDNA s_instance = new DDNA();

        private DDNA()
        {
        }

        public static DDNA Instance
        {
            get
            {
                return s_instance;
            }
        }

        public bool HasStarted { get; private set; }

        public void StartSDK()
        {
            HasStarted = true;
        }

        /// <summary>
        /// Prints the event and drops it.
        /// </summary>
        public void RecordEvent(GameEvent gameEvent)
        {
            if (gameEvent == null)
            {
                throw new ArgumentNullException("gameEvent");
            }
            if (!HasStarted)
            {
                Debug.LogWarning("[DDNA] SDK not started, event dropped: " + gameEvent.Describe());
                return;
            }
            Debug.Log("[DDNA] event " + gameEvent.Describe());
        }

        /// <summary>
        /// Answers at once through onCompleted with the same engagement, holding no message.
        /// </summary>
        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            if (engagement == null)
            {
                throw new ArgumentNullException("engagement");
            }
            // onError is never called and the parameters added to the engagement are sent nowhere;
            // the DeltaDNA SDK sends them to its engagement service and reports a failed request
            // through onError.
            engagement.SetResponse(new Dictionary<string, object>());
            if (onCompleted != null)
            {
                onCompleted(engagement);
            }
        }

        internal static string Describe(string name, Dictionary<string, object> parameters)
        {
            StringBuilder sb = new StringBuilder(name);
            sb.Append(" {");
            bool first = true;
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                sb.Append(first ? " " : ", ");
                first = false;
                sb.Append(pair.Key).Append('=').Append(FormatValue(pair.Value));
            }
            sb.Append(first ? "}" : " }");
            return sb.ToString();
        }

        private static string FormatValue(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                return (string)value;
            }
            if (value is IDictionary)
            {
                StringBuilder sb = new StringBuilder("{");
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    sb.Append(first ? "" : ", ");
                    first = false;
                    sb.Append(Convert.ToString(entry.Key, CultureInfo.InvariantCulture)).Append('=').Append(FormatValue(entry.Value));
                }
                return sb.Append('}').ToString();
            }
            if (value is IEnumerable)
            {
                StringBuilder sb = new StringBuilder("[");
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    sb.Append(first ? "" : ", ");
                    first = false;
                    sb.Append(FormatValue(item));
                }
                return sb.Append(']').ToString();
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class GameEvent
    {
        private readonly Dictionary<string, object> m_params = new Dictionary<string, object>();

        public GameEvent(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Event name must not be empty", "name");
            }
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Adding a key again replaces its value.
        /// </summary>
        public GameEvent AddParam(string key, object value)
        {
            m_params[key] = value;
            return this;
        }

        internal string Describe()
        {
            return DDNA.Describe(Name, m_params);
        }
    }

    public class Engagement
    {
        private readonly Dictionary<string, object> m_params = new Dictionary<string, object>();

        public Engagement(string decisionPoint)
        {
            if (string.IsNullOrEmpty(decisionPoint))
            {
                throw new ArgumentException("Decision point must not be empty", "decisionPoint");
            }
            DecisionPoint = decisionPoint;
        }

        public string DecisionPoint { get; private set; }

        /// <summary>
        /// The response's JSON: null until the request has been answered.
        /// </summary>
        public Dictionary<string, object> JSON { get; private set; }

        public Engagement AddParam(string key, object value)
        {
            m_params[key] = value;
            return this;
        }

        internal void SetResponse(Dictionary<string, object> json)
        {
            JSON = json;
        }
    }
}
