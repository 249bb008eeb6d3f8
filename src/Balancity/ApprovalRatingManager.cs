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

        public ApprovalLevel GetLevel()
        {
            throw new System.NotImplementedException();
        }

        public float GetRating()
        {
            throw new System.NotImplementedException();
        }

        public Sprite GetSprite()
        {
            throw new System.NotImplementedException();
        }

        public ApprovalRatingSavingData Save()
        {
            throw new System.NotImplementedException();
        }

        public void Load(ApprovalRatingSavingData data)
        {
            throw new System.NotImplementedException();
        }
    }
}
