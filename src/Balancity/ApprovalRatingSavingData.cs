using System;

namespace Balancity
{
    /// <summary>
    /// Saved approval rating and the time left until its next check.
    /// </summary>
    [Serializable]
    public class ApprovalRatingSavingData
    {
        public float m_rating;
        public float m_timer;
    }
}
