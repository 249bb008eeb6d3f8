using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Welsarex;

namespace Balancity
{
    /// <summary>
    /// The player's lasting progress: finished levels, coins, power-ups, boosters, unlocks,
    /// achievements and shown hints. Created at boot and kept for the whole run.
    /// </summary>
    public class ProgressionManager : MonoSingleton<ProgressionManager>
    {
        [SerializeField]
        private GlobalConfig m_globalConfig = null;

        /// <summary>
        /// Saved with each game state; never read back, so it holds nothing.
        /// </summary>
        [Serializable]
        public class PowerupData
        {
        }

        /// <summary>
        /// Everything that lasts between runs; written as JSON into the encrypted save file.
        /// </summary>
        [Serializable]
        public class SaveData
        {
            public int m_credits;
            public int m_buildSlots = 3;
            public int m_maxGoals = 2;
            public int m_maxHeight;
            public int m_gameOverAdsCounter;
            public bool m_noAdsToken;
            public List<string> m_finishedLevels = new List<string>();
            public Dictionary<string, float> m_wonGoals = new Dictionary<string, float>();
            public Dictionary<int, int> m_powerups = new Dictionary<int, int>();
            public Dictionary<int, float> m_powerupLife = new Dictionary<int, float>();
            public List<string> m_shownFTUETexts = new List<string>();
            public Dictionary<string, int> m_achievementSteps = new Dictionary<string, int>();
            public List<string> m_unlockedBoosters = new List<string>();
            public List<string> m_unlockedScenarios = new List<string>();
        }

        private const string SaveFileName = "progression.sav";
        private const int SaveFileVersion = 1;
        private const string FTUECompletedKey = "T01";

        private SaveData m_data;

        protected override void SingletonAwake()
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            m_data = ReadSaveFile();
            if (m_data == null)
            {
                m_data = new SaveData();
                m_data.m_credits = m_globalConfig.GetStoreConfig().m_startFreeCredits;
                Save();
            }
        }

        private static string SaveFilePath
        {
            get { return Path.Combine(Application.persistentDataPath, SaveFileName); }
        }

        /// <summary>
        /// The saved progress, or null when the file is missing or unreadable.
        /// </summary>
        private static SaveData ReadSaveFile()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                int version;
                if (JALVIRIATools.ReadToMemoryStream(SaveFilePath, stream, out version) != JALVIRIATools.IOResultCode.Ok)
                {
                    return null;
                }
                try
                {
                    return JsonSerializer.Deserialize<SaveData>(stream.ToArray(), s_jsonOptions);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Writes the progress as JSON into the encrypted save file.
        /// </summary>
        private void Save()
        {
            File.Delete(SaveFilePath);
            using (MemoryStream stream = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(m_data, s_jsonOptions)))
            {
                JALVIRIATools.WriteStreamToPorongedFile(SaveFilePath, SaveFileVersion, stream);
            }
        }

        public GlobalConfig GetGlobalConfig()
        {
            return m_globalConfig;
        }

        // Finished levels and tokens (level UIDs, FTUE keys, milestone and "new" marks)

        public bool HasFinishedLevel(string key)
        {
            return m_data.m_finishedLevels.Contains(key);
        }

        /// <summary>
        /// True only when the key was not there before.
        /// </summary>
        public bool AddFinishedLevel(string key)
        {
            if (HasFinishedLevel(key))
            {
                return false;
            }
            m_data.m_finishedLevels.Add(key);
            Save();
            return true;
        }

        /// <summary>
        /// The FTUE's last step marks "T01" (FTUEStep).
        /// </summary>
        public bool HasCompletedFTUE()
        {
            return HasFinishedLevel(FTUECompletedKey);
        }

        // Goals

        /// <summary>
        /// Below 0 when the goal was never won, else the time it was won.
        /// </summary>
        public float HasFinishedGoal(string goalId)
        {
            float time;
            return m_data.m_wonGoals.TryGetValue(goalId, out time) ? time : -1f;
        }

        /// <summary>
        /// Keeps the time of the latest win, in seconds since 1970 (UTC).
        /// </summary>
        public void AddFinishedGoal(string goalId)
        {
            m_data.m_wonGoals[goalId] = (float)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Save();
        }

        public void ResetGoals()
        {
            m_data.m_wonGoals.Clear();
            Save();
        }

        public int MaxGoals
        {
            get { return m_data.m_maxGoals; }
            set
            {
                m_data.m_maxGoals = value;
                Save();
            }
        }

        // Height record

        public int MaxHeight
        {
            set
            {
                if (value > m_data.m_maxHeight)
                {
                    m_data.m_maxHeight = value;
                    Save();
                }
            }
        }

        // Credits

        public int GetCreditsCount()
        {
            return m_data.m_credits;
        }

        public void AddCredits(int credits)
        {
            m_data.m_credits += credits;
            Save();
        }

        /// <summary>
        /// Spends only when the balance is enough; otherwise nothing is spent and false returned.
        /// </summary>
        public bool UseCredits(int credits)
        {
            if (credits > m_data.m_credits)
            {
                return false;
            }
            m_data.m_credits -= credits;
            Save();
            return true;
        }

        // Power-ups

        public int GetPowerupCount(Powerup.EPowerupType type)
        {
            int count;
            return m_data.m_powerups.TryGetValue((int)type, out count) ? count : 0;
        }

