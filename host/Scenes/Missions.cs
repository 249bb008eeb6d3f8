// The tutorial, the challenges and the scenarios: the free build's tutorial script, the two
// challenges (MissionsConfig's entries and their levels, each a short script ending in the mission
// finish), the two scenarios, the main menu's missions and scenarios panels, the purchase panels
// that unlock them and the HUD's mission finish panel.
using System;
using System.Linq;
using Balancity;
using Balancity.LevelScript;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        public const string ChallengesFolder = "Challenges/", ScenariosFolder = "Scenarios/";
        public const string Challenge1 = "Challenge01", Challenge2 = "Challenge02";
        public const string Riverside = "Riverside", Highlands = "Highlands";

        // The challenges, in their order: each rewards coins; the first also unlocks the office
        // towers (the offices' merge).
        public static MissionsConfig.ChallengeInfo[] Challenges()
        {
            Unlockable officeTowers = ScriptableObject.CreateInstance<Unlockable>();
            officeTowers.name = "OfficeTowers";
            Host.Build.Set(officeTowers, "m_nameTerm", "unlock/office_towers");
            Host.Build.Set(officeTowers, "m_unlockedSprite", Host.Build.Sprite());
            return new[]
            {
                Challenge(Challenge1, 100, officeTowers),
                Challenge(Challenge2, 200),
            };
        }

        static MissionsConfig.ChallengeInfo Challenge(string uid, int coins, params Unlockable[] unlockables)
        {
            var challenge = new MissionsConfig.ChallengeInfo();
            challenge.m_levelUID = uid;
            challenge.m_levelFileName = ChallengesFolder + uid;
            challenge.m_icon = Host.Build.Sprite();
            challenge.m_screenshot = Host.Build.Sprite();
            challenge.m_isAvailable = true;
            challenge.m_showNew = true;
            challenge.m_coinsReward = coins;
            challenge.m_unlockables = unlockables;
            challenge.m_temporatyUnlockables = new Unlockable[0];
            return challenge;
        }

        // A challenge: the free build's level without the free build's goals, rewinding only to
        // its checkpoint, and its script: the advisor's brief, which starts the challenge's goal,
        // the checkpoint, the wait for the goal, the mission finish.
        static void BuildChallenge(string uid)
        {
            LevelConfig config = LevelSettings(uid);
            config.m_usesGlobalFreebuildGlobal = false;
            GoalBase goal;
            if (uid == Challenge1)
            {
                GoalBuildBlock houses = ScriptableObject.CreateInstance<GoalBuildBlock>();
                houses.m_blockType = BlockType.Residential;
                houses.m_countMin = houses.m_countMax = 2;
                goal = houses;
            }
            else
            {
                GoalReachPopulation population = ScriptableObject.CreateInstance<GoalReachPopulation>();
                population.m_minTargetPopulation = population.m_maxTargetPopulation = 20f;
                goal = population;
            }
            goal.name = goal.m_goalId = uid + "_goal";
            goal.m_goalType = GoalBase.EGoalType.ManualByLevelScript;
            config.m_manualRewindCheckpoints = true;
            AdvisorStep brief = Step<AdvisorStep>(config.transform, "Brief", "m_advisorTexts", new[] { "Challenges/" + uid });
            // The goal starts with the first step, so that the start screen lists it.
            Host.Build.Set(brief.gameObject.AddComponent(typeof(LevelConfig).Assembly.GetType("Balancity.UnlockGoal")), "m_goalToUnlock", goal);
            Host.Build.Child("Checkpoint", config.transform).AddComponent<CheckpointStep>();
            Step<WaitGoalFinished>(config.transform, "Goal", "m_goalBase", goal);
            Host.Build.Child("Finish", config.transform).AddComponent<FinishMissionStep>();
            BuildLevel(config);
        }

        // The free build's tutorial for a new player, removed once it is done: the advisor asks
        // for a house, then for power and jobs to fill it, and the tutorial ends.
        static void Tutorial(Transform levelConfig)
        {
            Transform tutorial = Step<FTUEStep>(levelConfig, "Tutorial", "m_onlyOnFTUE", true).transform;
            Host.Build.Set(tutorial.GetComponent<FTUEStep>(), "m_analyticsKey", "Start");
            Step<AdvisorStep>(tutorial, "Welcome", "m_advisorTexts", new[] { "Tutorial/Welcome", "Tutorial/BuildHouse" });
            Step<WaitBlockStep>(tutorial, "WaitHouse", "m_waitForBlockType", BlockType.Residential).m_blocksCount = 1;
            Step<AdvisorStep>(tutorial, "PowerAndJobs", "m_advisorTexts", new[] { "Tutorial/PowerAndJobs" });
            Step<WaitPopulationStep>(tutorial, "WaitPeople", "m_population", 1);
            FTUEStep done = Step<FTUEStep>(tutorial, "Done", "m_finishFTUE", true);
            Host.Build.Set(done, "m_analyticsKey", "T01");
            Step<AdvisorStep>(tutorial, "WellDone", "m_advisorTexts", new[] { "Tutorial/Done" });
        }

        // A level script step on its own object, with one of its fields set; advisor steps wait
        // for a tap on each text.
        static T Step<T>(Transform parent, string name, string field, object value) where T : BaseStep
        {
            T step = Host.Build.Child(name, parent).AddComponent<T>();
            Host.Build.Set(step, field, value);
            if (step is AdvisorStep)
            {
                Host.Build.Set(step, "m_waitMode", Balancity.Advisor.WaitMode.WaitForTap);
            }
            return step;
        }

        // The missions panel: "finished/total" and a button per challenge, copied from the
        // template.
        static MissionsMenuPanel MissionsPanel(Transform parent)
        {
            MissionsMenuPanel panel = Host.Build.Panel<MissionsMenuPanel>("MissionsPanel", parent);
            panel.m_challengesCountText = Host.Build.Label("ChallengesCount", panel.transform, null);
            Host.Build.Set(panel, "m_backButton", MenuButton("Back", panel.transform, "menu/back", panel.ClosePanel));
            GameObject list = Host.Build.Child("Challenges", panel.transform);
            ChallengeButton button = PurchasableButton<ChallengeButton>("ChallengeButton", list.transform);
            GameObject finished = Host.Build.Label("Finished", button.transform, "missions/finished").gameObject;
            finished.SetActive(false);
            Host.Build.Set(button, "m_checkmarkIconImage", finished);
            Host.Build.Set(button, "m_lockedMessageBox", OkBox("LockedBox", button.transform, "missions/locked"));
            panel.m_defaultMissionIcon = button.gameObject;
            return panel;
        }

        // The scenarios panel: a button per scenario, one for coins and one not yet available.
        static ScenariosMenuPanel ScenariosPanel(Transform parent)
        {
            ScenariosMenuPanel panel = Host.Build.Panel<ScenariosMenuPanel>("ScenariosPanel", parent);
            Host.Build.Set(panel, "m_backButton", MenuButton("Back", panel.transform, "menu/back", panel.ClosePanel));
            Host.Build.Set(panel, "m_scenarioButtonsGrid", Host.Build.Child("Scenarios", panel.transform));
            GameObject template = Host.Build.Prefab("ScenarioButton");
            ScenarioButton button = PurchasableButton<ScenarioButton>(template);
            Host.Build.Set(button, "m_scenarioFlagImage", Host.Build.Child("Flag", template.transform).AddComponent<Image>());
            Host.Build.Set(panel, "m_scenarioButtonTemplate", template);
            Host.Build.Set(panel, "m_scenarios", new[] { Scenario(Riverside, true), Scenario(Highlands, false) });
            return panel;
        }

        static ScenariosMenuPanel.ScenarioInfo Scenario(string name, bool available)
        {
            return new ScenariosMenuPanel.ScenarioInfo
            {
                m_isAvailable = available,
                m_scenarioSceneName = name,
                m_flagSprite = Host.Build.Sprite(),
                m_flagSpriteDisabled = Host.Build.Sprite(),
                m_scenarioSprite = Host.Build.Sprite(),
                m_showNew = true,
            };
        }

        static T PurchasableButton<T>(string name, Transform parent) where T : BasePurchasableButton
        {
            GameObject go = Host.Build.Child(name, parent);
            go.AddComponent<RectTransform>();
            return PurchasableButton<T>(go);
        }

        // A list entry that buys or opens what it stands for: its name, icon, lock, badges, the
        // button and its message boxes.
        static T PurchasableButton<T>(GameObject go) where T : BasePurchasableButton
        {
            go.AddComponent<Image>();
            Button press = go.AddComponent<Button>();
            go.AddComponent<ButtonListener>().m_type = eButtonType.Menu;
            T button = go.AddComponent<T>();
            Host.Build.Set(button, "m_purchaseButton", press);
            Host.Build.Set(button, "m_purchasableNameText", Host.Build.Label("Name", go.transform, null));
            Host.Build.Set(button, "m_purchasableIconImage", Host.Build.Child("Icon", go.transform).AddComponent<Image>());
            Host.Build.Set(button, "m_purchasableRewardedAdImage", Host.Build.Label("Video", go.transform, "missions/video").gameObject);
            Host.Build.Set(button, "m_lockedImage", Host.Build.Label("Locked", go.transform, "missions/locked_badge").gameObject);
            Host.Build.Set(button, "m_backgroundEnabledImage", Host.Build.Child("Background", go.transform));
            Host.Build.Set(button, "m_backgroundDisabledImage", Host.Build.Child("BackgroundDisabled", go.transform));
            Host.Build.Set(button, "m_newIcon", Host.Build.Label("New", go.transform, "hud/new").gameObject);
            Host.Build.Set(button, "m_unlockVideoMessageBox", MessageBox("UnlockVideoBox", go.transform, "missions/unlock_video", -1,
                Tuple.Create<string, UnityAction>("missions/watch_video", null)));
            Host.Build.Set(button, "m_unavailableMessageBox", OkBox("UnavailableBox", go.transform, "missions/unavailable"));
            return button;
        }

        // A panel that unlocks something for coins or a video: its title, price, the balance
        // (a click on it opens the store), the two buy buttons, and what a challenge rewards.
        public static GameObject PurchasePanel<T>(string name) where T : BasePurchasePanel
        {
            T panel = Host.Build.Panel<T>(name, null);
            FullScreen(panel.gameObject, 20);
            Host.Build.Set(panel, "m_titleText", Host.Build.Label("Title", panel.transform, null));
            Host.Build.Set(panel, "m_priceText", Host.Build.Label("Price", panel.transform, null));
            Button balance = MenuButton("Balance", panel.transform, null, panel.OnAddCoins);
            Host.Build.Set(panel, "m_currentCoinsBalance", Host.Build.Label("Coins", balance.transform, null));
            GameObject buy = Host.Build.Child("BuyWithCoins", panel.transform);
            Host.Build.Set(panel, "m_buyParent", buy);
            Host.Build.Set(panel, "m_buyButton", MenuButton("Buy", buy.transform, "purchase/buy", null));
            GameObject video = Host.Build.Child("BuyWithVideo", panel.transform);
            Host.Build.Set(panel, "m_buyWithAdParent", video);
            Host.Build.Set(panel, "m_buyWithAdButton", MenuButton("WatchVideo", video.transform, "missions/watch_video", null));
            Host.Build.Set(panel, "m_backButton", MenuButton("Back", panel.transform, "menu/back", panel.ClosePanel));
            if (panel is PurchaseChallengePanel)
            {
                Host.Build.Set(panel, "m_challengeScreenshot", Host.Build.Child("Screenshot", panel.transform).AddComponent<Image>());
                Host.Build.Label("RewardTitle", panel.transform, "purchase/reward");
                Host.Build.Set(panel, "m_rewardCoinsAmount", Host.Build.Label("RewardCoins", panel.transform, null));
                Host.Build.Set(panel, "m_unlockableRewardParent", Host.Build.Child("Rewards", panel.transform).transform);
                GameObject reward = Host.Build.Prefab("UnlockableReward");
                reward.AddComponent<RectTransform>();
                UnlockableRewardWidget widget = reward.AddComponent<UnlockableRewardWidget>();
                Host.Build.Set(widget, "m_unlockableName", Host.Build.Label("Name", reward.transform, null));
                Host.Build.Set(widget, "m_unlockableImage", Host.Build.Child("Picture", reward.transform).AddComponent<Image>());
                Host.Build.Set(panel, "m_unlockableRewardPrefab", widget);
            }
            else
            {
                Host.Build.Set(panel, "m_scenarioIconImage", Host.Build.Child("Icon", panel.transform).AddComponent<Image>());
                Host.Build.Set(panel, "m_scenarioFlagImage", Host.Build.Child("Flag", panel.transform).AddComponent<Image>());
            }
            return panel.gameObject;
        }

        // The mission's end: the coins counted into the balance, the unlocked features, and Next,
        // Menu and Share. Its animator plays the opening of what was won (counting the coins) and
        // the closing, each telling the panel when it ends.
        static GameObject MissionFinishPanel()
        {
            MissionFinishPanel panel = Host.Build.Panel<MissionFinishPanel>("MissionFinishPanel", null);
            FullScreen(panel.gameObject, 20);
            Host.Build.Label("Title", panel.transform, "finish/title");
            Host.Build.Set(panel, "m_coinsCounter", Host.Build.Label("Coins", panel.transform, null));
            Host.Build.Set(panel, "m_canvasGroup", panel.gameObject.AddComponent<CanvasGroup>());
            GameObject unlocked = Host.Build.Child("Unlocked", panel.transform);
            MissionFinishUnlockable unlockable = unlocked.AddComponent<MissionFinishUnlockable>();
            unlockable.m_name = Host.Build.Label("Name", unlocked.transform, null);
            unlockable.m_image = Host.Build.Child("Picture", unlocked.transform).AddComponent<Image>();
            Host.Build.Set(panel, "m_unlockableUI", unlocked);
            Host.Build.Set(panel, "m_nextMissionButton", MenuButton("Next", panel.transform, "finish/next", panel.GoToNextMission));
            MenuButton("Menu", panel.transform, "finish/menu", panel.GoToMainMenu);
            MenuButton("Share", panel.transform, "screenshot/share", panel.Share);

            Animator animator = panel.gameObject.AddComponent<Animator>();
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            Host.Build.Set(panel, "m_myAnimator", animator);
            Type clipSet = typeof(MissionFinishPanel).GetNestedType("AnimationClipSet", System.Reflection.BindingFlags.NonPublic);
            foreach (string phase in new[] { "Open", "Close" })
            {
                object clips = Activator.CreateInstance(clipSet);
                foreach (string reward in new[] { "NoRewards", "Coins", "Unlockables" })
                {
                    AnimationClip clip = Host.Build.Clip("Finish" + phase + reward, phase == "Open" ? 1f : 0.5f);
                    clip.events = (phase == "Open" ? new[] { "StartCoinsCount", "AnimationFinished" } : new[] { "AnimationFinished" })
                        .Select(e => new AnimationEvent { functionName = e, time = clip.length }).ToArray();
                    animator.StandInAddState(clip.name, clip);
                    Host.Build.Set(clips, "m_" + char.ToLowerInvariant(reward[0]) + reward.Substring(1), clip);
                }
                Host.Build.Set(panel, phase == "Open" ? "m_openAnimations" : "m_closeAnimations", clips);
            }
            return panel.gameObject;
        }
    }
}
