// The level's HUD, as the level's scripts look it up: the menu manager with its counters, the
// build toggle and toolbar with one tool button per block type of the level, the tooltip, the
// main buttons, the goals container with its banners, the advisor, the alert buttons, the
// milestone celebration, the mission finish, the start screen (Boosters.cs), the power-up bar and
// the pause menu (Powerups.cs). UI
// objects sit at screen pixels (the canvas covers the screen), so the host's touches find them.
using System;
using Balancity;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the HUD under one root with a Canvas. The manager is created first because the
        /// pause button, the alerts, the credits and share buttons and the start screen all bind
        /// its methods or fill its fields.
        /// </summary>
        static GameObject Hud(LevelConfig config)
        {
            GameObject root = Host.Build.Inactive("Hud");
            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            HudMenuManager manager = root.AddComponent<HudMenuManager>();
            manager.m_bipSound = Host.Build.Sound("Bip");

            manager.m_powerupButtons = Host.Build.Child("PowerupButtons", root.transform);
            manager.m_purchasePowerupPanelPrefab = PurchasePowerupPanel();
            manager.m_pauseMenuPanelPrefab = PauseMenuPanel();
            // Pause sits at the top left, at (80, 1850).
            Host.Build.Button("Pause", root.transform, null, manager.ShowPauseMenu).transform.position = new Vector3(80f, 1850f, 0f);
            manager.m_dooberCanvas = Host.Build.Child("DooberCanvas", root.transform);
            manager.m_scrollHelper = Host.Build.Child("ScrollHelper", root.transform);
            // The alert index only sets each button's place in the column, from index 0 for fire
            // to index 3 for riot.
            manager.m_alertFire = Alert("AlertFire", root.transform, 0, manager.OnClickAlertFire);
            manager.m_alertCrime = Alert("AlertCrime", root.transform, 1, manager.OnClickAlertCrime);
            manager.m_alertHealth = Alert("AlertHealth", root.transform, 2, manager.OnClickAlertHealth);
            manager.m_alertRiot = Alert("AlertRiot", root.transform, 3, manager.OnClickAlertRiot);

            // The coins counter opens the store; the share button takes the city's picture.
            GameObject credits = UIObject("Credits", root.transform, new Vector2(900f, 1850f));
            credits.AddComponent<Image>();
            credits.AddComponent<Button>().onClick.AddListener(manager.OnAddCoins);
            manager.m_creditsInfo = credits;
            GameObject share = UIObject("Share", root.transform, new Vector2(1000f, 1720f));
            share.AddComponent<Image>();
            share.AddComponent<Button>().onClick.AddListener(manager.SharePicture);
            // The credits label is a child of the credits button, so it moves and hides with it.
            manager.m_hudCreditsText = Host.Build.Label("CreditsText", credits.transform, "hud/credits");

            // The info panel reuses the manager's bip clip, so m_bipSound must be set before this
            // call.
            HudInfo(root.transform, manager.m_bipSound);
            // The level's config is used only here, to choose which tool buttons the toolbar gets.
            BuildButtons(root.transform, config);
            MainButtons(root.transform);
            manager.m_hudGoalsContainer = GoalsContainer(root.transform);
            manager.m_milestoneCelebrationPrefab = MilestoneCelebration();
            manager.m_missionFinishPrefab = MissionFinishPanel();
            // StartScreen fills the manager's m_startScreen and its two panel prefabs itself, so
            // it needs the manager passed in already built.
            StartScreen(root.transform, manager);
            Advisor(root.transform);
            return root;
        }

        // A UI object at a screen position, of a size in pixels.
        static GameObject UIObject(string name, Transform parent, Vector2 position, float width = 100f, float height = 100f)
        {
            // The rect's world position is set rather than its anchored position, and the size
            // goes to sizeDelta. Width and height default to 100.
            GameObject go = Host.Build.Child(name, parent);
            RectTransform rect = go.AddComponent<RectTransform>();
            rect.position = position;
            rect.sizeDelta = new Vector2(width, height);
            return go;
        }

        // An incident's alert, in a column down the right edge.
        static GameObject Alert(string name, Transform parent, int index, UnityEngine.Events.UnityAction onClick)
        {
            Button button = Host.Build.Button(name, parent, null, onClick);
            // Index 0 sits at y 1600 and index 3 at 1600 − 360 = 1240, all at x 1000. Every alert
            // starts hidden.
            button.transform.position = new Vector3(1000f, 1600f - 120f * index, 0f);
            button.gameObject.SetActive(false);
            return button.gameObject;
        }

        static void HudInfo(Transform parent, AudioClip bip)
        {
            GameObject go = UIObject("HudInfo", parent, new Vector2(300f, 1850f), 600f, 100f);
            HudInfo info = go.AddComponent<HudInfo>();
            info.m_bipSound = bip;
            info.m_populationText = Host.Build.Label("Population", go.transform, "hud/population");
            info.m_maxHeightText = Host.Build.Label("Height", go.transform, "hud/height");
            info.m_approvalRatingText = Host.Build.Label("Approval", go.transform, "hud/approval");
            info.m_coinImage = UIObject("CoinIcon", go.transform, new Vector2(850f, 1850f), 60f, 60f).AddComponent<Image>();
            info.m_approvalRatingImage = UIObject("ApprovalIcon", go.transform, new Vector2(500f, 1850f), 60f, 60f).AddComponent<Image>();
            info.m_populationBar = UIObject("PopulationBar", go.transform, new Vector2(150f, 1800f), 200f, 20f).AddComponent<ProgressBar>();
            info.m_approvalRatingBar = UIObject("ApprovalBar", go.transform, new Vector2(450f, 1800f), 200f, 20f).AddComponent<ProgressBar>();
        }

        // The build toggle at the bottom right, the toolbar above the bottom edge with the
        // demolish tool and one tool button per block type, the tooltip and the disaster bar.
        static void BuildButtons(Transform parent, LevelConfig config)
        {
            GameObject go = UIObject("BuildButtons", parent, new Vector2(540f, 200f), 1080f, 400f);
            HudBuildButtons buttons = go.AddComponent<HudBuildButtons>();

            GameObject toolbar = Host.Build.Child("Toolbar", go.transform);
            GameObject panel = UIObject("ToolbarPanel", toolbar.transform, new Vector2(540f, 310f), 1080f, 240f);
            // The "new" badge is a standalone prefab passed to the buttons by name, with a label
            // keyed hud/new.
            GameObject highlight = Host.Build.Prefab("NewBadge");
            highlight.AddComponent<RectTransform>();
            Host.Build.Label("Label", highlight.transform, "hud/new");
            Host.Build.Set(buttons, "m_buttonNewHighlight", highlight);

            // One counter runs across all the tool buttons, so Demolish takes place 0 and the
            // block types follow from 1.
            int index = 0;
            ToolButton(panel.transform, "Demolish", HudBuildButtons.ToolMode.DestroyBlock, BlockType.Basic, ref index);
            // Enum.GetValues returns values in ascending order, so the tools follow the enum's
            // order. A type from Basic up to but not including Max is kept when the level has a
            // setup for it, and SpecialBuilding is always kept.
            foreach (BlockType type in Enum.GetValues(typeof(BlockType)))
            {
                if (type >= BlockType.Basic && type < BlockType.Max && (type == BlockType.SpecialBuilding || config.m_blocksSetup.GetBlockTypeSetup(type) != null))
                {
                    ToolButton(panel.transform, type.ToString(), HudBuildButtons.ToolMode.BuildBlock, type, ref index);
                }
            }

            // The toggle's click calls ToggleBuildButtons, and the HudBuildToggle on the same
            // object also gets the buttons.
            Button toggle = Host.Build.Button("Build", go.transform, null, buttons.ToggleBuildButtons);
            toggle.transform.position = new Vector3(980f, 100f, 0f);
            toggle.gameObject.AddComponent<HudBuildToggle>().m_hudBuildButtons = buttons;
            Host.Build.Set(buttons, "m_buildButton", toggle);
            Host.Build.Set(buttons, "m_buildButtonImage", toggle.GetComponent<Image>());
            Host.Build.Set(buttons, "m_buildButtonsToolbar", toolbar);
            Host.Build.Set(buttons, "m_buildPanelArrow", Host.Build.Child("Arrow", go.transform));
            Host.Build.Set(buttons, "m_drillingBlockSound", Host.Build.Sound("Drill"));
            Host.Build.Set(buttons, "m_buildDeniedPrefab", Blocks.Marker("BuildDenied"));
            Host.Build.Set(buttons, "m_buildAreaPrefab", Blocks.Marker("BuildArea"));
            // The blocks mask has only BlocksLayer set. The chopper and airplane masks both use
            // the tap actors' layer, where Disasters.cs puts its targets.
            Host.Build.Set(buttons, "m_blocksLayerMask", new LayerMask { value = 1 << BlocksLayer });
            Host.Build.Set(buttons, "m_chopperTargetLayerMask", new LayerMask { value = 1 << TapActorsLayer });
            Host.Build.Set(buttons, "m_airplaneTargetLayerMask", new LayerMask { value = 1 << TapActorsLayer });
            Host.Build.Set(buttons, "m_tooltipAppearTime", 0.5f);
            Host.Build.Set(buttons, "m_tooltip", Tooltip(go.transform));

            Host.Build.Set(buttons, "m_disasterButtons", DisasterBar(go.transform));
        }

        // The disasters button at the bottom left, opening the bar of the disasters it provokes to
        // its right; a long press on either tells what it does.
        static HudDisasterControllerButton DisasterBar(Transform parent)
        {
            // The button starts with no listener, because the controller is a component on the
            // button's own object. It is added first and then bound.
            Button toggle = Host.Build.Button("Disasters", parent, null, null);
            toggle.transform.position = new Vector3(100f, 100f, 0f);
            HudDisasterControllerButton controller = toggle.gameObject.AddComponent<HudDisasterControllerButton>();
            toggle.onClick.AddListener(controller.ToggleDisasterButtons);
            LongPress(toggle.gameObject, controller);
            GameObject bar = Host.Build.Child("DisasterBar", toggle.transform);
            Host.Build.Set(controller, "m_container", bar);
            // DisasterType is a non-public nested enum of HudDisasterButton, found by reflection.
            // Each name below must be one of its members or Enum.Parse throws, and a missing
            // nested type also makes Enum.Parse throw.
            System.Type disasterType = typeof(HudDisasterButton).GetNestedType("DisasterType", System.Reflection.BindingFlags.NonPublic);
            string[] disasters = { "Fire", "Earthquake", "Robbery", "Riot", "Meteorite" };
            for (int i = 0; i < disasters.Length; i++)
            {
                // x = 220 + 120·i puts Fire at 220 and Meteorite at 700, all at y 100, to the
                // right of the toggle at x 100.
                GameObject go = UIObject(disasters[i], bar.transform, new Vector2(220f + 120f * i, 100f), 110f, 110f);
                go.AddComponent<Image>();
                Button button = go.AddComponent<Button>();
                HudDisasterButton disaster = go.AddComponent<HudDisasterButton>();
                Host.Build.Set(disaster, "m_disasterType", Enum.Parse(disasterType, disasters[i]));
                button.onClick.AddListener(disaster.OnDissasterButtonPressed);
                LongPress(go, disaster);
                // The label key is built from the name, for example
                // "disasters_Earthquake_tooltip_title".
                Host.Build.Label("Label", go.transform, "disasters_" + disasters[i] + "_tooltip_title");
            }
            return controller;
        }

        // Pressing, releasing and sliding off reach a HUD button as the inspector's pointer
        // events do.
        static void LongPress(GameObject go, HudButton button)
        {
            // Each of the four event lists gets one listener. The shared HudButton type lets tool,
            // disaster and controller buttons all use this helper.
            PointerEvents events = go.AddComponent<PointerEvents>();
            events.m_down.AddListener(button.PointerDownButton);
            events.m_up.AddListener(button.PointerUpButton);
            events.m_enter.AddListener(button.PointerEnterButton);
            events.m_exit.AddListener(button.PointerExitButton);
        }

        // A tool button, nine to a row from the toolbar's bottom row up: a click selects its tool.
        static void ToolButton(Transform panel, string name, HudBuildButtons.ToolMode mode, BlockType type, ref int index)
        {
            // The column is index % 9 and the row index / 9. Index 0 sits at (80, 250), index 8 at
            // (1040, 250) and index 9 at (80, 370).
            GameObject go = UIObject(name, panel, new Vector2(80f + 120f * (index % 9), 250f + 120f * (index / 9)), 110f, 110f);
            index++;
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            HudToolButton tool = go.AddComponent<HudToolButton>();
            Host.Build.Set(tool, "m_toolMode", mode);
            Host.Build.Set(tool, "m_blockType", type);
            // Only build tools may highlight, so Demolish never gets the "new" badge.
            Host.Build.Set(tool, "m_canHightlight", mode == HudBuildButtons.ToolMode.BuildBlock);
            button.onClick.AddListener(tool.Select);
            LongPress(go, tool);
            // The keys are "hud/demolish", "block_SpecialBuilding_Name", or "block_" + type +
            // "_0", which gives "block_Office_0" for an office.
            Host.Build.Label("Label", go.transform, mode == HudBuildButtons.ToolMode.DestroyBlock ? "hud/demolish"
                : type == BlockType.SpecialBuilding ? "block_SpecialBuilding_Name" : "block_" + type + "_0");
        }

        static HudToolButtonTooltip Tooltip(Transform parent)
        {
            // The tooltip starts hidden. Its container has the same rect, with the arrow 100 below
            // at y 450.
            GameObject go = UIObject("Tooltip", parent, new Vector2(540f, 550f), 600f, 200f);
            go.SetActive(false);
            HudToolButtonTooltip tooltip = go.AddComponent<HudToolButtonTooltip>();
            GameObject container = UIObject("Container", go.transform, new Vector2(540f, 550f), 600f, 200f);
            Host.Build.Set(tooltip, "m_container", container.GetComponent<RectTransform>());
            Host.Build.Set(tooltip, "m_arrowTransform", UIObject("Arrow", container.transform, new Vector2(540f, 450f), 20f, 20f).GetComponent<RectTransform>());
            Host.Build.Set(tooltip, "m_blockName", Host.Build.Label("Name", container.transform, null));
            Host.Build.Set(tooltip, "m_blockDescription", Host.Build.Label("Description", container.transform, null));
            // The scale curve goes from 0 to 1 over the first 0.2.
            Host.Build.Set(tooltip, "m_tooltipAnimationScale", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f)));
            return tooltip;
        }

        static void MainButtons(Transform parent)
        {
            GameObject go = UIObject("MainButtons", parent, new Vector2(100f, 1700f));
            HudMainButtons buttons = go.AddComponent<HudMainButtons>();
            buttons.m_cheatsButton = Host.Build.Child("Cheats", go.transform);
            buttons.m_fpsTexts = Host.Build.Label("Fps", go.transform, null);
        }

        // The goals tab on the left with the banner template that the container copies into its
        // three slots.
        static HudGoalsContainer GoalsContainer(Transform parent)
        {
            GameObject go = UIObject("Goals", parent, new Vector2(200f, 1500f), 400f, 300f);
            HudGoalsContainer container = go.AddComponent<HudGoalsContainer>();
            container.m_canvasGroup = go.AddComponent<CanvasGroup>();
            container.m_title = Host.Build.Label("Title", go.transform, "hud/goals").gameObject;
            Button open = Host.Build.Button("OpenGoals", go.transform, null, container.OnTapOpenButton);
            container.m_openButton = open.gameObject;
            container.m_openButtonImage = open.GetComponent<Image>();
            container.m_goalContainer = Host.Build.Child("Banners", go.transform).transform;
            container.m_curveBounceOpen = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            // The banner template is built under the container's own object.
            container.m_goalDescriptionTemplate = GoalBanner(go.transform);
            return container;
        }

        static HudGoalDescription GoalBanner(Transform parent)
        {
            GameObject go = UIObject("GoalBanner", parent, new Vector2(200f, 1450f), 400f, 40f);
            HudGoalDescription banner = go.AddComponent<HudGoalDescription>();
            banner.m_descriptionText = Host.Build.Label("Description", go.transform, null);
            banner.m_progressText = Host.Build.Label("Progress", go.transform, null);
            banner.m_check = Host.Build.Child("Check", go.transform).AddComponent<Image>();
            banner.m_reward = Host.Build.Label("Reward", go.transform, "hud/goal_reward").gameObject;
            banner.m_sucessSound = Host.Build.Child("SuccessSound", go.transform);
            banner.m_background = Host.Build.Child("Background", go.transform);
            banner.m_completeBackground = Host.Build.Child("CompleteBackground", go.transform);
            // The open button gets no click listener here.
            Button open = Host.Build.Button("OpenGoal", go.transform, null, null);
            banner.m_openButton = open.gameObject;
            banner.m_openButtonImage = open.GetComponent<Image>();
            banner.m_getRewardVFXPrefab = Host.Build.Prefab("RewardVFX");
            banner.m_filterIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            banner.m_filterOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            // The Animation must exist before the first BannerClip call, because each clip is
            // registered on it.
            banner.m_animation = go.AddComponent<Animation>();
            banner.m_clipShowAtStart = BannerClip(banner, "GoalShowAtStart", null);
            banner.m_clipShowAtProgress = BannerClip(banner, "GoalShowAtProgress", null);
            banner.m_clipHideAtStart = BannerClip(banner, "GoalHideAtStart", null);
            banner.m_clipHideAtProgress = BannerClip(banner, "GoalHideAtProgress", null);
            banner.m_clipAchieved = BannerClip(banner, "GoalAchieved", null);
            banner.m_clipHideAchieved = BannerClip(banner, "GoalHideAchieved", null);
            banner.m_clipAchievedTally = BannerClip(banner, "GoalAchievedTally", null);
            // Only these two clips report their end to the banner. The other seven carry no event.
            banner.m_clipCompleteCheckpoint = BannerClip(banner, "GoalCompleteCheckpoint", "OnClipEndShowCheckpoint");
            banner.m_clipShowReward = BannerClip(banner, "GoalShowReward", "OnClipEndShowReward");
            return banner;
        }

        // A banner clip, with the event its end sends to the banner, as the animation holds it.
        static AnimationClip BannerClip(HudGoalDescription banner, string name, string endEvent)
        {
            // Banner clips last 0.5, and an end event, when one is given, fires at 0.5. Each clip
            // is added under the name passed in.
            AnimationClip clip = Host.Build.Clip(name, 0.5f);
            if (endEvent != null)
            {
                clip.events = new[] { new AnimationEvent { functionName = endEvent, time = 0.5f } };
            }
            banner.m_animation.AddClip(clip, name);
            return clip;
        }

        static void Advisor(Transform parent)
        {
            GameObject go = UIObject("Advisor", parent, new Vector2(540f, 1200f), 1000f, 300f);
            Advisor advisor = go.AddComponent<Advisor>();
            GameObject panel = UIObject("AdvisorPanel", go.transform, new Vector2(540f, 1200f), 1000f, 300f);
            // The panel starts hidden and holds two text variants, one without an image and one
            // beside the advisor image.
            panel.SetActive(false);
            advisor.m_advisorPanel = panel;
            advisor.m_advisorTextNoImage = Host.Build.Label("AdvisorText", panel.transform, null);
            advisor.m_advisorTextImage = Host.Build.Label("AdvisorTextWithImage", panel.transform, null);
            advisor.m_advisorImage = Host.Build.Child("AdvisorImage", panel.transform).AddComponent<Image>();
            advisor.m_textBipSound = Host.Build.Sound("AdvisorBip");
            advisor.m_animationTime = 0.3f;
            advisor.m_advisorAnimation = go.AddComponent<Animation>();
            // The 0.3 clip is both the Animation's default clip and a named clip, "AdvisorOpen".
            // Its length matches m_animationTime.
            advisor.m_advisorAnimation.clip = Host.Build.Clip("AdvisorOpen", 0.3f);
            advisor.m_advisorAnimation.AddClip(advisor.m_advisorAnimation.clip, "AdvisorOpen");
            Button tap = Host.Build.Button("AdvisorTap", panel.transform, null, advisor.OnAdvisorTap);
            // The tap button is stretched to the panel's full 1000 × 300, so a tap anywhere on the
            // panel reaches OnAdvisorTap.
            tap.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 300f);
        }
    
        // The full-screen milestone celebration: the milestone icons, the new height limit and
        // population target rolling up, and Continue. Its animator opens (swapping in the reached
        // milestone's icon, then rolling the numbers), skips to the end on a tap and closes.
        static GameObject MilestoneCelebration()
        {
            MilestoneCelebration panel = Host.Build.Panel<MilestoneCelebration>("MilestoneCelebration", null);
            GameObject go = panel.gameObject;
            FullScreen(go, 10);
            go.AddComponent<CanvasGroup>();
            Host.Build.Label("Title", go.transform, "milestone/title");
            Host.Build.Label("HeightLimitTitle", go.transform, "milestone/height_limit");
            Host.Build.Set(panel, "m_textNewHeightLimit", Host.Build.Label("HeightLimit", go.transform, null));
            Host.Build.Label("NextTargetTitle", go.transform, "milestone/next_target");
            Host.Build.Set(panel, "m_textNextTarget", Host.Build.Label("NextTarget", go.transform, null));
            GameObject icons = Host.Build.Child("Milestones", go.transform);
            Host.Build.Set(panel, "m_imageNewMilestone", Host.Build.Child("NewMilestone", icons.transform).AddComponent<Image>());
            Host.Build.Set(panel, "m_imageLockedMilestone", Host.Build.Child("LockedMilestone", icons.transform).AddComponent<Image>());
            panel.m_currentMilestoneIcon = Host.Build.Child("CurrentMilestone", go.transform).AddComponent<Image>();
            // Continue at (540, 300) calls Finish, and Share at (540, 450) calls panel.Share.
            Button next = Host.Build.Button("Continue", go.transform, "milestone/continue", panel.Finish);
            next.transform.position = new Vector3(540f, 300f, 0f);
            Host.Build.Button("Share", go.transform, "screenshot/share", panel.Share).transform.position = new Vector3(540f, 450f, 0f);

            // The game pauses under a panel: the animator runs in unscaled time.
            Animator animator = go.AddComponent<Animator>();
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            panel.m_myAnimator = animator;
            // The open clip lasts 1. It calls UpdateNewMilestoneImage halfway, at 0.5, then
            // StartNewHeightTargetChange at its end.
            AnimationClip open = Host.Build.Clip("MilestoneOpen", 1f);
            open.events = new[]
            {
                new AnimationEvent { functionName = "UpdateNewMilestoneImage", time = 0.5f },
                new AnimationEvent { functionName = "StartNewHeightTargetChange", time = 1f },
            };
            // The skipped clip has zero length, and its one event runs at time 0, the default. A
            // skip therefore swaps the icon at once, and the skipped clip itself never calls
            // StartNewHeightTargetChange.
            AnimationClip skipped = Host.Build.Clip("MilestoneSkipped", 0f);
            skipped.events = new[] { new AnimationEvent { functionName = "UpdateNewMilestoneImage" } };
            panel.m_openAnimation = open;
            panel.m_idleAnimation = Host.Build.Clip("MilestoneIdle", 1f);
            panel.m_closeAnimation = CloseClip("MilestoneClose");
            panel.m_closeAnimationLastMS = CloseClip("MilestoneCloseLast");
            animator.StandInAddState(open.name, open);
            animator.StandInAddState(skipped.name, skipped);
            // The idle state also carries a CheckForLastMilestone behaviour.
            animator.StandInAddState(panel.m_idleAnimation.name, panel.m_idleAnimation, ScriptableObject.CreateInstance<CheckForLastMilestone>());
            animator.StandInAddState(panel.m_closeAnimation.name, panel.m_closeAnimation);
            animator.StandInAddState(panel.m_closeAnimationLastMS.name, panel.m_closeAnimationLastMS);
            // Both open and skipped lead to idle, the "Skip" trigger leads to skipped, and the
            // animator starts in open.
            animator.StandInAddTransition(open.name, panel.m_idleAnimation.name);
            animator.StandInAddTransition(skipped.name, panel.m_idleAnimation.name);
            animator.StandInAddTrigger("Skip", skipped.name);
            animator.StandInDefaultState = open.name;
            return go;
        }

        /// <summary>
        /// Close clips last 0.5 and send OnEndFinishCloseAnimation at 0.5, their end.
        /// </summary>
        static AnimationClip CloseClip(string name)
        {
            AnimationClip clip = Host.Build.Clip(name, 0.5f);
            clip.events = new[] { new AnimationEvent { functionName = "OnEndFinishCloseAnimation", time = 0.5f } };
            return clip;
        }
    }
}
