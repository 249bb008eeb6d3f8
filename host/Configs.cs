// The configuration assets the editor would hold, made in code with the values the jobs need;
// every other field keeps its code default.
using System;
using Balancity;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Every helper returns new objects on each call, so two calls to Global build two unrelated
    /// graphs of ScriptableObjects and prefabs. The public constants below are also read elsewhere:
    /// the scenes fetch achievements with the same strings that name them here.
    /// </summary>
    public static class Configs
    {
        // The build-expiry date, no later than the first commit's date: the check stays in force.
        public const int ExpirationYear = 2026, ExpirationMonth = 8, ExpirationDay = 1;

        /// <summary>
        /// Fields passed as strings go through Build.Set by name, while the others are assigned
        /// directly. The helpers run in the order written, so each nested asset exists before the
        /// field that holds it is set.
        /// </summary>
        public static GlobalConfig Global()
        {
            GlobalConfig config = ScriptableObject.CreateInstance<GlobalConfig>();
            config.name = "GlobalConfig";
            Build.Set(config, "m_missionsConfig", Missions());
            Build.Set(config, "m_uiReferences", UIReferences());
            Build.Set(config, "m_storeConfig", Store());
            Build.Set(config, "m_achievements", Achievements());
            Build.Set(config, "m_cameraConfig", new GlobalConfig.CameraConfig());
            Build.Set(config, "m_polutionPrefabs", new[] { Blocks.Marker("PolutionCloud") });
            // The vault is built once and kept in a local because Goals needs this same instance.
            // The office goal's reward is taken from this vault's m_boosts, so the vault must
            // exist before Goals is called.
            BoosterVault boosters = Scenes.BoosterVault();
            Build.Set(config, "m_boosterVault", boosters);
            Build.Set(config, "m_goalsVault", Goals(boosters));
            Build.Set(config, "m_approvalLevels", ApprovalLevels());
            // The mask has only the tap actors' layer bit set. If that layer were 8, the value
            // would be 1 << 8 = 256. Disasters.cs puts its tap targets on this same layer.
            config.m_tapActorsMask = new LayerMask { value = 1 << Scenes.TapActorsLayer };
            config.m_expiredScreen = ExpiredScreen();
            config.m_doExpirationTest = true;
            // The three date fields take the public constants rather than literals, so they always
            // match what any other reader of Configs.ExpirationYear, ExpirationMonth and
            // ExpirationDay sees.
            config.m_expirationYear = ExpirationYear;
            config.m_expirationMonth = ExpirationMonth;
            config.m_expirationDay = ExpirationDay;
            // An empty array rather than null.
            config.m_timeServers = new string[0];
            // A comma-separated list of two-letter country codes with no spaces, kept as one
            // string.
            config.m_GDPRCountries = "AT,BE,BG,HR,CY,CZ,DK,EE,FI,FR,DE,GR,HU,IE,IT,LV,LT,LU,MT,NL,PL,PT,RO,SK,SI,ES,SE,GB,IS,LI,NO";
            config.m_termsOfUseUrl = "https://terms.invalid/terms-of-use";
            config.m_privacyPolicyUrl = "https://terms.invalid/privacy-policy";
            // The installed version, as GlobalConfig.ReadPorongon reads the version field left
            // unset, is -202: this build is the latest one, so no update is offered.
            config.GooglePlayLatestVersion = -202;
            config.GooglePlayMandatoryVersion = -202;
            return config;
        }

        static MissionsConfig Missions()
        {
            MissionsConfig missions = ScriptableObject.CreateInstance<MissionsConfig>();
            missions.m_challenges = Scenes.Challenges();
            return missions;
        }

        static UIReferences UIReferences()
        {
            UIReferences ui = ScriptableObject.CreateInstance<UIReferences>();
            ui.m_buttonMenuSound = new[] { Build.Sound("ButtonMenu") };
            ui.m_buttonRetrySound = new[] { Build.Sound("ButtonRetry") };
            ui.m_buttonOptionSound = new[] { Build.Sound("ButtonOption") };
            ui.m_alertNoPower = Blocks.Marker("AlertNoPower");
            ui.m_alertNoWork = Blocks.Marker("AlertNoWork");
            ui.m_alertNoElevator = Blocks.Marker("AlertNoElevator");
            ui.m_fireworksPrefab = Blocks.Marker("Fireworks");
            ui.m_solarPlantHeatingFx = Blocks.Marker("SolarHeatingSmoke");
            ui.m_dooberCoin = DooberCoin();
            return ui;
        }

        /// <summary>
        /// The store's fixed prices: 500 free credits to start with and a rewind cost of 200. The
        /// power-up packs come from the StorePowerup helper and the four offers from Offer.
        /// </summary>
        static StoreConfig Store()
        {
            StoreConfig store = ScriptableObject.CreateInstance<StoreConfig>();
            store.m_startFreeCredits = 500;
            store.m_powerups = new[]
            {
                StorePowerup(Powerup.EPowerupType.SlowDown, "SlowDown"),
                StorePowerup(Powerup.EPowerupType.Heavy, "Heavy"),
                StorePowerup(Powerup.EPowerupType.Move, "Move"),
                StorePowerup(Powerup.EPowerupType.Rewind, "Rewind"),
            };
            store.m_rewindCost = 200;
            store.m_storeMenuPanelPrefab = Scenes.StorePanel();
            store.m_purchaseChallengePanelPrefab = Scenes.PurchasePanel<PurchaseChallengePanel>("PurchaseChallengePanel");
            store.m_purchaseScenarioPanelPrefab = Scenes.PurchasePanel<PurchaseScenarioPanel>("PurchaseScenarioPanel");
            // One card object is built here and shared by all four offers below, instead of one
            // card per offer.
            GameObject card = Scenes.OfferCard();
            // Of the four offers only coins_5000 shows the best-value mark. The powerups_pack
            // offer carries two items, three SlowDown charges and three Heavy charges, and each
            // item gets its own icon.
            store.m_storeOffers = new[]
            {
                Offer("coins_1000", card, false, Item(StoreConfig.EItemType.Coins, 1000)),
                Offer("coins_5000", card, true, Item(StoreConfig.EItemType.Coins, 5000)),
                Offer("powerups_pack", card, false, Item(StoreConfig.EItemType.Powerup, 3, Powerup.EPowerupType.SlowDown), Item(StoreConfig.EItemType.Powerup, 3, Powerup.EPowerupType.Heavy)),
                Offer("mayor_tips", card, false, Item(StoreConfig.EItemType.MayorTip, 1)),
            };
            // The multiplier array has three entries, one for each milestone listed in the
            // existing comment below.
            store.m_heightCreditsToWin = 5;
            // One multiplier per milestone of the free build.
            store.m_heightCreditsMultiplier = new[] { 1, 2, 3 };
            return store;
        }

        // The achievements the game unlocks, by their Play Games ids: heights, fires, riots,
        // citizens saved and the free build's milestones.
        // A pack of three charges of a power-up for 300 coins.
        static StoreConfig.StorePowerup StorePowerup(Powerup.EPowerupType type, string name)
        {
            // The name argument only builds the text keys, while type selects the power-up. Every
            // pack built here has the same price and amount.
            var pack = new StoreConfig.StorePowerup();
            pack.m_type = type;
            pack.m_coinsValue = 300;
            pack.m_amount = 3;
            // The keys derive from the name: "Heavy" gives "powerup/Heavy" and
            // "powerup/Heavy_description".
            pack.m_nameKey = "powerup/" + name;
            pack.m_descriptionKey = "powerup/" + name + "_description";
            pack.m_sprite = Build.Sprite(0.5f, 0.5f);
            return pack;
        }

        // An offer of the coins store, sold under the same product id on both stores.
        static StoreConfig.StoreOffer Offer(string productId, GameObject card, bool bestValue, params StoreConfig.StoreOfferItem[] items)
        {
            // Every offer built here falls in the CoinsStore category, whatever items it carries.
            var offer = new StoreConfig.StoreOffer();
            offer.m_category = StoreConfig.EOfferCategory.CoinsStore;
            offer.m_sprite = Build.Sprite();
            offer.m_cardPrefab = card;
            offer.m_items = items;
            offer.m_showBestValue = bestValue;
            Build.Set(offer, "m_productIdGoogle", productId);
            Build.Set(offer, "m_productIdApple", productId);
            return offer;
        }

        /// <summary>
        /// The power-up type defaults to None. The coin and mayor-tip items keep that default, and
        /// only the powerups_pack items pass a type.
        /// </summary>
        static StoreConfig.StoreOfferItem Item(StoreConfig.EItemType type, int amount, Powerup.EPowerupType powerup = Powerup.EPowerupType.None)
        {
            var item = new StoreConfig.StoreOfferItem();
            item.m_type = type;
            item.m_amount = amount;
            item.m_powerupType = powerup;
            item.m_icon = Build.Sprite(0.5f, 0.5f);
            return item;
        }

        /// <summary>
        /// The full ids are built by concatenation in Achievements. Height ids append a value from
        /// AchievementHeights ("achievement_height_100", "achievement_height_300"), and milestone
        /// ids append 1 or 2 ("achievement_milestone_1").
        /// </summary>
        public const string HeightAchievement = "achievement_height_", MilestoneAchievement = "achievement_milestone_";
        public const string FireFighter = "achievement_fire_fighter", Nero = "achievement_nero", Repressor = "achievement_repressor", CitizenSavior = "achievement_citizen_savior";
        public const string RocketAchievement = "achievement_rocket";
        public static readonly int[] AchievementHeights = { 100, 300 };

        /// <summary>
        /// Fire fighter, repressor and citizen savior get ten steps each, and the other six get
        /// zero. Disasters.cs fetches four of these through GetAchievement with the same constants.
        /// </summary>
        static Achievement[] Achievements()
        {
            return new[]
            {
                Achievement(HeightAchievement + AchievementHeights[0], 0),
                Achievement(HeightAchievement + AchievementHeights[1], 0),
                Achievement(FireFighter, 10),
                Achievement(Nero, 0),
                Achievement(Repressor, 10),
                Achievement(CitizenSavior, 10),
                Achievement(MilestoneAchievement + 1, 0),
                Achievement(MilestoneAchievement + 2, 0),
                Achievement(RocketAchievement, 0),
            };
        }

        /// <summary>
        /// The asset's name and its Google Play id are the same string, so each id is held twice on
        /// the asset.
        /// </summary>
        static Achievement Achievement(string id, int steps)
        {
            Achievement achievement = ScriptableObject.CreateInstance<Achievement>();
            achievement.name = id;
            Build.Set(achievement, "m_googlePlayId", id);
            achievement.m_stepsToGet = steps;
            return achievement;
        }

        // The free build's goals: build houses, build an office, then reach a height, each
        // paying its coins when its banner closes; the office's also unlocks the clean air
        // booster.
        static GoalsVault Goals(BoosterVault boosters)
        {
            GoalsVault vault = ScriptableObject.CreateInstance<GoalsVault>();
            // At most three goals, the same number as the three goal rows the start screen builds
            // in Boosters.cs.
            vault.m_maxGoals = 3;
            GoalBuildBlock houses = BuildGoal("build_houses", BlockType.Residential, 2, 20);
            GoalBuildBlock office = BuildGoal("build_office", BlockType.Office, 1, 10);
            // Index 0 is the clean air booster only because BoosterVault lists it first.
            // Reordering that array changes which booster this goal hands out.
            office.m_rewardBooster = boosters.m_boosts[0];
            GoalReachHeight height = ScriptableObject.CreateInstance<GoalReachHeight>();
            Goal(height, "reach_height_30", 30);
            // Both ends of the target height are 30, so the goal's target has no spread.
            height.m_minTargetHeight = height.m_maxTargetHeight = 30f;
            // Only the height goal names a requirement, the houses goal. The office goal stands on
            // its own.
            height.m_requiredGoals = new GoalBase[] { houses };
            // The vault lists the goals in this order: houses, office, height.
            vault.m_goals = new GoalBase[] { houses, office, height };
            return vault;
        }

        static GoalBuildBlock BuildGoal(string id, BlockType type, int count, int coins)
        {
            GoalBuildBlock goal = ScriptableObject.CreateInstance<GoalBuildBlock>();
            Goal(goal, id, coins);
            goal.m_blockType = type;
            // Minimum and maximum counts are equal, so houses asks for exactly 2 residential
            // blocks and office for exactly 1 office block.
            goal.m_countMin = goal.m_countMax = count;
            return goal;
        }

        /// <summary>
        /// Shared setup for every goal. The asset name and the goal id are the same string, and
        /// every goal gets the GlobalFreebuild type with its coin reward.
        /// </summary>
        static void Goal(GoalBase goal, string id, int coins)
        {
            goal.name = id;
            goal.m_goalId = id;
            goal.m_goalType = GoalBase.EGoalType.GlobalFreebuild;
            goal.m_rewardCoins = coins;
        }

        // The coin that flies from the city to the coin counter and pays when it arrives.
        static GameObject DooberCoin()
        {
            GameObject prefab = Build.Prefab("DooberCoin");
            prefab.AddComponent<RectTransform>();
            Doober doober = prefab.AddComponent<Doober>();
            // Grow and show take 0.3 each and the flight 0.5. The in-scale curve rises straight
            // from 0 at time 0 to 1 at time 1.
            doober.m_growDuration = 0.3f;
            doober.m_showDuration = 0.3f;
            doober.m_duration = 0.5f;
            doober.m_inScaleAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            doober.m_textRef = Build.Label("Amount", prefab.transform, null);
            doober.m_animationController = prefab.AddComponent<Animation>();
            doober.m_OnPickupAnimation = Build.Clip("DooberPickup", 0.3f);
            // The pickup clip is 0.3 long, and its one event calls TerminateDoober at 0.3, the
            // clip's last frame.
            doober.m_OnPickupAnimation.events = new[] { new AnimationEvent { functionName = "TerminateDoober", time = 0.3f } };
            // The clip is registered under its own name, "DooberPickup", so the Animation
            // component can play it by that name.
            doober.m_animationController.AddClip(doober.m_OnPickupAnimation, doober.m_OnPickupAnimation.name);
            return prefab;
        }

        // The expired build's screen: a full-screen panel with its text, drawn above everything.
        static GameObject ExpiredScreen()
        {
            GameObject prefab = Build.Prefab("ExpiredScreen");
            RectTransform rect = prefab.AddComponent<RectTransform>();
            // Centred at (540, 960) with a size of 1080 × 1920, the rect covers the same
            // full-screen area the HUD's objects are placed in.
            rect.position = new Vector3(540f, 960f, 0f);
            rect.sizeDelta = new Vector2(1080f, 1920f);
            // Sorting order 1000 is far above the start screen's canvas order of 50, so this
            // screen draws over it.
            prefab.AddComponent<Canvas>().sortingOrder = 1000;
            prefab.AddComponent<UnityEngine.UI.Image>();
            Build.Label("ExpiredText", prefab.transform, "expired/message");
            return prefab;
        }

        static ApprovalRatingManager.ApprovalLevel[] ApprovalLevels()
        {
            // Thresholds rise 0, 40, 70 while the riots frequency factor falls 2, 1, 0. The band
            // starting at 70 carries a factor of zero.
            return new[]
            {
                ApprovalLevel(0, 2f),
                ApprovalLevel(40, 1f),
                ApprovalLevel(70, 0f),
            };
        }

        static ApprovalRatingManager.ApprovalLevel ApprovalLevel(int threshold, float riots)
        {
            var level = new ApprovalRatingManager.ApprovalLevel();
            level.m_ratingThreshold = threshold;
            level.m_riotsFrequencyFactor = riots;
            level.m_icon = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            return level;
        }
    }
}
