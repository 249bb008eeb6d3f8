// The store and the shared picture, through the FreeBuild scene as the start builds it, the
// billing stand-in and the frame loop.
using System;
using System.IO;
using System.Linq;
using Balancity;
using Balancity.Services;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StoreTests : GameTest
    {
        // The game's store, as the game's (not public) services hold it.
        static GameStore Store
        {
            get { return (GameStore)typeof(Boot).Assembly.GetType("Balancity.Services.GameServices").GetProperty("GameStore").GetValue(null); }
        }

        static StoreOfferCard[] Cards()
        {
            return UnityEngine.Object.FindObjectsOfType<StoreOfferCard>();
        }

        // Presses the Buy button of the offer card of that product.
        static void PressBuy(string productId)
        {
            StoreOfferCard card = Cards().Single(c => c.m_offerTitle.GetComponent<Text>().text == productId);
            card.gameObject.GetComponentInChildren<Button>().onClick.Invoke();
        }

        // J9: the store opened from the HUD's coins lists the offers with their prices; unpaid,
        // a purchase shows the failure box and leaves the balance; paid, it adds its coins and
        // says so.
        [Fact]
        public void APaidPurchaseAddsItsCoinsAndAnUnpaidOneFails()
        {
            PlayFreeBuild();
            Click("Credits");
            Assert.Equal(4, Cards().Length);
            Assert.Contains("\"$0.99\"", Host.Commands.Show());
            PressBuy("coins_1000");
            Frames(0.5f);
            Assert.Contains("The payment was declined.", Host.Commands.Show());
            Assert.Equal(500, Credits);
            Click("Ok");
            StandInStore.PayNextPurchase = true;
            PressBuy("coins_1000");
            Frames(0.5f);
            Assert.Equal(1500, Credits);
            Assert.Contains("Thank you! Your purchase is ready.", Host.Commands.Show());
        }

        // J9: while one purchase is going on, the store starts no other.
        [Fact]
        public void OnePurchaseAtATime()
        {
            PlayFreeBuild();
            Click("Credits");
            Assert.True(Store.BuyProductID("coins_1000"));
            Assert.False(Store.BuyProductID("coins_5000"));
            Frames(0.5f);
            Assert.True(Store.BuyProductID("coins_5000"));
        }

        // J9: an offer the store has no product for gets no card, and an unknown product cannot
        // be bought.
        [Fact]
        public void AnOfferTheStoreDoesNotSellGetsNoCard()
        {
            PlayFreeBuild();
            StoreConfig store = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();
            store.m_storeOffers = store.m_storeOffers.Append(new StoreConfig.StoreOffer { m_cardPrefab = store.m_storeOffers[0].m_cardPrefab, m_items = new StoreConfig.StoreOfferItem[0] }).ToArray();
            Click("Credits");
            Assert.Equal(4, Cards().Length);
            Assert.False(Store.BuyProductID("unknown_product"));
        }

        // J9: a receipt for another product than the one being bought fails the purchase as an
        // invalid signature.
        [Fact]
        public void AReceiptForAnotherProductFails()
        {
            PlayFreeBuild();
            Click("Credits");
            StandInStore.PayNextPurchase = true;
            PressBuy("coins_1000");
            Frames(0.5f);
            Product paid = Store.GetLastPurchasedProduct();
            Click("Ok");
            PressBuy("coins_5000");
            Frames(0.5f);
            Click("Ok");
            Store.ProcessPurchase(new PurchaseEventArgs(paid));
            Assert.Equal(GameStore.EPurchaseState.PurchaseFailed, Store.PurchaseState);
            Assert.Equal("store_SignatureInvalid", Store.GetPurchaseFailureLocKey());
        }

        // J9: a store that does not answer in 20 seconds gets the timeout box, whose OK closes
        // the store.
        [Fact]
        public void AStoreThatDoesNotAnswerTimesOut()
        {
            PlayFreeBuild();
            StandInStore.Unreachable = true;
            Click("Credits");
            Frames(19f);
            Assert.DoesNotContain("The store did not answer.", Host.Commands.Show());
            Frames(2f);
            Assert.Contains("The store did not answer.", Host.Commands.Show());
            Click("Ok");
            Frames(1f);
            Assert.Null(Active("StorePanel(Clone)"));
        }

        // Shares the picture as the panel's Share button does, giving what the device was asked.
        static string PressShare()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Click("Share");
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        // J45: the HUD's share button takes the city's picture into building_picture.jpg under
        // the save folder, and Share hands it to the share sheet with the city's height and
        // population.
        [Fact]
        public void TheSharedPictureCarriesTheCitysHeightAndPopulation()
        {
            PlayFreeBuild();
            Click("Share");
            string picture = Path.Combine(m_saveFolder, "building_picture.jpg");
            byte[] jpeg = File.ReadAllBytes(picture);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            string shared = PressShare();
            Assert.Contains("I built Free City " + MainLoop.Instance.MaxHeight + " m high, home to " + ResidentialManager.Instance.TotalPopulationReal + " people!", shared);
            Assert.Contains("EXTRA_STREAM", shared);
        }

        // J45: without the picture's file, only the text is shared.
        [Fact]
        public void WithoutItsFileThePictureIsNotAttached()
        {
            PlayFreeBuild();
            Click("Share");
            File.Delete(Path.Combine(m_saveFolder, "building_picture.jpg"));
            string shared = PressShare();
            Assert.Contains("EXTRA_TEXT", shared);
            Assert.DoesNotContain("EXTRA_STREAM", shared);
        }
    }
}
