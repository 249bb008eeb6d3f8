/*
 * Debug panel with cheat actions wired to UI buttons. Only ResetGoals and TestLiveData call into
 * other systems: the first resets progression goals, and the second builds the online services
 * dictionary. The serialized Text fields are not read or written by any method here.
 */
using Balancity.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class CheatsMenuPanel : BaseMenuPanel
    {
        [SerializeField]
        private Text m_currentMilestoneText;
        [SerializeField]
        private Text m_targetPopulationText;
        [SerializeField]
        private Text m_powerupsUsedText;
        [SerializeField]
        private Text m_creditsWonText;
        [SerializeField]
        private Text m_playedTimeText;
        [SerializeField]
        private Text m_godModeStateText;

        public void ShorterMilestones()
        {}

        public void LongerMilestones()
        {}

        public void StartTestBot()
        {}

        public void StopTestBot()
        {}

        public void ShowBlockStats()
        {}

        public void HideBlockStats()
        {}

        protected void Update()
        {}

        public void AutoSaveTest()
        {}

        public void Save(int slot)
        {}

        public void Load(int slot)
        {}

        public void Rewind()
        {}

        public void ResetCoins()
        {}

        public void AddCoins()
        {}

        public void StartFire()
        {}

        public void StartRiot()
        {}

        public void StartRobbery()
        {}

		public void SpawnCitizen()
		{}

        public void SpawnMeteorite()
        {}

        public void GodModeToggle()
        {}

		public void ResetProgress()
		{}

        public void ResetPowerups()
        {}

		public void ResetGoals()
		{
			// Delegates entirely to the ProgressionManager singleton.
			ProgressionManager.Instance.ResetGoals();
		}

		public void UnlockAllBoosters()
		{}

		public void TestLiveData()
		{
			// Calls the static builder in OnlineServices; nothing is returned or shown here.
			OnlineServices.CreateFullDictionary();
		}
    }
}
