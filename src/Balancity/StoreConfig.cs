/*
 * ScriptableObject asset holding store tuning data: UI prefabs, powerup prices, offers with their
 * store product IDs, and coin values for scenarios and challenges. Two methods derive prices from
 * it: a linear booster-slot cost, and a challenge unlock cost that grows with the number of
 * earlier unfinished challenges, read from ProgressionManager's missions configuration. GameStore
 * reaches m_storeOffers through the global config to register purchasable products.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "StoreConfig", menuName = "BalancityData/StoreConfig")]
    public class StoreConfig : ScriptableObject
    {
        [Header("UI prefabs")]
        [SerializeField] public GameObject m_storeMenuPanelPrefab;
        [SerializeField] public GameObject m_purchaseScenarioPanelPrefab;
        [SerializeField] public GameObject m_purchaseChallengePanelPrefab;
        [SerializeField] public GameObject m_majorTipsPanelPrefab;

        [Header("Major tips")]
        public int m_showMayorTipsGameOverCount = 3;

        [Header("Powerups")]
        [SerializeField] public StorePowerup[] m_powerups;

        [Header("End Game Rewind")]
        [SerializeField] public int m_rewindCost;

        [Header("Booster Slots Cost Ecuation")]
        [SerializeField] public int m_boosterBaseCost;
        [SerializeField] public int m_boosterLevelCostFactor1 = 1000;

        [Header("Store Offers")]
        [SerializeField] public StoreOffer[] m_storeOffers;

        [Header("Scenarios")]
        [SerializeField] public int m_defaultScenarioCoinsValue = 1100;

        [Header("Challenges")]
        [SerializeField] public int m_defaultChallengeCoinsValue = 1100;

        [Header("Height Credits")]
        [SerializeField] public int m_heightCreditsToWin;

        [Header("Start conditions")]
        [SerializeField] public int m_startFreeCredits;

        [Header("Height Milestone Multipliers")]
        [SerializeField] public int[] m_heightCreditsMultiplier;

        [Header("Update Store URLs")]
        public string m_googlePlayUpdateUrl = "market://details?id=com.velnenix.balancityapp";
        public string m_appleStoreUpdateUrl = "itms-apps://itunes.apple.com/app/id0000000000";

        /// <summary>
        /// Linear in level: with m_boosterBaseCost 500 and the default factor 1000, level 3 costs
        /// 500 + 3000 = 3500, and level 0 costs just the base.
        /// </summary>
        public int GetUnlockBoosterCost(int currentlevel)
        {

            return m_boosterBaseCost + (m_boosterLevelCostFactor1 * currentlevel);


        }

        /// <summary>
        /// Prices a challenge by its position in the missions list: each earlier challenge the
        /// player hasn't finished adds another m_defaultChallengeCoinsValue.
        /// </summary>
        public int GetUnlockChallengeCost(MissionsConfig.ChallengeInfo challenge)
        {
            ProgressionManager progressionManager = MonoSingleton<ProgressionManager>.Instance;
            MissionsConfig missionsConfig = progressionManager.GetGlobalConfig().MissionsConfiguration;

            // If no challenge has a matching level UID the index stays 0, so no earlier challenges
            // are counted and the cost is one base value.
            int challengeIndex = 0;
            for (int i = 0, c = missionsConfig.m_challenges.Length; i < c; i++)
            {
                // Stops at the first match, so with duplicate UIDs the earliest entry sets the
                // index.
                if (string.Equals(challenge.m_levelUID, missionsConfig.m_challenges[i].m_levelUID))
                {
                    challengeIndex = i;
                    break;
                }
            }

            int challengesWithoutComplete = 0;
            for (int i = 0; i < challengeIndex; i++)
            {
                if (!progressionManager.HasFinishedLevel(missionsConfig.m_challenges[i].m_levelUID))
                {
                    challengesWithoutComplete++;
                }
            }


            // With the default 1100, a challenge at index 3 with two of the three before it
            // unfinished costs 1100 * (2 + 1) = 3300.
            return m_defaultChallengeCoinsValue * (challengesWithoutComplete + 1);
        }

        #region Powerups data
        [System.Serializable]
        public class StorePowerup
        {
            [SerializeField] public Powerup.EPowerupType m_type;
            [SerializeField] public int m_coinsValue;
            [SerializeField] public int m_amount;

            [SerializeField] public string m_nameKey;
            [SerializeField] public string m_descriptionKey;

            [SerializeField] public Sprite m_sprite;
        }
        #endregion

        #region Store Items / Offers data
        public enum EItemType
        {
            Coins,
            Powerup,
            MayorTip,
        }

        [System.Serializable]
        public class StoreOfferItem
        {
            [SerializeField] public int m_amount;
            [SerializeField] public EItemType m_type;
            [SerializeField] public Sprite m_icon;
            [SerializeField] public Powerup.EPowerupType m_powerupType;
        }
        #endregion


        #region Store Offers data
        public enum EOfferCategory
        {
            CoinsStore,
            Donation
        }

        /// <summary>
        /// Serialized offer definition whose product ID fields are private and reached only through
        /// m_productId.
        /// </summary>
        [System.Serializable]
        public class StoreOffer
        {
            [SerializeField] public EOfferCategory m_category;
            [SerializeField] public Sprite m_sprite;
            [SerializeField] public GameObject m_cardPrefab;
            [SerializeField] public StoreOfferItem[] m_items;

            public bool m_showBestValue;

            [SerializeField] string m_productIdGoogle; //Used in the android version of the app
            [SerializeField] string m_productIdApple; //Used in the Apple version of the app
            /// <summary>
            /// Always returns m_productIdGoogle, which is the ID GameStore registers and buys by.
            /// </summary>
            public string m_productId
            {
                get { return m_productIdGoogle; }
            }

            [SerializeField] string m_shortDescription;
        }
        #endregion

    }
}
