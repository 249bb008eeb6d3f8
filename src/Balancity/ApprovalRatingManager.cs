using System;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// The citizens' approval rating (0 to 100), moved toward the happiness of the residents minus
    /// the penalties for active disasters, and the approval level it falls in.
    /// </summary>
    public class ApprovalRatingManager : MonoSingleton<ApprovalRatingManager>
    {
        /// <summary>
        /// One band of the rating, listed in GlobalConfig with ascending thresholds.
        /// </summary>
        [Serializable]
        public class ApprovalLevel
        {
            public int m_ratingThreshold;               // Lowest rating of this level.
            public float m_riotsFrequencyFactor;        // 0 disables riots.
            public Sprite m_icon;                       // Shown in the HUD for this level.
        }

        private GlobalConfig m_config;
        private float m_rating;
        private float m_timer;                          // Seconds until the next check.
        private ApprovalLevel m_level;

        /// <summary>
        /// Starts at the base rating, the one of a city with happiness 1 and no disasters.
        /// </summary>
        protected override void SingletonAwake()
        {
            m_config = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
            m_rating = m_config.BaseApprovalRating;
            m_timer = m_config.ApprovalCheckTime;
            m_level = m_config.GetApprovalLevel((int)m_rating);
        }

        // Scaled time, and only while playing: pauses, loading and game over hold the rating.
        private void Update()
        {
            if (MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.Playing)
            {
                return;
            }

            m_timer -= Time.deltaTime;
            if (m_timer <= 0f)
            {
                m_timer += m_config.ApprovalCheckTime;
                UpdateRating();
            }
        }

        private void UpdateRating()
        {
            float target = m_config.BaseApprovalRating * MonoSingleton<ResidentialManager>.Instance.AverageHappinessFactor
                - m_config.ActiveRiotApprovalPenalty * MonoSingleton<RiotManager>.Instance.GetProtesterCount()
                - m_config.ActiveRobberyApprovalPenalty * MonoSingleton<RobberyManager>.Instance.GetRobberiesCount()
                - m_config.ActiveFireApprovalPenalty * MonoSingleton<FireMgr>.Instance.GetFireCount()
                - m_config.UnsavedCitizenApprovalPenalty * MonoSingleton<FallenCitizenManager>.Instance.GetCitizensCount();
            target = Mathf.Clamp(target, 0f, 100f);
            m_rating = Mathf.MoveTowards(m_rating, target, m_config.MaxRatingChangePerCheck);

            ApprovalLevel level = m_config.GetApprovalLevel((int)m_rating);
            if (level != m_level)
            {
                ApprovalLevel oldLevel = m_level;
                m_level = level;
                MonoSingleton<RiotManager>.Instance.OnApprovalStateChanged(oldLevel, level);
            }
        }

        public ApprovalLevel GetLevel()
        {
            return m_level;
        }

        public float GetRating()
        {
            return m_rating;
        }

        public Sprite GetSprite()
        {
            return m_level.m_icon;
        }

        public ApprovalRatingSavingData Save()
        {
            ApprovalRatingSavingData data = new ApprovalRatingSavingData();
            data.m_rating = m_rating;
            data.m_timer = m_timer;
            return data;
        }

        /// <summary>
        /// Restores the level silently: entering Playing afterwards re-inits the riots with it.
        /// </summary>
        public void Load(ApprovalRatingSavingData data)
        {
            m_rating = data.m_rating;
            m_timer = data.m_timer;
            m_level = m_config.GetApprovalLevel((int)m_rating);
        }
    }
}
