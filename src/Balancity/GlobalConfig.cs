using System;
using UnityEngine;
using Welsarex;

namespace Balancity
{
    [CreateAssetMenu(fileName = "GlobalConfig", menuName = "BalancityData/GlobalConfig")]
    public class GlobalConfig : ScriptableObject
    {
        [SerializeField]
        private MissionsConfig m_missionsConfig = null;

        [SerializeField]
        private UIReferences m_uiReferences = null;

        [SerializeField]
        private StoreConfig m_storeConfig = null;

        [SerializeField]
        private Achievement[] m_achievements = null;

        [SerializeField]
        private CameraConfig m_cameraConfig = null;

        // Polution Config
        [Header("Polution")]
        [SerializeField]
        private GameObject[] m_polutionPrefabs = null;

        [SerializeField]
        float m_polutionPlantCellWidth = 3.0f;

        // Snap
        [Header("Snap settings")]
        [SerializeField]
        private float m_snapDistance = 0.2f;

        [SerializeField]
        private float m_snapTapFactor = 1.0f;

        [Header("Happiness")]
        [SerializeField]
        [Tooltip("Distance at which power plants are considered nearby")]
        float m_powerPlantNearbyDistance = 6.0f;

        [SerializeField]
        [Tooltip("Penalty to apply per each nearby power plant")]
        float m_powerPlantBasePenalty = 0.2f;

        [SerializeField]
        [Tooltip("Max total penalty to apply considering all nearby power plants")]
        float m_powerPlantsMaxPenalty = 1.0f;

        [SerializeField]
        [Tooltip("Distance at which trees are considered nearby")]
        float m_treeNearbyDistance = 4.0f;

        [SerializeField]
        [Tooltip("Bonus to apply per each nearby tree")]
        float m_treeBaseBonus = 0.2f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby trees")]
        float m_treesMaxBonus = 0.6f;

        [SerializeField]
        [Tooltip("Distance at which trains are considered nearby")]
        float m_trainNearbyDistance = 20.0f;

        [SerializeField]
        [Tooltip("Bonus to apply per each nearby train station")]
        float m_trainBaseBonus = 0.1f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby train stations")]
        float m_trainsMaxBonus = 0.1f;

        [SerializeField]
        [Tooltip("Distance at which highways are considered nearby")]
        float m_highwayNearbyDistance = 20.0f;

        [SerializeField]
        [Tooltip("Bonus to apply per each nearby highway")]
        float m_highwayBaseBonus = 0.1f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby highways")]
        float m_highwaysMaxBonus = 0.1f;

        [SerializeField]
        [Tooltip("Distance at which plane tunnels are considered nearby")]
        float m_planeTunnelNearbyDistance = 8.0f;

        [SerializeField]
        [Tooltip("Bonus to apply per each nearby plane tunnel")]
        float m_planeTunnelBaseBonus = 0.3f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby plane tunnels")]
        float m_planeTunnelsMaxBonus = 0.3f;

        [SerializeField]
        [Tooltip("Min happiness factor after appliying all penalties and bonus")]
        float m_minHappinessFactor = 0.0f;

        [SerializeField]
        [Tooltip("Max happiness factor after appliying all penalties and bonus")]
        float m_maxHappinessFactor = 2.0f;

        [Header("Data vaults")]
        [SerializeField]
        private BoosterVault m_boosterVault = null;

        [SerializeField]
        private GoalsVault m_goalsVault = null;

        [Header("Approval Rating")]
        [SerializeField]
        private ApprovalRatingManager.ApprovalLevel[] m_approvalLevels = null;               //Define these in design. The thresholds need to be ordered

        [SerializeField]
        [Tooltip("Time interval between each approval level update")]
        private float m_approvalCheckTime = 1.0f;

        [SerializeField]
        [Tooltip("Max amount that the approval rating will change after each perioric check")]
        private float m_maxRatingChangePerCheck = 1.0f;

        [SerializeField]
        [Tooltip("Approval rating when all residential blocks have happiness factor of 1.0, i.e, no pollution and no bonus factors")]
        private float m_baseApprovalRating = 70.0f;

        [SerializeField]
        [Tooltip("Penalty to approval rating per each active riot protester")]
        private float m_activeRiotApprovalPenalty = 3.0f;

        [SerializeField]
        [Tooltip("Penalty to approval rating per each active robbery")]
        private float m_activeRobberyApprovalPenalty = 3.0f;

        [SerializeField]
        [Tooltip("Penalty to approval rating per each active fire")]
        private float m_activeFireApprovalPenalty = 1.0f;

