// The configuration assets the editor would hold, made in code with the values the jobs need;
// every other field keeps its code default.
using System;
using Balancity;
using UnityEngine;

namespace Host
{
    public static class Configs
    {
        // The build-expiry date, no later than the first commit's date: the check stays in force.
        public const int ExpirationYear = 2026, ExpirationMonth = 8, ExpirationDay = 1;

        public static GlobalConfig Global()
        {
            GlobalConfig config = ScriptableObject.CreateInstance<GlobalConfig>();
            config.name = "GlobalConfig";
            Build.Set(config, "m_missionsConfig", Missions());
            Build.Set(config, "m_uiReferences", UIReferences());
            Build.Set(config, "m_storeConfig", Store());
            Build.Set(config, "m_achievements", new Achievement[0]);
            Build.Set(config, "m_cameraConfig", new GlobalConfig.CameraConfig());
            Build.Set(config, "m_polutionPrefabs", new GameObject[0]);
            BoosterVault boosters = ScriptableObject.CreateInstance<BoosterVault>();
            boosters.m_boosts = new BoosterBase[0];
            Build.Set(config, "m_boosterVault", boosters);
            GoalsVault goals = ScriptableObject.CreateInstance<GoalsVault>();
            goals.m_goals = new GoalBase[0];
            Build.Set(config, "m_goalsVault", goals);
            Build.Set(config, "m_approvalLevels", ApprovalLevels());
            config.m_doExpirationTest = true;
            config.m_expirationYear = ExpirationYear;
            config.m_expirationMonth = ExpirationMonth;
            config.m_expirationDay = ExpirationDay;
            config.m_timeServers = new string[0];
            config.m_GDPRCountries = "AT,BE,BG,HR,CY,CZ,DK,EE,FI,FR,DE,GR,HU,IE,IT,LV,LT,LU,MT,NL,PL,PT,RO,SK,SI,ES,SE,GB,IS,LI,NO";
            config.m_termsOfUseUrl = "https://terms.invalid/terms-of-use";
            config.m_privacyPolicyUrl = "https://terms.invalid/privacy-policy";
            // The installed version, as GlobalConfig.ReadPorongon reads the version field left
            // unset, is -202: this build is the latest one, so no update is offered.
            config.GooglePlayLatestVersion = -202;
            config.GooglePlayMandatoryVersion = -202;
            return config;
        }

        static MissionsConfig Missions()
        {
            MissionsConfig missions = ScriptableObject.CreateInstance<MissionsConfig>();
            missions.m_challenges = new MissionsConfig.ChallengeInfo[0];
            return missions;
        }

        static UIReferences UIReferences()
        {
            UIReferences ui = ScriptableObject.CreateInstance<UIReferences>();
            ui.m_buttonMenuSound = new[] { Build.Sound("ButtonMenu") };
            ui.m_buttonRetrySound = new[] { Build.Sound("ButtonRetry") };
            ui.m_buttonOptionSound = new[] { Build.Sound("ButtonOption") };
            return ui;
        }

        static StoreConfig Store()
        {
            StoreConfig store = ScriptableObject.CreateInstance<StoreConfig>();
            store.m_startFreeCredits = 500;
            store.m_powerups = new StoreConfig.StorePowerup[0];
            store.m_storeOffers = new StoreConfig.StoreOffer[0];
            store.m_heightCreditsMultiplier = new[] { 1 };
            return store;
        }

        static ApprovalRatingManager.ApprovalLevel[] ApprovalLevels()
        {
            return new[]
            {
                ApprovalLevel(0, 2f),
                ApprovalLevel(40, 1f),
                ApprovalLevel(70, 0f),
            };
        }

        static ApprovalRatingManager.ApprovalLevel ApprovalLevel(int threshold, float riots)
        {
            var level = new ApprovalRatingManager.ApprovalLevel();
            level.m_ratingThreshold = threshold;
            level.m_riotsFrequencyFactor = riots;
            return level;
        }
    }
}
