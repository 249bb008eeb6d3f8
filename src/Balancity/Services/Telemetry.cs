/*
 * Sends the game's analytics through the DeltaDNA SDK. Every public method builds a GameEvent with
 * a fixed name and any parameters, then hands it to Record. Record starts the SDK the first time
 * it finds it not running, so no separate start call is needed before the first event.
 */
using DeltaDNA;
using UnityEngine.Purchasing;

namespace Balancity.Services
{
    /// <summary>
    /// The game's analytics events; each call records one named event, fire and forget. The SDK
    /// is started by the first event.
    /// </summary>
    public static class Telemetry
    {
        private static void Record(GameEvent gameEvent)
        {
            // This check runs on every event, so only the first call after launch starts the SDK,
            // and the event is recorded after the check either way.
            if (!DDNA.Instance.HasStarted)
            {
                DDNA.Instance.StartSDK();
            }
            DDNA.Instance.RecordEvent(gameEvent);
        }

        private static void Record(string eventName)
        {
            // Events without parameters go through this overload as a bare GameEvent of that name.
            Record(new GameEvent(eventName));
        }

        // Levels

        public static void StartLevel()
        {
            Record("levelStarted");
        }

        public static void UnlockMilestone(string token)
        {
            // AddParam returns the event, so several parameters chain in one expression, as in
            // BuyPowerup.
            Record(new GameEvent("milestoneUnlocked").AddParam("milestone", token));
        }

        public static void GameOver()
        {
            Record("gameOver");
        }

        public static void LevelCompleted(int coins)
        {
            Record(new GameEvent("levelCompleted").AddParam("coins", coins));
        }

        public static void RestartGame()
        {
            Record("restartGame");
        }

        public static void ExitGame()
        {
            Record("exitGame");
        }

        public static void FTUEProgress(string key)
        {
            Record(new GameEvent("ftueProgress").AddParam("step", key));
        }

        // Power-ups and rewinds

        public static void UsePowerup(string type)
        {
            Record(new GameEvent("usePowerup").AddParam("powerup", type));
        }

        public static void BuyPowerup(string type, int amount, int coins)
        {
            Record(new GameEvent("buyPowerup").AddParam("powerup", type).AddParam("amount", amount).AddParam("coins", coins));
        }

        public static void TallyRewind(int cost)
        {
            // The rewind's cost goes out under the coins parameter, the same name LevelCompleted
            // and BuyScenario use.
            Record(new GameEvent("tallyRewind").AddParam("coins", cost));
        }

        public static void TallyRewindVideo()
        {
            Record("tallyRewindVideo");
        }

        // Splash

        public static void SplashEvent()
        {
            Record("splash");
        }

        public static void AcceptLicenseTermsEvent(bool accepted, string shownText)
        {
            Record(new GameEvent("licenseTerms").AddParam("accepted", accepted).AddParam("text", shownText));
        }

        // Purchases and unlocks

        public static void BuyCoins(int amount, Product product)
        {
            // Only the product's definition id is recorded, read through product, so product must
            // not be null.
            Record(new GameEvent("buyCoins").AddParam("amount", amount).AddParam("product", product.definition.id));
        }

        public static void BuyMayorTip(string productId, Product product)
        {
            Record(new GameEvent("buyMayorTip").AddParam("product", productId));
        }

        public static void BuyScenario(string scene, int coins)
        {
            Record(new GameEvent("buyScenario").AddParam("scenario", scene).AddParam("coins", coins));
        }

        public static void UnlockLevelVideo(string id)
        {
            Record(new GameEvent("unlockLevelVideo").AddParam("level", id));
        }

        // Pictures

        public static void TakePictureEvent()
        {
            Record("takePicture");
        }

        public static void SharePictureEvent()
        {
            Record("sharePicture");
        }
    }
}
