// The level's power-up bar (slow-down, heavy, move and rewind, each a button with its count) and
// the panel that sells a pack; the pause menu; the game-over sequence with its newspaper, and the
// tally screen it opens.
using System;
using Balancity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The power-up buttons, down the right edge of the screen, as PowerupMgr copies them
        // into the HUD's bar.
        static GameObject[] PowerupButtons()
        {
            // SlowDown takes index 0, the top slot. Powerup places each button by its index, and
            // the returned array keeps the same order.
            PwrpSlowdown slowdown = Powerup<PwrpSlowdown>("SlowDown", 0);
            // Timed with an m_totalLife of 10, the same as Heavy. Each of the two gets a Fill
            // child with an Image, held in m_fill.
            slowdown.m_type = Balancity.Powerup.EPowerupUsageType.Timed;
            slowdown.m_totalLife = 10f;
            slowdown.m_fill = Host.Build.Child("Fill", slowdown.transform);
            slowdown.m_fill.AddComponent<Image>();

            PwrpHeavy heavy = Powerup<PwrpHeavy>("Heavy", 1);
            heavy.m_type = Balancity.Powerup.EPowerupUsageType.Timed;
            heavy.m_totalLife = 10f;
            heavy.m_fill = Host.Build.Child("Fill", heavy.transform);
            heavy.m_fill.AddComponent<Image>();
            // The chain is built as its own prefab, not under the button, and handed to Heavy as
            // m_chainsPrefab. Its sprite's Animator has a Disappear state lasting 0.5.
            GameObject chain = Host.Build.Prefab("Chain");
            PwrpHeavyChain links = chain.AddComponent<PwrpHeavyChain>();
            links.m_vfxObject = Host.Build.Child("ChainVfx", chain.transform);
            links.m_chainSprite = Host.Build.Child("ChainSprite", chain.transform);
            links.m_chainSprite.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(0.2f, 3f);
            links.m_chainSprite.AddComponent<Animator>().StandInAddState("Disappear", Host.Build.Clip("ChainDisappear", 0.5f));
            heavy.m_chainsPrefab = chain;

            // The move power-up's chopper: a claw a finger takes to carry the block it holds.
            PwrpMove move = Powerup<PwrpMove>("Move", 2);
            // The claw is a UI child of the Move button at (1000, 900), 150 by 150, and starts
            // inactive. Its art, animator and three sounds hang under it, so they go inactive with
            // it.
            move.m_cursor = UIObject("Claw", move.transform, new Vector2(1000f, 900f), 150f, 150f);
            move.m_cursor.SetActive(false);
            move.m_cursor.AddComponent<Image>();
            move.m_cursorArt = move.m_cursor.GetComponent<RectTransform>();
            move.m_cursorRelPos = new Vector3(0f, 120f, 0f);
            move.m_cursorStartViewportPos = new Vector3(0.5f, 0.7f, 0f);
            move.m_chopperSpeed = 2000f;
            move.m_cursorClawRef = Host.Build.Child("ClawArt", move.m_cursor.transform);
            Animator claw = move.m_cursorClawRef.AddComponent<Animator>();
            // Open and Close each last 0.2.
            claw.StandInAddState("Open", Host.Build.Clip("ClawOpen", 0.2f));
            claw.StandInAddState("Close", Host.Build.Clip("ClawClose", 0.2f));
            move.m_soundChopperRef = Host.Build.Child("ChopperSound", move.m_cursor.transform).AddComponent<AudioSource>();
            move.m_soundMovingRef = Host.Build.Child("MovingSound", move.m_cursor.transform).AddComponent<AudioSource>();
            move.m_soundOpenHook = Host.Build.Child("HookSound", move.m_cursor.transform).AddComponent<AudioSource>();
            // Pressing the claw calls TouchChopper and releasing it calls UntouchChopper, so the
            // claw is handled apart from the Move button's own click.
            PointerEvents events = move.m_cursor.AddComponent<PointerEvents>();
            events.m_down.AddListener(move.TouchChopper);
            events.m_up.AddListener(move.UntouchChopper);

            // Rewind gets nothing beyond the shared button setup and takes index 3, the lowest
            // slot.
            PwrpRewind rewind = Powerup<PwrpRewind>("Rewind", 3);
            return new[] { slowdown.gameObject, heavy.gameObject, move.gameObject, rewind.gameObject };
        }

        // A power-up's button: its icon, its count (or + to buy) and its glow while it runs.
        static T Powerup<T>(string name, int index) where T : Balancity.Powerup
        {
            // Button, Image and T all sit on this one GameObject, so the click listener, icon,
            // count label and glow belong to the same object.
            GameObject go = Host.Build.Prefab(name);
            RectTransform rect = go.AddComponent<RectTransform>();
            // Buttons stack downward 120 apart from y 980: index 0 is at 980, 1 at 860, 2 at 740
            // and 3 at 620. At 110 high each, that leaves a gap of 10.
            rect.position = new Vector3(1000f, 980f - 120f * index, 0f);
            rect.sizeDelta = new Vector2(110f, 110f);
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            T powerup = go.AddComponent<T>();
            // The click goes straight to the power-up's OnClick.
            button.onClick.AddListener(powerup.OnClick);
            // The button object itself serves as the icon.
            powerup.m_iconObject = go;
            // Count gets no text key, unlike Name below, whose key is powerup/ followed by the
            // name passed in, such as powerup/Heavy.
            powerup.m_labelObject = Host.Build.Label("Count", go.transform, null).gameObject;
            powerup.m_buttonGlow = Host.Build.Child("Glow", go.transform);
            powerup.m_buttonGlow.SetActive(false);
            Host.Build.Label("Name", go.transform, "powerup/" + name);
            return powerup;
        }

        // What a pack of one power-up costs and gives, and the balance.
        static GameObject PurchasePowerupPanel()
        {
            // None of the panel's own text fields get a text key; only Buy and Close carry fixed
            // keys.
            PurchasePowerup panel = Host.Build.Panel<PurchasePowerup>("PurchasePowerup", null);
            FullScreen(panel.gameObject, 60);
            panel.m_objectTitle = Host.Build.Label("Title", panel.transform, null).gameObject;
            panel.m_objectIcon = Host.Build.Child("Icon", panel.transform);
            panel.m_objectIcon.AddComponent<Image>();
            panel.m_objectDescription = Host.Build.Label("Description", panel.transform, null).gameObject;
            panel.m_objectCosts = Host.Build.Label("Cost", panel.transform, null).gameObject;
            panel.m_objectPurchaseAmount = Host.Build.Label("Amount", panel.transform, null).gameObject;
            panel.m_objectBalanceAmount = Host.Build.Label("Balance", panel.transform, null).gameObject;
            Host.Build.Button("Buy", panel.transform, "purchase/buy", panel.Buy);
            // Close calls panel.Close and is also the object stored under m_backButton.
            Host.Build.Set(panel, "m_backButton", Host.Build.Button("Close", panel.transform, "menu/back", panel.Close));
            return panel.gameObject;
        }

        // The pause menu: the settings' switches, Resume, Restart and Main menu, which asks first
        // outside the free build.
        static GameObject PauseMenuPanel()
        {
            PauseMenuPanel panel = Host.Build.Panel<PauseMenuPanel>("PauseMenuPanel", null);
            FullScreen(panel.gameObject, 60);
            Host.Build.Label("Title", panel.transform, "pause/title");
            // Resume calls UnPause and is stored under m_backButton, as Close is on the purchase
            // panel.
            Host.Build.Set(panel, "m_backButton", MenuButton("Resume", panel.transform, "pause/resume", panel.UnPause));
            MenuButton("Restart", panel.transform, "pause/restart", panel.RestartGame);
            // Main menu calls OnMainMenuButton rather than leaving directly, and the panel keeps
            // its object under m_buttonMainMenu.
            Host.Build.Set(panel, "m_buttonMainMenu", MenuButton("MainMenu", panel.transform, "pause/main_menu", panel.OnMainMenuButton).gameObject);
            MenuButton("Music", panel.transform, "settings/music", panel.ToggleMusic);
            MenuButton("Sound", panel.transform, "settings/sound", panel.ToggleSoundFx);
            // The two off markers are separate labels kept under m_musicOffIcon and
            // m_soundOffIcon, apart from the Music and Sound buttons that toggle the settings.
            Host.Build.Set(panel, "m_musicOffIcon", Host.Build.Label("MusicOff", panel.transform, "settings/off").gameObject);
            Host.Build.Set(panel, "m_soundOffIcon", Host.Build.Label("SoundOff", panel.transform, "settings/off").gameObject);
            // The consent box's buttons call CnnsentOrDeclineAds with true for accept and false
            // for decline.
            Host.Build.Set(panel, "m_adsConsentMessageBox", MessageBox("AdsConsentBox", panel.transform, "gdpr/ads_consent_message", 1,
                Tuple.Create<string, UnityAction>("gdpr/accept", () => panel.CnnsentOrDeclineAds(true)),
                Tuple.Create<string, UnityAction>("gdpr/decline", () => panel.CnnsentOrDeclineAds(false))));
            // Leave calls GotoMainMenu, while Stay is passed with a null action.
            MessageBox confirm = MessageBox("LeaveBox", panel.transform, "pause/leave_message", 1,
                Tuple.Create<string, UnityAction>("pause/leave", panel.GotoMainMenu), Tuple.Create<string, UnityAction>("pause/stay", null));
            // m_buttons[1] is the second button passed, Stay, which gets CloseMessageBox here so
            // that choosing it shuts the box.
            Host.Build.Get<MessageBox.Definition>(confirm, "m_buttons").m_buttons[1].m_onClick.AddListener(confirm.CloseMessageBox);
            Host.Build.Set(panel, "m_mainMenuConfirmMessageBox", confirm);
            return panel.gameObject;
        }

        // The city's fall: its panel over the screen, which a tap moves on, and the free build's
        // newspaper with the city's name, population and height.
        static GameObject GameOverSequence()
        {
            GameObject prefab = Host.Build.Prefab("GameOverSequence");
            GameOverSequence sequence = prefab.AddComponent<GameOverSequence>();
            sequence.m_gameOverMusicSpeed = 0.5f;
            sequence.m_gameOverMusicSlowdownTine = 1f;
            // Centred at (540, 960) and sized 1080 by 1920, the panel spans 0 to 1080 across and 0
            // to 1920 up. It starts inactive.
            sequence.m_gameOverPanel = UIObject("GameOverPanel", prefab.transform, new Vector2(540f, 960f), 1080f, 1920f);
            sequence.m_gameOverPanel.SetActive(false);
            // With its own Canvas at sortingOrder 40 and a Button over its whole area, a tap
            // anywhere on the panel calls OnButtonClicked.
            sequence.m_gameOverPanel.AddComponent<Canvas>().sortingOrder = 40;
            sequence.m_gameOverPanel.AddComponent<Image>();
            sequence.m_gameOverPanel.AddComponent<Button>().onClick.AddListener(sequence.OnButtonClicked);
            sequence.m_newspaper = Host.Build.Child("Newspaper", sequence.m_gameOverPanel.transform);
            // The newspaper stays inactive even when the panel is shown, until it is turned on by
            // itself.
            sequence.m_newspaper.SetActive(false);
            Transform paper = sequence.m_newspaper.transform;
            // Date, Title and Random get no text key, while Headline, MaxHeight and Citizens carry
            // newspaper/ keys.
            sequence.m_textDate = Host.Build.Label("Date", paper, null);
            sequence.m_textTitle = Host.Build.Label("Title", paper, null);
            sequence.m_textHeadline = Host.Build.Label("Headline", paper, "newspaper/headline");
            sequence.m_textMaxHeight = Host.Build.Label("MaxHeight", paper, "newspaper/max_height");
            sequence.m_textCitizens = Host.Build.Label("Citizens", paper, "newspaper/citizens");
            sequence.m_textRandom = Host.Build.Label("Random", paper, null);
            sequence.m_renderTexture = new RenderTexture();
            // The tally screen is built together with the sequence and kept in
            // m_tallyScreenPrefab.
            sequence.m_tallyScreenPrefab = TallyScreen();
            return prefab;
        }

        // After the fall: rewind for coins, a Rewind power-up or a video, retry, or the menu.
        static GameObject TallyScreen()
        {
            TallyScreenPanel panel = Host.Build.Panel<TallyScreenPanel>("TallyScreenPanel", null);
            FullScreen(panel.gameObject, 60);
            Host.Build.Label("Title", panel.transform, "tally/title");
            // Both Rewind buttons share the tally/rewind key: the coin one calls Rewind and the
            // power-up one calls UseRewindPowerup.
            panel.m_rewindCoinsButton = MenuButton("RewindCoins", panel.transform, "tally/rewind", panel.Rewind);
            // The cost and amount labels are children of their buttons, so they move with them and
            // go inactive whenever their button does.
            panel.m_rewindCostsText = Host.Build.Label("Cost", panel.m_rewindCoinsButton.transform, null);
            panel.m_rewindPowerupButton = MenuButton("RewindPowerup", panel.transform, "tally/rewind", panel.UseRewindPowerup);
            panel.m_rewindPowerupAmount = Host.Build.Label("Amount", panel.m_rewindPowerupButton.transform, null);
            panel.m_rewindVideoButton = MenuButton("RewindVideo", panel.transform, "tally/rewind_video", panel.RewindVideo);
            MenuButton("Retry", panel.transform, "tally/retry", panel.RetryLevel);
            MenuButton("Menu", panel.transform, "finish/menu", panel.GoToMainMenu);
            // Coins opens the store straight from the tally with ShowStoreDialog.
            MenuButton("Coins", panel.transform, "store/get_coins", panel.ShowStoreDialog);
            return panel.gameObject;
        }
    }
}
