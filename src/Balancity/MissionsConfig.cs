/*
 * Holds the ordered list of challenge levels with their rewards, temporary unlocks and display
 * data, and answers lookups by level UID. Every lookup scans m_challenges from the start and
 * returns the first match. Array order therefore decides which duplicate wins and which challenge
 * counts as the next one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
	[CreateAssetMenu(fileName="MissionsConfig", menuName="BalancityData/MissionsConfig")]
    public class MissionsConfig : ScriptableObject 
    {
        [System.Serializable]
        public class ChallengeInfo
        {
            public string m_levelUID;
            public string m_levelFileName;
            public Sprite m_icon;
            public Sprite m_screenshot;
            public bool m_isAvailable;
            public bool m_showNew;

            [Tooltip("Features that will get unlocked by completing this challenge")]
            public Unlockable[] m_unlockables;

            [Tooltip("Unlockables needed by the Challenge to be completed")]
            public Unlockable[] m_temporatyUnlockables;

            public bool m_isTutorial = true;
            public int m_coinsReward = 100;

            [Tooltip("If unlockables should also get temp unlocked while playing this challenge")]
            public bool m_unlockablesWhilePlaying = true;

            [Tooltip("Blocks that can't be destroyed using the Demolisher during this challenges")]
            public List<BlockType> m_unerasableBlocks = new List<BlockType>();
        }

        /// <summary>
        /// The order of this array is the sequence that GetNextChallengeInfo walks.
        /// </summary>
        public ChallengeInfo[] m_challenges;


        public ChallengeInfo[] GetChallengesInfo() {
            return m_challenges;
        }


        public bool IsMission(string levelUID)
        {
            // The static string.Equals compares by value and treats two nulls as equal, so a null
            // UID matches an entry with no UID.
            for(int i=0,l=m_challenges.Length;i<l;i++)
            {
                if (string.Equals(levelUID, m_challenges[i].m_levelUID))
                {
                    return true;
                }
            }

            return false;
        }


        public ChallengeInfo GetChallengeInfo(string levelUID)
        {
            for(int i=0,l=m_challenges.Length;i<l;i++)
            {
                if (string.Equals(levelUID, m_challenges[i].m_levelUID))
                {
                    return m_challenges[i];
                }              
            }

            return null;
        }


        public ChallengeInfo GetChallengeWithReward(Unlockable unlockable)
        {
            for(int i=0,l=m_challenges.Length;i<l;i++)
            {
                // Returns the first challenge whose m_unlockables holds the given entry; entries
                // are compared with ==.
                for(int j=0,k=m_challenges[i].m_unlockables.Length;j<k;j++)
                {
                    if(m_challenges[i].m_unlockables[j]
                        ==unlockable)
                    {
                        return m_challenges[i];
                    }
                }
            }

            return null;
        }


        public ChallengeInfo GetNextChallengeInfo(string levelUID)
        {
            // The loop stops one short of the end so that i+1 stays in range: with challenges A, B
            // and C, the next after B is C, while C or an unknown UID returns null.
            for (int i=0, l=m_challenges.Length-1; i<l; i++)
            {
                if (string.Equals(levelUID, m_challenges[i].m_levelUID))
                {
                    return m_challenges[i+1];
                }              
            }

            return null;
        }

        public int GetFinishedChallengesCount()
        {
            int result = 0;
            foreach(ChallengeInfo challengeInfo in m_challenges)
            {
                // Finish state comes from ProgressionManager.Instance, which is queried once per
                // challenge UID.
                if(ProgressionManager.Instance.HasFinishedLevel(challengeInfo.m_levelUID))
                {
                    result++;
                }
            }

            return result;
        }

        public int GetAvailableChallengesCount()
        {
            // Counts every configured challenge; the m_isAvailable flag is not consulted.
            return m_challenges.Length;
        }
    }
}