        public void AddPowerups(Powerup.EPowerupType type, int amount)
        {
            m_data.m_powerups[(int)type] = GetPowerupCount(type) + amount;
            Save();
        }

        public void UsePowerup(Powerup.EPowerupType type)
        {
            if (GetPowerupCount(type) > 0)
            {
                AddPowerups(type, -1);
            }
        }

        /// <summary>
        /// Unused life of a stopped timed power-up; 0 or less means none is stored.
        /// </summary>
        public float GetPowerupRemainingLife(Powerup.EPowerupType type)
        {
            float life;
            return m_data.m_powerupLife.TryGetValue((int)type, out life) ? life : 0f;
        }

        public void SetPowerupRemainingLife(Powerup.EPowerupType type, float remainingLife)
        {
            m_data.m_powerupLife[(int)type] = remainingLife;
            Save();
        }

        // Hints shown once

        public bool HasShownFTUEBlockText(string key)
        {
            return m_data.m_shownFTUETexts.Contains(key);
        }

        public void AddShownFTUEBlockText(string key)
        {
            if (!HasShownFTUEBlockText(key))
            {
                m_data.m_shownFTUETexts.Add(key);
                Save();
            }
        }

        // Achievements

        public void UnlockAchievement(Achievement achievement)
        {
            int steps;
            if (m_data.m_achievementSteps.TryGetValue(achievement.ID, out steps) && steps >= achievement.m_stepsToGet)
            {
                return;
            }
            SetAchievementSteps(achievement, achievement.m_stepsToGet);
        }

        public void IncreaseAchievement(Achievement achievement, int steps)
        {
            int current;
            m_data.m_achievementSteps.TryGetValue(achievement.ID, out current);
            SetAchievementSteps(achievement, current + steps);
        }

        private void SetAchievementSteps(Achievement achievement, int steps)
        {
            m_data.m_achievementSteps[achievement.ID] = steps;
            Save();
            Services.Achievements.Update(achievement, steps);
        }

        // Ads and entitlements

        /// <summary>
        /// The mayor tips purchase is the token that turns the ads off.
        /// </summary>
        public bool HasNoAdsToken()
        {
            return m_data.m_noAdsToken;
        }

        public void SetTokenMayorTips()
        {
            m_data.m_noAdsToken = true;
            Save();
        }

        public int GetGameOverAdsCounter()
        {
            return m_data.m_gameOverAdsCounter;
        }

        public void SetGameOverAdsCounter(int counter)
        {
            m_data.m_gameOverAdsCounter = counter;
            Save();
        }

        public bool CanUseVideoAdAgain()
        {
            return Services.Ads.CanUseVideoAdAgain();
        }

        // Boosters

        public int GetUnlockedBuildSlots()
        {
            return m_data.m_buildSlots;
        }

        /// <summary>
        /// Takes the new total slot count.
        /// </summary>
        public void UnlockBuildSlots(int count)
        {
            m_data.m_buildSlots = count;
            Save();
        }

        /// <summary>
        /// Owned boosters, resolved through the vault by m_boosterId.
        /// </summary>
        public BoosterBase[] GetUnlockedBoosters()
        {
            if (BoosterVault.Instance == null)
            {
                return null;
            }
            return Array.FindAll(BoosterVault.Instance.m_boosts, b => b != null && m_data.m_unlockedBoosters.Contains(b.m_boosterId));
        }

        public void UnlockBooster(BoosterBase booster)
        {
            if (!m_data.m_unlockedBoosters.Contains(booster.m_boosterId))
            {
                m_data.m_unlockedBoosters.Add(booster.m_boosterId);
                Save();
            }
        }

        // Challenges and scenarios

        /// <summary>
        /// Challenges open in MissionsConfig order: the first one, and each one whose previous
        /// challenge is finished.
        /// </summary>
        public bool HasUnlockedChallenge(string uid)
        {
            MissionsConfig.ChallengeInfo[] challenges = m_globalConfig.MissionsConfiguration.m_challenges;
            for (int i = 0; i < challenges.Length; i++)
            {
                if (challenges[i].m_levelUID == uid)
                {
                    return i == 0 || HasFinishedLevel(uid) || HasFinishedLevel(challenges[i - 1].m_levelUID);
                }
            }
            return false;
        }

        public MissionsConfig.ChallengeInfo GetNextLockedChallenge()
        {
            return Array.Find(m_globalConfig.MissionsConfiguration.m_challenges, c => !HasUnlockedChallenge(c.m_levelUID));
        }

        public bool HasUnlockedScenario(string scene)
        {
            return m_data.m_unlockedScenarios.Contains(scene);
        }

        public void UnlockScenario(string scene)
        {
            if (!HasUnlockedScenario(scene))
            {
                m_data.m_unlockedScenarios.Add(scene);
                Save();
            }
        }

        // Platform sign-in

        /// <summary>
        /// Reports the stored achievement progress to the newly signed-in platform.
        /// </summary>
        public void OnSocialLogin()
        {
            foreach (KeyValuePair<string, int> entry in m_data.m_achievementSteps)
            {
                Achievement achievement = m_globalConfig.GetAchievement(entry.Key);
                if (achievement != null)
                {
                    Services.Achievements.Update(achievement, entry.Value);
                }
            }
        }
    }
}
