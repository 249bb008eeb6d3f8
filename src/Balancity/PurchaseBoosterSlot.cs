/*
 * Dialog that shows the price of the next booster slot, recomputed every frame. It buys the slot
 * with credits or sends the player to the store.
 */
using UnityEngine;

namespace Balancity
{
    public class PurchaseBoosterSlot : BaseMenuPanel
    {
        [Header("Dialog Components")]
		public GameObject m_objectTitle;
		public GameObject m_objectDescription;
		public GameObject m_objectCosts;

        /// <summary>
        /// Default price, kept only if the costs object has no Text component.
        /// </summary>
        int m_cost = 1000;

        void Start()
        {
            UpdateCoinsNeeded();
        }

        void Update()
        {
            UpdateCoinsNeeded();
        }

		private void UpdateCoinsNeeded()
		{
			UnityEngine.UI.Text text = m_objectCosts.GetComponent<UnityEngine.UI.Text>();
			if(text)
			{
                // For example, with 5 unlocked slots this is 2, and the cost for step 3 is looked
                // up.
                int buildSlotUnlocksCount = ProgressionManager.Instance.GetUnlockedBuildSlots() - 3;
                StoreConfig storeConfig = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();
                m_cost = storeConfig.GetUnlockBoosterCost(buildSlotUnlocksCount + 1);
				text.text = m_cost.ToString();
			}
		}

        public void Close()
        {
            ClosePanel();
        }

        public void Buy()
        {
            // If the spend succeeds, one more slot is unlocked, the start screen is told the count
            // changed and the dialog closes. Otherwise the store opens via
            // HudMenuManager.OnAddCoins.
            if (ProgressionManager.Instance.UseCredits(m_cost))
            {
                ProgressionManager.Instance.UnlockBuildSlots(ProgressionManager.Instance.GetUnlockedBuildSlots() + 1);
                (BaseMenuManager.Instance as HudMenuManager).m_startScreen.OnSelectionSlotsCountChange();
                Close();
            }
            else
            {
                (BaseMenuManager.Instance as HudMenuManager).OnAddCoins();
            }
        }


    }
}
