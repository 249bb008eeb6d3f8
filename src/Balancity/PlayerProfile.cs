using System;
using System.Collections.Generic;

namespace Balancity
{
    /// <summary>
    /// Persisted player settings: licence and ads consent, audio switches, platform sign-in
    /// choice and the booster loadout (ids in slot order). Each change is written to disk at once.
    /// </summary>
    public static class PlayerProfile
    {
        [Serializable]
        public class ProfileData
        {
            public bool m_acceptedLicenseTerms;
            public bool m_adsConsent;
            public bool m_musicEnabled = true;
            public bool m_soundFxEnabled = true;
            public bool m_autoSignInGameServices;
            public List<string> m_selectedBoosters = new List<string>();
        }

        private const string ProfileFileName = "profile.sav";

        /// <summary>
        /// Read from disk on every access, so the file is the only copy.
        /// </summary>
        private static ProfileData Data
        {
            get { return ProgressionManager.LoadFile<ProfileData>(ProfileFileName) ?? new ProfileData(); }
        }

        private static void Change(Action<ProfileData> change)
        {
            ProfileData data = Data;
            change(data);
            ProgressionManager.SaveFile(ProfileFileName, data);
        }

        public static bool HasAcceptedLicenseTerms
        {
            get { return Data.m_acceptedLicenseTerms; }
            set { Change(d => d.m_acceptedLicenseTerms = value); }
        }

        public static bool HasGivenAdsConsent
        {
            get { return Data.m_adsConsent; }
            set { Change(d => d.m_adsConsent = value); }
        }

        public static bool MusicEnabled
        {
            get { return Data.m_musicEnabled; }
            set { Change(d => d.m_musicEnabled = value); }
        }

        public static bool SoundFxEnabled
        {
            get { return Data.m_soundFxEnabled; }
            set { Change(d => d.m_soundFxEnabled = value); }
        }

        public static bool AutoSignInGameServices
        {
            get { return Data.m_autoSignInGameServices; }
            set { Change(d => d.m_autoSignInGameServices = value); }
        }

        // Booster loadout

        /// <summary>
        /// The stored ids joined by commas, never null.
        /// </summary>
        public static string SelectedBoosters
        {
            get { return string.Join(",", Data.m_selectedBoosters); }
        }

        /// <summary>
        /// The selected boosters, resolved through the vault by m_boosterId; null without a vault.
        /// </summary>
        public static List<BoosterBase> GetSelectedBoostersList()
        {
            if (BoosterVault.Instance == null)
            {
                return null;
            }
            List<BoosterBase> result = new List<BoosterBase>();
            foreach (string id in Data.m_selectedBoosters)
            {
                BoosterBase booster = Array.Find(BoosterVault.Instance.m_boosts, b => b != null && b.m_boosterId == id);
                if (booster != null)
                {
                    result.Add(booster);
                }
            }
            return result;
        }

        public static void ResetSelectedBoosters()
        {
            Change(d => d.m_selectedBoosters.Clear());
        }

        public static void AddSelectedBoosterId(string boosterId)
        {
            Change(d => d.m_selectedBoosters.Add(boosterId));
        }

        public static void RemoveSelectedBoosterId(string boosterId)
        {
            Change(d => d.m_selectedBoosters.Remove(boosterId));
        }
    }
}
