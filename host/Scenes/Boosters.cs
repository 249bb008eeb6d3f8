// The boosters: the vault of GlobalConfig with its two boosters, the HUD's start screen (the
// level's goals, the booster slots, the 30-cell collection and Start), the panel that sells one
// more slot, and the main menu's booster menu.
using Balancity;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each id serves as the booster's asset name and its m_boosterId, and it also names the
        /// booster's two icon sprites.
        /// </summary>
        public const string CleanAirBooster = "booster_clean_air", BigHousesBooster = "booster_big_houses";

        // Clean air halves the power plants' pollution; big houses replace the houses by bigger
        // ones.
        public static BoosterVault BoosterVault()
        {
            BoosterVault vault = ScriptableObject.CreateInstance<BoosterVault>();
            BoosterPolutionFactor cleanAir = Booster<BoosterPolutionFactor>(CleanAirBooster);
            cleanAir.m_polutionFactor = 0.5f;
            BoosterOverrideBlock bigHouses = Booster<BoosterOverrideBlock>(BigHousesBooster);
            bigHouses.m_blockType = BlockType.Residential;
            // The big house block comes from Blocks.Block, and the vault then tunes the
            // Residential component on the block it returns.
            bigHouses.m_prefab = Blocks.Block<Residential>("BigHouse", 1f);
            Residential house = bigHouses.m_prefab.GetComponent<Residential>();
            // The big house uses 1 power and 1 work. Its default population is 15 and its happy
            // population 18, and both population fields are set by name.
            house.m_powerConsumption = house.m_workConsumption = 1;
            Host.Build.Set(house, "m_defaultPopulation", 15);
            Host.Build.Set(house, "m_happyPopulation", 18);
            // The array's order matters: Goals in Configs rewards m_boosts[0], which is clean air.
            vault.m_boosts = new BoosterBase[] { cleanAir, bigHouses };
            // The limit follows the array's length, 2 here, so adding a booster to the array
            // raises the limit with it.
            vault.m_maxBoosts = vault.m_boosts.Length;
            return vault;
        }

        /// <summary>
        /// One helper for both booster kinds. The normal and selected icons get names from the id,
        /// for example "booster_big_houses" and "booster_big_houses_selected".
        /// </summary>
        static T Booster<T>(string id) where T : BoosterBase
        {
            T booster = ScriptableObject.CreateInstance<T>();
            booster.name = booster.m_boosterId = id;
            booster.m_icon = Host.Build.Sprite(0.5f, 0.5f);
            booster.m_icon.name = id;
            booster.m_selectedIcon = Host.Build.Sprite(0.5f, 0.5f);
            booster.m_selectedIcon.name = id + "_selected";
            return booster;
        }

        // The start screen over the HUD, hidden until the level opens it, with its panel, and the
        // panel that sells a slot.
        static void StartScreen(Transform hud, HudMenuManager manager)
        {
            // A full 1080 × 1920 object centred on the screen. It starts inactive, and its own
            // canvas gives it sorting order 50.
            GameObject go = UIObject("StartScreen", hud, new Vector2(540f, 960f), 1080f, 1920f);
            go.SetActive(false);
            go.AddComponent<Canvas>().sortingOrder = 50;
            StartScreen screen = go.AddComponent<StartScreen>();
            screen.m_background = Host.Build.Child("Background", go.transform);
            // The background image sits on the root object itself, while m_background is a
            // separate child object.
            screen.m_backgroundImage = go.AddComponent<Image>();
            screen.m_goalsTitle = Host.Build.Label("GoalsTitle", go.transform, "startscreen/goals").gameObject;
            // Three goal rows, matching m_maxGoals of 3 in Configs. Each row gets a GoalText label
            // passed no key.
            screen.m_goals = new GameObject[3];
            screen.m_goalTexts = new Text[3];
            for (int i = 0; i < 3; i++)
            {
                screen.m_goals[i] = Host.Build.Child("Goal" + i, go.transform);
                screen.m_goalTexts[i] = Host.Build.Label("GoalText", screen.m_goals[i].transform, null);
            }

            screen.m_selectedBoostersGroup = UIObject("Slots", go.transform, new Vector2(540f, 1100f), 1080f, 120f);
            screen.m_boosterSlotTemplate = UIObject("BoosterSlot", screen.m_selectedBoostersGroup.transform, new Vector2(540f, 1100f), 110f, 110f);
            screen.m_boosterSlotTemplate.AddComponent<Image>().sprite = Host.Build.Sprite();
            screen.m_boosterSlotTemplate.GetComponent<Image>().sprite.name = "booster_slot";
            // The slot has three marks: slot locked, booster locked and the unlock button. The
            // loop below hides all three, and they reach the slot by field name.
            BoosterSlot slot = screen.m_boosterSlotTemplate.AddComponent<BoosterSlot>();
            GameObject slotLocked = Host.Build.Label("SlotLocked", slot.transform, "startscreen/slot_locked").gameObject;
            GameObject boosterLocked = Host.Build.Label("BoosterLocked", slot.transform, "startscreen/booster_locked").gameObject;
            // The manager is passed in already built, so its ShowPurchaseBoosterSlotDialog method
            // can be bound as the unlock button's listener here.
            GameObject unlock = Host.Build.Button("UnlockSlot", slot.transform, "startscreen/unlock_slot", manager.ShowPurchaseBoosterSlotDialog).gameObject;
            foreach (GameObject mark in new[] { slotLocked, boosterLocked, unlock })
            {
                mark.SetActive(false);
            }
            Host.Build.Set(slot, "m_slotLockLogo", slotLocked);
            Host.Build.Set(slot, "m_boosterLockLogo", boosterLocked);
            Host.Build.Set(slot, "m_unlockButton", unlock);
            // The booster icon template lives under Icons, which carries a CanvasGroup, not under
            // the Slots group.
            GameObject icons = Host.Build.Child("Icons", go.transform);
            icons.AddComponent<CanvasGroup>();
            screen.m_boosterIconTemplate = UIObject("BoosterIcon", icons.transform, new Vector2(540f, 1100f), 100f, 100f);
            screen.m_boosterIconTemplate.AddComponent<Image>();
            screen.m_boosterIconTemplate.AddComponent<BoosterIcon>();
            screen.m_collection = Host.Build.Child("Collection", go.transform);
            screen.m_collectionGrid = UIObject("CollectionGrid", screen.m_collection.transform, new Vector2(540f, 600f), 1080f, 600f);
            screen.m_emptySlot = Host.Build.Sprite();
            screen.m_lockedSlot = Host.Build.Sprite();
            // Start sits at (540, 300) and calls OnPressStart. Collection sits at (540, 450) and
            // calls OpenCollectionDialog.
            screen.m_playButton = Host.Build.Button("Start", go.transform, "startscreen/start", screen.OnPressStart).gameObject;
            screen.m_playButton.transform.position = new Vector3(540f, 300f, 0f);
            Host.Build.Button("Collection", go.transform, "startscreen/collection", screen.OpenCollectionDialog).transform.position = new Vector3(540f, 450f, 0f);

            // Its animator opens it, opens the collection and closes it, telling the screen when
            // each ends.
            screen.m_myAnimations = go.AddComponent<Animation>();
            Animator animator = go.AddComponent<Animator>();
            // In unscaled time the animator ignores Time.timeScale, so the screen's clips still
            // play when the game's time scale is changed.
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            screen.m_myAnimator = animator;
            screen.m_clipOpen = ScreenClip(animator, "StartScreenOpen");
            screen.m_clipCloseAll = ScreenClip(animator, "StartScreenClose");
            screen.m_clipOpenCollection = ScreenClip(animator, "StartScreenOpenCollection");
            screen.m_clipCloseFromCollection = ScreenClip(animator, "StartScreenCloseFromCollection");
            // The manager gets the screen only after all four clips are in place.
            manager.m_startScreen = screen;

            // Panels built with a null parent are kept out of the HUD tree and handed to the
            // manager as prefabs.
            manager.m_startScreenPanelPrefab = Host.Build.Panel<StartScreenPanel>("StartScreenPanel", null).gameObject;

            // The slot purchase panel has a title, a description and a cost label passed no key.
            // Buy calls purchase.Buy, and Close calls purchase.Close and is also stored as the
            // panel's m_backButton.
            PurchaseBoosterSlot purchase = Host.Build.Panel<PurchaseBoosterSlot>("PurchaseBoosterSlot", null);
            FullScreen(purchase.gameObject, 60);
            purchase.m_objectTitle = Host.Build.Label("Title", purchase.transform, "startscreen/buy_slot").gameObject;
            purchase.m_objectDescription = Host.Build.Label("Description", purchase.transform, "startscreen/buy_slot_description").gameObject;
            purchase.m_objectCosts = Host.Build.Label("Cost", purchase.transform, null).gameObject;
            Host.Build.Button("Buy", purchase.transform, "purchase/buy", purchase.Buy);
            Host.Build.Set(purchase, "m_backButton", Host.Build.Button("Close", purchase.transform, "menu/back", purchase.Close));
            manager.m_purchaseBoosterSlotPrefab = purchase.gameObject;
        }

        /// <summary>
        /// Every screen clip lasts 0.3 and sends OnFinishAnimation at 0.3, its end. It is added to
        /// the animator as a state named after the clip, such as "StartScreenOpen".
        /// </summary>
        static AnimationClip ScreenClip(Animator animator, string name)
        {
            AnimationClip clip = Host.Build.Clip(name, 0.3f);
            clip.events = new[] { new AnimationEvent { functionName = "OnFinishAnimation", time = 0.3f } };
            animator.StandInAddState(name, clip);
            return clip;
        }

        // The booster menu: the eight slots of the loadout over the collection; a booster tapped
        // shows its change button, which sets it into a slot tapped next or takes it out; Cancel,
        // beside the instruction, gives up the choice.
        static BoosterMenuPanel BoosterMenu(Transform parent)
        {
            BoosterMenuPanel panel = Host.Build.Panel<BoosterMenuPanel>("BoosterMenuPanel", parent);
            // Back is built by MenuButton and closes the panel through ClosePanel.
            Host.Build.Set(panel, "m_backButton", MenuButton("Back", panel.transform, "menu/back", panel.ClosePanel));
            // The loadout's slots lay out through a grid on Selection. The collection scrolls
            // through a ScrollRect on Catalogue, whose Content child carries its own grid.
            panel.m_selectionGrid = Host.Build.Child("Selection", panel.transform).AddComponent<GridLayoutGroup>();
            GameObject catalogue = Host.Build.Child("Catalogue", panel.transform);
            panel.m_catalogueScrollRect = catalogue.AddComponent<ScrollRect>();
            panel.m_catalogueContent = Host.Build.Child("Content", catalogue.transform);
            panel.m_catalogueContent.AddComponent<RectTransform>();
            panel.m_catalogueGrid = panel.m_catalogueContent.AddComponent<GridLayoutGroup>();
            panel.m_instruction = Host.Build.Label("Instruction", panel.transform, "boosters/choose_slot").gameObject;
            // Cancel is a child of the instruction, so hiding the instruction on the next line
            // hides Cancel with it.
            Host.Build.Button("Cancel", panel.m_instruction.transform, "boosters/cancel", panel.CancelSelection);
            panel.m_instruction.SetActive(false);
            panel.m_exchange = Host.Build.Child("Exchange", panel.transform);
            panel.m_lockedItemSprite = Host.Build.Sprite();
            // The locked-item sprite is named "booster_empty".
            panel.m_lockedItemSprite.name = "booster_empty";

            // The widget is a standalone prefab, and its BoosterButton keeps a reference back to
            // this panel.
            GameObject widget = Host.Build.Prefab("BoosterButton");
            widget.AddComponent<RectTransform>();
            BoosterButton button = widget.AddComponent<BoosterButton>();
            button.m_panel = panel;
            // The tap button's Image doubles as the booster image. Info and Change sit under
            // Buttons, and each has its own label child.
            Button tap = Host.Build.Button("Booster", widget.transform, null, button.OnTap);
            button.m_boosterImage = tap.GetComponent<Image>();
            button.m_background = Host.Build.Child("Background", widget.transform);
            button.m_highlight = Host.Build.Child("Highlight", widget.transform);
            button.m_buttons = Host.Build.Child("Buttons", widget.transform);
            button.m_infoButton = Host.Build.Button("Info", button.m_buttons.transform, "boosters/info", button.OnInfo).gameObject;
            button.m_infoText = Host.Build.Label("InfoText", button.m_infoButton.transform, null).gameObject;
            button.m_changeButton = Host.Build.Button("Change", button.m_buttons.transform, null, button.OnTapChange).gameObject;
            button.m_changeText = Host.Build.Label("ChangeText", button.m_changeButton.transform, null).gameObject;
            button.m_canvas = widget.AddComponent<Canvas>();
            button.m_animation = widget.AddComponent<Animation>();
            // Four clips of 0.25, named "BoosterPopIn" and so on, are added to the widget's
            // Animation under those names. Each clip also goes into a field named from the suffix
            // with a lower-case first letter: "PopIn" fills m_popIn and "FadeOut" fills m_fadeOut.
            foreach (string clip in new[] { "PopIn", "PopOut", "FadeIn", "FadeOut" })
            {
                AnimationClip animationClip = Host.Build.Clip("Booster" + clip, 0.25f);
                button.m_animation.AddClip(animationClip, animationClip.name);
                Host.Build.Set(button, "m_" + char.ToLowerInvariant(clip[0]) + clip.Substring(1), animationClip);
                // The pop-out hides what the selection showed: the highlight and the slot's buttons.
                foreach (string path in clip == "PopOut" ? new[] { "Highlight", "Buttons/Info", "Buttons/Change" } : new string[0])
                {
                    // Each curve holds m_IsActive at 0 from time 0. Its path is relative to the
                    // widget root, so the names Highlight, Buttons, Info and Change given above
                    // must stay as they are.
                    animationClip.SetCurve(path, typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, 0f)));
                }
            }
            // One widget serves as the template for both the selection slots and the catalogue's
            // boosters.
            panel.m_selectionWidgetTemplate = panel.m_boostWidgetTemplate = widget;
            return panel;
        }
    }
}