        [SerializeField]
        [Tooltip("Penalty to approval rating per each unsaved fallen citizen")]
        private float m_unsavedCitizenApprovalPenalty = 2.0f;

        [Header("Collision Masks")]
        public LayerMask m_tapActorsMask;       // To match the collision bricks, this should be the same as the collision layer selected in the package

        [Header("Build Expiration")]
        public bool m_doExpirationTest = true;
        public int m_expirationYear;
        public int m_expirationMonth;
        public int m_expirationDay;
        public string[] m_timeServers;
        public GameObject m_expiredScreen;

        [Header("GDPR countries")]
        public string m_GDPRCountries;
        private string[] m_gdprCountriesList;

        public string m_termsOfUseUrl;
        public string m_privacyPolicyUrl;

        [SerializeField]
        private int m_porongolaAndroid;

        [SerializeField]
        private int m_porongolaIos;

        [Header("Ads")]
        [Tooltip("How many interstitials to show in game over before showing a video ad")]
        public int m_gameOverInterstitialAdsPerVideo = 3;
        [Tooltip("Time in minutes to allow the player to request a video ad again")]
        public int m_videoAdInterval = 30;
        [Tooltip("Time in minutes to allow the player to request a video to unlock a challenge")]
        [SerializeField]
        private int m_challengeVideoAdInterval = 720;

        [Header("minVersions")]
        public int GooglePlayLatestVersion = 111;
        public int GooglePlayMandatoryVersion = 108;
        public int iOSLatestVersion = 100;
        public int iOSMandatoryVersion = 100;

        public MissionsConfig MissionsConfiguration
        {
            get
            {
                return m_missionsConfig;
            }
        }
        public Achievement GetAchievement(string achievementId)
        {
            for (int i = 0; i < m_achievements.Length; ++i)
            {
                if (m_achievements[i].ID == achievementId)
                {
                    return m_achievements[i];
                }
            }

            return null;
        }

        public StoreConfig GetStoreConfig()
        {
            return m_storeConfig;
        }

        public UIReferences GetUIReferences()
        {
            return m_uiReferences;
        }

        public CameraConfig GetCameraConfig()
        {
            return m_cameraConfig;
        }

        public float SnapDistance
        {
            get
            {
                return m_snapDistance;
            }
        }

        public float SnapTapFactor
        {
            get
            {
                return m_snapTapFactor;
            }
        }

        public GameObject[] PolutionPrefabs
        {
            get
            {
                return m_polutionPrefabs;
            }
        }

        public float PolutionPlantCellWidth
        {
            get
            {
                return m_polutionPlantCellWidth;
            }
        }


        public float PowerPlantNearbyDistance
        {
            get
            {
                return m_powerPlantNearbyDistance;
            }
        }

        public float PowerPlantBasePenalty
        {
            get
            {
                return m_powerPlantBasePenalty;
            }
        }

        public float PowerPlantsMaxPenalty
        {
            get
            {
                return m_powerPlantsMaxPenalty;
            }
        }

        public float TreeNearbyDistance
        {
            get
            {
                return m_treeNearbyDistance;
            }
        }

        public float TreeBaseBonus
        {
            get
            {
                return m_treeBaseBonus;
            }
        }

        public float TreesMaxBonus
        {
            get
            {
                return m_treesMaxBonus;
            }
        }

        public float TrainNearbyDistance
        {
            get
            {
                return m_trainNearbyDistance;
            }
        }

        public float TrainBaseBonus
        {
            get
            {
                return m_trainBaseBonus;
            }
        }

        public float TrainsMaxBonus
        {
            get
            {
                return m_trainsMaxBonus;
            }
        }

        public float HighwayNearbyDistance
        {
            get
            {
                return m_highwayNearbyDistance;
            }
        }

        public float HighwayBaseBonus
        {
            get
            {
                return m_highwayBaseBonus;
            }
        }

        public float HighwaysMaxBonus
        {
            get
            {
                return m_highwaysMaxBonus;
            }
        }

        public float PlaneTunnelsNearbyDistance
        {
            get
            {
                return m_planeTunnelNearbyDistance;
            }
        }

        public float PlaneTunnelBaseBonus
        {
            get
            {
                return m_planeTunnelBaseBonus;
            }
        }

        public float PlaneTunnelsMaxBonus
        {
            get
            {
                return m_planeTunnelsMaxBonus;
            }
        }

        public float MinHappinessFactor
        {
            get
            {
                return m_minHappinessFactor;
            }
        }

        public float MaxHappinessFactor
        {
            get
            {
                return m_maxHappinessFactor;
            }
        }

