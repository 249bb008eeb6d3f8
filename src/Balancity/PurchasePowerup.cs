/*
 * Shows a single powerup store offer and sells it for coins. Setup finds the StorePowerup entry
 * for the requested type and fills the title, icon, description, cost, amount and balance texts.
 * Update rewrites the balance text every frame. Buy spends the coins, grants the powerups, logs
 * telemetry, refreshes PowerupMgr and closes the panel. Setup must run before Buy, because Buy
 * reads the entry that Setup stored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
public class PurchasePowerup : BaseMenuPanel
{
	public GameObject m_objectTitle;
	public GameObject m_objectIcon;
	public GameObject m_objectDescription;
	public GameObject m_objectCosts;
	public GameObject m_objectPurchaseAmount;
	public GameObject m_objectBalanceAmount;

	/// <summary>
	/// Set by Setup to the first entry matching the type; if no entry matches, it keeps whatever
	/// value it held before.
	/// </summary>
	private StoreConfig.StorePowerup m_storePowerupData;

	void Start()
	{
	}

	void Update()
	{
        Text balanceText = m_objectBalanceAmount.GetComponent<Text>();
        // Unity's bool conversion of the component is false when the object carries no Text, so
        // the write is skipped.
        if(balanceText)
        {
            int balanceValue = ProgressionManager.Instance.GetCreditsCount();
            balanceText.text = balanceValue.ToString();
        }
    }

	public void Close()
	{
		this.ClosePanel();
	}

	public void Buy()
	{
		// UseCredits' boolean result decides the branch; on false the HUD menu manager's
		// OnAddCoins is called and nothing is granted.
		if(ProgressionManager.Instance.UseCredits(m_storePowerupData.m_coinsValue))
		{
			ProgressionManager.Instance.AddPowerups(m_storePowerupData.m_type, m_storePowerupData.m_amount);
            Balancity.Services.Telemetry.BuyPowerup(m_storePowerupData.m_type.ToString(), m_storePowerupData.m_amount, m_storePowerupData.m_coinsValue);

            PowerupMgr.Instance.UpdatePowerupValues();

			// An existing MainLoop instance causes one powerup of the bought type to be used
			// immediately after the purchase.
			if(MainLoop.Instance != null)
				PowerupMgr.Instance.UsePowerup(m_storePowerupData.m_type);

			Close();
		}
		else
		{
			((HudMenuManager)BaseMenuManager.Instance).OnAddCoins();
		}
	}

	public void Setup(Powerup.EPowerupType type)
	{
		StoreConfig storeConfig = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();

		// The first entry whose type matches wins; later duplicates are ignored.
		foreach(StoreConfig.StorePowerup powerupData in storeConfig.m_powerups)
		{
			if(powerupData.m_type == type)
			{
				m_storePowerupData = powerupData;
				break;
			}
		}

		Text text = null;

        text = m_objectTitle.GetComponent<Text>();
        if(text)
            text.text = I2.Loc.LocalizationManager.GetTermTranslation(m_storePowerupData.m_nameKey);
        
        Image image = m_objectIcon.GetComponent<Image>();
        if(image)
        	image.sprite = m_storePowerupData.m_sprite;

        text = m_objectDescription.GetComponent<Text>();
        if(text)
            text.text = I2.Loc.LocalizationManager.GetTermTranslation(m_storePowerupData.m_descriptionKey);

        text = m_objectCosts.GetComponent<Text>();
        if(text)
            text.text = m_storePowerupData.m_coinsValue.ToString();

        text = m_objectPurchaseAmount.GetComponent<Text>();
        // For example, an amount of 3 displays as "x3".
        if(text)
            text.text = "x" + m_storePowerupData.m_amount.ToString();

        text = m_objectBalanceAmount.GetComponent<Text>();
        if(text)
	        text.text = ProgressionManager.Instance.GetCreditsCount().ToString();
	}

	public static void Create(Powerup.EPowerupType type)
	{
	}
}
}
