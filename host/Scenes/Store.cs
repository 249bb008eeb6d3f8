// The coins store panel and its offer card, which GlobalConfig's store settings hold, and the
// share picture panel of the levels.
using System;
using Balancity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The store of the coins category: a card per offer, a working screen while the store
        // answers, and the boxes for a purchase made or failed and a store that could not start.
        public static GameObject StorePanel()
        {
            StoreMenu panel = Host.Build.Panel<StoreMenu>("StorePanel", null);
            FullScreen(panel.gameObject, 20);
            Host.Build.Label("Title", panel.transform, "store/title");
            Host.Build.Set(panel, "m_offersCategory", StoreConfig.EOfferCategory.CoinsStore);
            Host.Build.Set(panel, "m_offerCardsRef", Host.Build.Child("Offers", panel.transform));
            GameObject working = Host.Build.Child("Working", panel.transform);
            Host.Build.Label("WorkingText", working.transform, "store/working");
            working.SetActive(false);
            Host.Build.Set(panel, "m_workingScreen", working);
            Host.Build.Set(panel, "m_backButton", MenuButton("Back", panel.transform, "menu/back", panel.ClosePanel));
            Host.Build.Set(panel, "m_msgBoxPurchaseSucessfull", OkBox("PurchaseSucceededBox", panel.transform, "store/purchase_succeeded"));
            Host.Build.Set(panel, "m_msgBoxPurchaseFailed", OkBox("PurchaseFailedBox", panel.transform, "store_Unknown"));
            Host.Build.Set(panel, "m_msgBoxInitFailed", MessageBox("InitFailedBox", panel.transform, "store_AppNotKnown", 0,
                Tuple.Create<string, UnityAction>("menu/ok", panel.CloseInitFailureDialog)));
            return panel.gameObject;
        }

        // An offer's card: its picture, title, price, best value badge and two item slots, and
        // the button that buys it.
        public static GameObject OfferCard()
        {
            GameObject prefab = Host.Build.Prefab("OfferCard");
            prefab.AddComponent<RectTransform>();
            StoreOfferCard card = prefab.AddComponent<StoreOfferCard>();
            card.m_offerLogo = Host.Build.Child("Logo", prefab.transform);
            card.m_offerLogo.AddComponent<Image>();
            card.m_offerTitle = Host.Build.Label("Title", prefab.transform, null).gameObject;
            card.m_offerPrice = Host.Build.Label("Price", prefab.transform, null).gameObject;
            card.m_bestValue = Host.Build.Label("BestValue", prefab.transform, "store/best_value").gameObject;
            card.m_bestValue.SetActive(false);
            card.m_itemReferences = new StoreOfferCard.ItemRef[2];
            for (int i = 0; i < card.m_itemReferences.Length; i++)
            {
                card.m_itemReferences[i] = new StoreOfferCard.ItemRef();
                card.m_itemReferences[i].m_itemLogo = Host.Build.Child("ItemLogo" + i, prefab.transform);
                card.m_itemReferences[i].m_itemLogo.AddComponent<Image>();
                card.m_itemReferences[i].m_itemCount = Host.Build.Label("ItemCount" + i, prefab.transform, null).gameObject;
            }
            MenuButton("Buy", prefab.transform, "store/buy", card.Purchase);
            return prefab;
        }

        // The share panel: the picture taken of the city, and Share and Back.
        static GameObject SharePicturePanel()
        {
            SharePicturePanel panel = Host.Build.Panel<SharePicturePanel>("SharePicturePanel", null);
            FullScreen(panel.gameObject, 20);
            RawImage picture = Host.Build.Child("Picture", panel.transform).AddComponent<RawImage>();
            picture.rectTransform.sizeDelta = new Vector2(800f, 1000f);
            Host.Build.Set(panel, "m_picture", picture);
            MenuButton("Share", panel.transform, "screenshot/share", panel.Share);
            Host.Build.Set(panel, "m_backButton", MenuButton("Back", panel.transform, "menu/back", panel.ClosePanel));
            return panel.gameObject;
        }

        // A panel covering the screen, drawn over the canvases below the given order.
        static void FullScreen(GameObject panel, int sortingOrder)
        {
            RectTransform rect = panel.GetComponent<RectTransform>();
            rect.position = new Vector3(540f, 960f, 0f);
            rect.sizeDelta = new Vector2(1080f, 1920f);
            panel.GetComponent<Canvas>().sortingOrder = sortingOrder;
            panel.AddComponent<Image>();
        }

        // A message box whose one button, OK, closes it.
        static MessageBox OkBox(string name, Transform parent, string messageTerm)
        {
            MessageBox box = MessageBox(name, parent, messageTerm, 0, Tuple.Create<string, UnityAction>("menu/ok", null));
            Host.Build.Get<MessageBox.Definition>(box, "m_buttons").m_buttons[0].m_onClick.AddListener(box.CloseMessageBox);
            return box;
        }
    }
}
