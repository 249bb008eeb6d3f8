// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): no ad is ever ready, unless a
// test's own call (Advertisement.StandInMakeReady) makes one ready and sets its result; metadata
// (GDPR consent) is accepted and dropped.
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
        public MetaData(string category)
        {
        }

        public void Set(string key, object value)
        {
        }
    }

    public static class Advertisement
    {
        private static readonly Dictionary<string, Queue<ShowResult>> s_ready = new Dictionary<string, Queue<ShowResult>>();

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

        public static void SetMetaData(MetaData metaData)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException("metaData");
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
    }
}
