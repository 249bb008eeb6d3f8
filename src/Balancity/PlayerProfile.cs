/*
 * Reads and writes the player's settings in PlayerPrefs and saves on every change. Each bool is
 * stored as an int, and any non-zero value reads as true. The booster loadout is one comma-joined
 * string. Each change reads it into a fresh list, edits that list and writes the whole list back.
 * GetSelectedBoostersList turns the stored ids into BoosterVault entries, in stored order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Persisted player settings: licence and ads consent, audio switches, platform sign-in
    /// choice and the booster loadout (ids in slot order). Each change is saved at once.
    /// </summary>
    public static class PlayerProfile
    {
        private const string SelectedBoostersKey = "SelectedBoosters";

        private static bool GetBool(string key, bool defaultValue)
        {
            // A missing key yields the default, so licence, ads consent and auto sign-in start off
            // while music and sound start on.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        private static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
            // Saving straight after each set writes the value out at once, without waiting for a
            // later save.
            PlayerPrefs.Save();
        }

        public static bool HasAcceptedLicenseTerms
        {
            get { return GetBool("AcceptedLicenseTerms", false); }
            set { SetBool("AcceptedLicenseTerms", value); }
        }

        public static bool HasGivenAdsConsent
        {
            get { return GetBool("AdsConsent", false); }
            set { SetBool("AdsConsent", value); }
        }

        public static bool MusicEnabled
        {
            get { return GetBool("MusicEnabled", true); }
            set { SetBool("MusicEnabled", value); }
        }

        public static bool SoundFxEnabled
        {
            get { return GetBool("SoundFxEnabled", true); }
            set { SetBool("SoundFxEnabled", value); }
        }

        public static bool AutoSignInGameServices
        {
            get { return GetBool("AutoSignInGameServices", false); }
            set { SetBool("AutoSignInGameServices", value); }
        }

        // Booster loadout

        /// <summary>
        /// The stored ids joined by commas, never null.
        /// </summary>
        public static string SelectedBoosters
        {
            get { return PlayerPrefs.GetString(SelectedBoostersKey, ""); }
        }

        private static List<string> SelectedBoosterIds
        {
            // RemoveEmptyEntries turns an empty string into an empty list and drops blank pieces,
            // so "a,,b" gives a and b. Every read builds a new list, so edits persist only through
            // this setter.
            get { return new List<string>(SelectedBoosters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); }
            set
            {
                PlayerPrefs.SetString(SelectedBoostersKey, string.Join(",", value));
                PlayerPrefs.Save();
            }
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
            foreach (string id in SelectedBoosterIds)
            {
                // Array.Find takes the first vault booster with that id and skips null slots. An
                // id with no match is left out of the result but stays stored, and a repeated id
                // gives the same booster twice.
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
            // Writing an empty list stores an empty string, which reads back as no boosters.
            SelectedBoosterIds = new List<string>();
        }

        public static void AddSelectedBoosterId(string boosterId)
        {
            List<string> ids = SelectedBoosterIds;
            // Add does not check for duplicates, so adding an id twice stores it twice.
            ids.Add(boosterId);
            SelectedBoosterIds = ids;
        }

        public static void RemoveSelectedBoosterId(string boosterId)
        {
            List<string> ids = SelectedBoosterIds;
            // List.Remove drops only the first copy of the id and does nothing if it is absent;
            // the list is written back either way.
            ids.Remove(boosterId);
            SelectedBoosterIds = ids;
        }
    }
}