        public BoosterVault BossterVaultInstance
        {
            get
            {
                return m_boosterVault;
            }
        }

        public GoalsVault GoalsVaultInstance
        {
            get
            {
                return m_goalsVault;
            }
        }

        public ApprovalRatingManager.ApprovalLevel GetApprovalLevel(int rating)
        {
            int i = 1;
            for (; i < m_approvalLevels.Length && rating >= m_approvalLevels[i].m_ratingThreshold; ++i);       //Traverse the array searching for the first threshold above the rating. Use '>' because if rating==threshold, we want the next level
            return m_approvalLevels[i - 1];                                                                                  //This will always be at least the lowest goldlevel
        }

        public float ApprovalCheckTime
        {
            get
            {
                return m_approvalCheckTime;
            }
        }

        public float MaxRatingChangePerCheck
        {
            get
            {
                return m_maxRatingChangePerCheck;
            }
        }

        public float BaseApprovalRating
        {
            get
            {
                return m_baseApprovalRating;
            }
        }

        public float ActiveRiotApprovalPenalty
        {
            get
            {
                return m_activeRiotApprovalPenalty;
            }
        }

        public float ActiveRobberyApprovalPenalty
        {
            get
            {
                return m_activeRobberyApprovalPenalty;
            }
        }

        public float ActiveFireApprovalPenalty
        {
            get
            {
                return m_activeFireApprovalPenalty;
            }
        }

        public float UnsavedCitizenApprovalPenalty
        {
            get
            {
                return m_unsavedCitizenApprovalPenalty;
            }
        }

        private static bool sAlreadyCheckedExpiration = false;
        public bool CheckExpirationDate()
        {
            if (!m_doExpirationTest) return true;
            if (sAlreadyCheckedExpiration) return true;
            sAlreadyCheckedExpiration = true;

            DateTime cTime = new DateTime();

            bool gotTime = false;
            foreach (string s in m_timeServers)
            {
                if (JALVIRIATools.GetNistTimeHttp(s, ref cTime))
                {
                    //Green light, cTime will have the time. Stop checking servers
                    gotTime = true;
                    break;
                }
            }
            // If couldnt get the time, use the device time.
            if (!gotTime)
                cTime = DateTime.Now;

            DateTime dEnd = new DateTime(m_expirationYear, m_expirationMonth, m_expirationDay);

            if (dEnd.Subtract(cTime).TotalMilliseconds <= 0)
            {
                return false;  //BUILD EXPIRED: dont pass any ScreenManager
            }

            return true;
        }

        public bool IsGDPRCountry(string countryCode)
        {
            // Split by comma the list for the first time
            if (m_gdprCountriesList == null || m_gdprCountriesList.Length == 0)
            {
                m_gdprCountriesList = m_GDPRCountries.Split(',');
            }
            return Array.IndexOf(m_gdprCountriesList, countryCode) >= 0;
        }

        /// <summary>
        /// Class that contains the runtime editable parameters for the zoom. 
        /// </summary>
        [System.Serializable]
        public class CameraConfig
        {
            public float m_disasterLookAtZoom = 7f;
        }

        public int GameOverInterstitialAdsPerVideo
        {
            get
            {
                return m_gameOverInterstitialAdsPerVideo;
            }
        }

        public int VideoAdInterval
        {
            get
            {
                return m_videoAdInterval;
            }
        }

        public int ChallengeVideoAdInterval
        {
            get
            {
                return m_challengeVideoAdInterval;
            }
        }

        public int LatestVersion
        {
            get
            {
#if UNITY_ANDROID || UNITY_EDITOR
                return GooglePlayLatestVersion;
#elif UNITY_IOS
                return iOSLatestVersion;
#endif
            }
        }

        public int MandatoryVersion
        {
            get
            {
#if UNITY_ANDROID || UNITY_EDITOR
                return GooglePlayMandatoryVersion;
#elif UNITY_IOS
                return iOSMandatoryVersion;
#endif
            }
        }
        public int Porongon
        {
            get
            {
#if UNITY_ANDROID || UNITY_EDITOR
                return m_porongolaAndroid;
#elif UNITY_IOS
                return m_porongolaIos;
#endif
            }
        }

        public static int ReadPorongon()
        {
            try
            {
                int versionFactor = ProgressionManager.Instance.GetGlobalConfig().Porongon;
                versionFactor -= 7;
                versionFactor /= 3;
                versionFactor -= 200;
                return versionFactor;
            }
            catch (Exception)
            {
                return 100;
            }
        }
    }
}
