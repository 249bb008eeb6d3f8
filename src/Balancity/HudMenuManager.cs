/*
 * Drives the in-game HUD: it shows or hides the four alert icons, sends alert clicks to the
 * matching manager's focus method, and opens panels (pause, mission finish, store, purchase
 * dialogs, start screen) through the shared BaseMenuManager instance. It overrides the base hooks
 * so that opening a panel pauses the main loop and closing all panels resumes it. The credits
 * label is an animated DynamicText that is set up once in OnStart and then fed the current credit
 * count on every base menu update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Welsarex;

namespace Balancity
{
	public class HudMenuManager : BaseMenuManager
	{
        [Header("Panel prefabs")]
        public GameObject m_pauseMenuPanelPrefab;
        public GameObject m_purchasePowerupPanelPrefab;
        public GameObject m_startScreenPanelPrefab;
        public GameObject m_purchaseBoosterSlotPrefab;
        public GameObject m_milestoneCelebrationPrefab;
        public GameObject m_missionFinishPrefab;

        [Header("Helpers items")]
        public GameObject m_scrollHelper;

        [Header("Hud items")]
        public GameObject m_powerupButtons;
        public GameObject m_creditsInfo;
        public GameObject m_alertFire;
        public GameObject m_alertCrime;
        public GameObject m_alertHealth;
        public GameObject m_alertRiot;
        public GameObject m_dooberCanvas;
        public HudGoalsContainer m_hudGoalsContainer;
        public StartScreen m_startScreen;
        public Text m_hudCreditsText;
        public AudioClip m_bipSound;

        /// <summary>
        /// Animated credits counter. It cannot be used until OnStart initializes it, and
        /// OnBaseMenuUpdate drives it after that.
        /// </summary>
        private DynamicText<int> m_credits = new DynamicText<int>();

        /// <summary>
        /// Seconds to wait before the milestone celebration checks whether it may open.
        /// </summary>
        public float m_milestoneCelebrationStartDelay = 0.5f;

        public void SharePicture()
        {
            ScenarioBasics.Instance.SharePicture();
        }

        public void DisplayFireAlert(bool value)
        {
            m_alertFire.SetActive(value);
        }

        public void DisplayRiotAlert(bool value)
        {
            m_alertRiot.SetActive(value);
        }

        public void DisplayCrimeAlert(bool value)
        {
            m_alertCrime.SetActive(value);
        }

        public void DisplayHealthAlert(bool value)
        {
            m_alertHealth.SetActive(value);
        }

        public void OnClickAlertFire()
        {
            FireMgr.Instance.LookAtAFire();
        }

        public void OnClickAlertCrime()
        {
            RobberyManager.Instance.LookAtARobbery();
        }

        public void OnClickAlertHealth()
        {
            FallenCitizenManager.Instance.LookAtAFallenCitizen();
        }

        public void OnClickAlertRiot()
        {
            RiotManager.Instance.LookAtARiot();
        }

        public void ShowPauseMenu()
        {
            BaseMenuManager.Instance.OpenPanelPrefab(m_pauseMenuPanelPrefab);
        }

        public void ShowMissionFinishScreen()
        {
            BaseMenuManager.Instance.OpenPanelPrefab(m_missionFinishPrefab);
        }

        public void ShowMilestoneCelebration()
        {
            // Runs as a coroutine on this component, so it stops if this GameObject is disabled or
            // destroyed before the delay ends.
            StartCoroutine(MilestoneCelebrationCoroutine());
        }

        IEnumerator MilestoneCelebrationCoroutine()
        {
            yield return new WaitForSeconds(m_milestoneCelebrationStartDelay);

            // The state is checked after the delay, not before. If the main loop left Playing in
            // the meantime (for example, a finished mission set GameOver), the celebration is
            // skipped and not queued.
            bool canCelebrate = MainLoop.Instance.State == MainLoop.MainLoopState.Playing;
            if (canCelebrate)
                OpenPanelPrefab(m_milestoneCelebrationPrefab);
        }

        public void OnAddCoins()
        {
            // Opens the store panel prefab taken from the global store config.
            // PurchaseBoosterSlot.Buy falls back to this when credits run short.
            BaseMenuManager.Instance.OpenPanelPrefab(ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig().m_storeMenuPanelPrefab);
        }

        public void ShowPurchasePowerupDialog(Powerup.EPowerupType type)
        {
            // The `as` cast gives null when the prefab's panel is not a PurchasePowerup, and then
            // nothing opens. Setup runs before OpenPanel so the panel already shows the requested
            // type when it appears.
            PurchasePowerup panel = BaseMenuManager.Instance.InstantiatePanelPrefab(m_purchasePowerupPanelPrefab) as PurchasePowerup;
            if (panel)
            {
                panel.Setup(type);
                BaseMenuManager.Instance.OpenPanel(panel);
            }
        }

        public void ShowPurchaseBoosterSlotDialog()
        {
            PurchaseBoosterSlot panel = BaseMenuManager.Instance.InstantiatePanelPrefab(m_purchaseBoosterSlotPrefab) as PurchaseBoosterSlot;
            if (panel)
            {
                BaseMenuManager.Instance.OpenPanel(panel);
            }
        }

        protected override void OnOpenPanel(BaseMenuPanel panel)
        {
            // Pauses the main loop for any panel opened through this manager. In this class the
            // only unpause is in OnCloseAllPanels, so the game stays paused until all panels are
            // reported closed.
            MainLoop.Instance.PauseGame();
        }

        protected override void OnCloseAllPanels()
        {
            MainLoop.Instance.UnPauseGame();
        }

        protected override void OnStart()
        {
            // Binds the counter to the HUD text with the "[CREDITS]" placeholder, a start value of
            // 0 and the bip sound.
            m_credits.InitializeWithGameObject(m_hudCreditsText, "[CREDITS]", 0, m_bipSound, 0.5f);
            m_credits.FormatType = DynamicTextFormat.CommaSeparated;
        }

        protected override void OnBaseMenuUpdate()
        {
            // Feeds the live credit total each update, and the DynamicText animates toward it.
            m_credits.Update(ProgressionManager.Instance.GetCreditsCount());
        }

        public void OpenStartScreen()
        {
            StartScreenPanel startScreenInstance = BaseMenuManager.Instance.InstantiatePanelPrefab(m_startScreenPanelPrefab) as StartScreenPanel;
            if(startScreenInstance)
            {
                BaseMenuManager.Instance.OpenPanel(startScreenInstance);
            }
            // The start screen is handed the panel instance after that instance has been opened.
            m_startScreen.Open(startScreenInstance);
        }
    }
}
