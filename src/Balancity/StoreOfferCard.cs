/*
 * Represents one store offer card. StoreMenu calls Setup with itself and the offer, then fills the
 * card's text and image slots directly. Purchase forwards the stored offer back to
 * StoreMenu.PurchaseIAP.
 */
using Balancity;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class StoreOfferCard : MonoBehaviour
    {
        [System.Serializable]
        public class ItemRef
        {
            public GameObject m_itemLogo;
            public GameObject m_itemCount;
        }

        public GameObject m_offerLogo;
        public GameObject m_offerPrice;
        public GameObject m_offerTitle;
        public GameObject m_bestValue;
        public ItemRef[] m_itemReferences;

        private StoreConfig.StoreOffer m_offer;
        private StoreMenu m_storeMenu;

        void Start()
        {

        }

        public void Setup(StoreMenu sm, StoreConfig.StoreOffer so)
        {
            m_storeMenu = sm;
            m_offer = so;
            // The best-value badge is only ever switched on, never off here, and only when the
            // prefab has one.
            if(so.m_showBestValue && m_bestValue != null)
            {
                m_bestValue.SetActive(true);
            }
        }

        public void Purchase()
        {
            // Requires Setup to have run first, since the menu and offer are only assigned there.
            m_storeMenu.PurchaseIAP(m_offer);
        }
    }
}
