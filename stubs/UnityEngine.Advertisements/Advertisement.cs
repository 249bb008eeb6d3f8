// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): no ad is ever ready, unless a
// test's own call (Advertisement.StandInMakeReady) makes one ready and sets its result; metadata
// (GDPR consent) is stored.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public class MetaData
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public MetaData(string category)
        {
            this.category = category;
        }

        public string category { get; private set; }

        public void Set(string key, object value)
        {
            m_values[key] = value;
        }

        public object Get(string key)
        {
            object value;
            return m_values.TryGetValue(key, out value) ? value : null;
        }

        internal IEnumerable<KeyValuePair<string, object>> Values
        {
            get
            {
                return m_values;
            }
        }
    }

    public static class Advertisement
    {
        private static readonly Dictionary<string, Queue<ShowResult>> s_ready = new Dictionary<string, Queue<ShowResult>>();
        private static readonly Dictionary<string, MetaData> s_metaData = new Dictionary<string, MetaData>();

        public static bool isInitialized { get; private set; }

        /// <summary>
        /// Initializes at once; the game id and test mode change nothing here.
        /// </summary>
        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        /// <summary>
        /// False unless a test's own call made an ad ready for the placement.
        /// </summary>
        public static bool IsReady(string placementId)
        {
            Queue<ShowResult> results;
            return placementId != null && s_ready.TryGetValue(placementId, out results) && results.Count > 0;
        }

        /// <summary>
        /// Shows a ready ad (consuming it) and reports its result; a placement with no ready ad
        /// reports Failed. Answers at once.
        /// </summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = ShowResult.Failed;
            Queue<ShowResult> results;
            if (placementId != null && s_ready.TryGetValue(placementId, out results) && results.Count > 0)
            {
                result = results.Dequeue();
            }
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(result);
            }
        }

        /// <summary>
        /// Merges the values into the stored metadata of the same category.
        /// </summary>
        public static void SetMetaData(MetaData metaData)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException("metaData");
            }
            MetaData stored;
            if (!s_metaData.TryGetValue(metaData.category ?? string.Empty, out stored))
            {
                stored = new MetaData(metaData.category);
                s_metaData[metaData.category ?? string.Empty] = stored;
            }
            foreach (KeyValuePair<string, object> pair in metaData.Values)
            {
                stored.Set(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Stand-in only, for tests: makes one ad ready for the placement; showing it reports the
        /// given result. Each call readies one more ad.
        /// </summary>
        public static void StandInMakeReady(string placementId, ShowResult result)
        {
            if (placementId == null)
            {
                throw new ArgumentNullException("placementId");
            }
            Queue<ShowResult> results;
            if (!s_ready.TryGetValue(placementId, out results))
            {
                results = new Queue<ShowResult>();
                s_ready[placementId] = results;
            }
            results.Enqueue(result);
        }

        /// <summary>
        /// Stand-in only, for tests: the metadata stored for the category (e.g. "gdpr"), or null.
        /// </summary>
        public static MetaData StandInGetMetaData(string category)
        {
            MetaData stored;
            return s_metaData.TryGetValue(category ?? string.Empty, out stored) ? stored : null;
        }
    }
}
