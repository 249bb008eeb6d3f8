// The scenes the game loads, built in code with only the objects their scripts look up. Each
// builder makes its objects inactive, wires their serialized fields and inspector-wired
// handlers, then activates them, as a scene load does.
using System;
using System.Linq;
using Balancity;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Maps a scene name to its builder. "Empty" builds nothing, and any name not listed is
        /// only logged.
        /// </summary>
        public static void Build(string name)
        {
            switch (name)
            {
                case Boot.SceneName:
                    BuildBoot();
                    break;
                case "Empty":
                    break;
                case MainMenuManager.SceneName:
                    BuildMainMenu();
                    break;
                case FreeBuildUid:
                    BuildFreeBuild();
                    break;
                case ChallengesFolder + Challenge1:
                case ChallengesFolder + Challenge2:
                    // Strips the folder prefix, so ChallengesFolder + Challenge1 passes just
                    // Challenge1 to BuildChallenge.
                    BuildChallenge(name.Substring(ChallengesFolder.Length));
                    break;
                case ScenariosFolder + Riverside:
                case ScenariosFolder + Highlands:
                    // Scenarios reuse the free build's settings with their own uid, so only the
                    // uid and the music name derived from it differ.
                    BuildLevel(LevelSettings(name.Substring(ScenariosFolder.Length)));
                    break;
                default:
                    Console.WriteLine("[scene] " + name + ": not built by the start yet");
                    break;
            }
        }

        // The first scene: PreBoot with its loading panel.
        public static void BuildPreBoot()
        {
            // Built inactive, given its loading panel, then activated so PreBoot wakes with the
            // field already set.
            GameObject root = Host.Build.Inactive("PreBoot");
            PreBoot preBoot = root.AddComponent<PreBoot>();
            GameObject panel = LoadingPanel(root.transform);
            Host.Build.Set(preBoot, "m_loadingPanel", panel);
            root.SetActive(true);
        }

        static GameObject LoadingPanel(Transform parent)
        {
            // Shared by PreBoot and Loading. The panel is hidden once built, so its owner decides
            // when to show it.
            GameObject panel = Host.Build.Child("LoadingPanel", parent);
            panel.AddComponent<RectTransform>();
            panel.AddComponent<Canvas>();
            Host.Build.Label("LoadingText", panel.transform, "loading/title");
            panel.SetActive(false);
            return panel;
        }

        // The persistent objects.
        static void BuildBoot()
        {
            GameObject progression = Host.Build.Inactive("ProgressionManager");
            // The global config is handed to ProgressionManager here. Levels and menus read it
            // later through ProgressionManager.Instance.
            Host.Build.Set(progression.AddComponent<ProgressionManager>(), "m_globalConfig", Configs.Global());

            GameObject geolocation = Host.Build.Inactive("GeolocationServices");
            // The service URL is read from the GEOLOCATION_URL environment variable and falls back
            // to an empty string when it is unset.
            Host.Build.Set(geolocation.AddComponent<GeolocationServices>(), "m_serviceUrl", Environment.GetEnvironmentVariable("GEOLOCATION_URL") ?? "");

            GameObject audio = Host.Build.Inactive("AudioManager");
            AudioManager audioManager = audio.AddComponent<AudioManager>();
            GameObject sourcePrefab = Host.Build.Prefab("AudioSource");
            // The source template each sound is played through.
            sourcePrefab.AddComponent<AudioSource>();
            audioManager.m_audioSourcePrefab = sourcePrefab;
            audioManager.m_audioMixer = AudioMixer.StandInCreate("Mixer");
            // The music and sound-effect groups both belong to the mixer made on the previous
            // line.
            audioManager.m_musicMixerGroup = AudioMixerGroup.StandInCreate("Music", audioManager.m_audioMixer);
            audioManager.m_soundFxMixerGroup = AudioMixerGroup.StandInCreate("SoundFx", audioManager.m_audioMixer);

            GameObject loadingObject = Host.Build.Inactive("Loading");
            Loading loading = loadingObject.AddComponent<Loading>();
            // Three clips for the loading sequence: start at 0.25 s, wait at 1 s, end at 0.25 s.
            Host.Build.Set(loading, "AnimStart", Host.Build.Clip("LoadingStart", 0.25f));
            Host.Build.Set(loading, "AnimWait", Host.Build.Clip("LoadingWait", 1f));
            Host.Build.Set(loading, "AnimEnd", Host.Build.Clip("LoadingEnd", 0.25f));
            GameObject panel = LoadingPanel(loadingObject.transform);
            // The hint sits on the loading panel and cycles through 3 hints in its label.
            Hint hint = panel.AddComponent<Hint>();
            Host.Build.Set(hint, "m_text", Host.Build.Label("HintText", panel.transform, null));
            Host.Build.Set(hint, "m_hintsCount", 3);
            Host.Build.Set(loading, "m_loadingPanel", panel);
            Host.Build.Set(loading, "m_loadingAnimation", loadingObject.AddComponent<UnscaledAnimation>());

            GameObject precache = Host.Build.Inactive("Precache");
            // The precache list is empty, so nothing is preloaded.
            precache.AddComponent<Precache>().m_precachePrefabs = new GameObject[0];

            GameObject boot = Host.Build.Inactive("Boot");
            boot.AddComponent<Boot>();

            // ProgressionManager is activated first and Boot last, so every other persistent
            // object is awake before Boot wakes.
            foreach (GameObject go in new[] { progression, geolocation, audio, loadingObject, precache, boot })
            {
                go.SetActive(true);
            }
        }

        // The menu manager with its panels: splash proxy, splash with its licence box and update
        // panel, main menu, settings, and the message boxes.
        static void BuildMainMenu()
        {
            GameObject root = Host.Build.Inactive("MainMenuManager");
            MainMenuManager manager = root.AddComponent<MainMenuManager>();

            GameObject cameraObject = Host.Build.Inactive("MainCamera");
            cameraObject.tag = "MainCamera";
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            Animation introAnimation = cameraObject.AddComponent<Animation>();
            // The clip is registered under the same name it was built with, and the splash panel
            // later receives this Animation.
            introAnimation.AddClip(Host.Build.Clip("MainMenuCameraIn", 0.5f), "MainMenuCameraIn");

            SplashProxyPanel proxy = Host.Build.Panel<SplashProxyPanel>("SplashProxyPanel", root.transform);
            SplashPanel splash = Host.Build.Panel<SplashPanel>("SplashPanel", root.transform);
            BaseMenuPanel mainMenu = Host.Build.Panel<BaseMenuPanel>("MainMenuPanel", root.transform);
            SettingsMenuPanel settings = Host.Build.Panel<SettingsMenuPanel>("SettingsPanel", root.transform);
            UpdateAvailableMenuPanel update = Host.Build.Panel<UpdateAvailableMenuPanel>("UpdateAvailablePanel", root.transform);

            // The proxy is the panel the menu manager starts on; it leads on to the splash panel
            // and starts the menu music.
            Host.Build.Set(manager, "m_defaultPanel", proxy);

            Host.Build.Set(proxy, "m_splashPanel", splash);
            Host.Build.Set(proxy, "m_music", Host.Build.Sound("MenuMusic"));

            Button play = MenuButton("Play", splash.transform, "splash/play", splash.Play);
            Button connect = MenuButton("Connect", splash.transform, "splash/connect", splash.Connect);
            // Shifts Connect 200 units to the right of Play.
            connect.transform.localPosition = new Vector3(200f, 0f, 0f);
            MenuButton("TermsOfUse", splash.transform, "splash/terms_of_use", splash.OpenTermsOfUse);
            MenuButton("PrivacyPolicy", splash.transform, "splash/privacy_policy", splash.OpenPrivacyPolicy);
            MenuButton("Settings", splash.transform, "mainmenu/settings", () => manager.OpenPanel(settings));
            Host.Build.Set(splash, "m_playButton", play.gameObject);
            Host.Build.Set(splash, "m_connectButton", connect.gameObject);
            Host.Build.Set(splash, "m_mainMenuPanel", mainMenu);
            Host.Build.Set(splash, "m_mainMenuIntroAnim", introAnimation);
            Host.Build.Set(splash, "m_facebookConnectingPrefab", FacebookConnectingPrefab());
            Host.Build.Set(splash, "m_updateAvailablePanel", update);
            // The licence box's cancel index, -1, matches neither of its two buttons. The ads box
            // below uses 1, its decline button.
            Host.Build.Set(splash, "m_messageBoxLicenseTerms",
                MessageBox("LicenseTermsBox", splash.transform, "gdpr/license_terms_message", -1,
                    Tuple.Create<string, UnityEngine.Events.UnityAction>("gdpr/accept", splash.AcceptLicenseTerms),
                    Tuple.Create<string, UnityEngine.Events.UnityAction>("splash/terms_of_use", splash.OpenTermsOfUse)));
            Host.Build.Set(splash, "m_settingsPanel", settings);

            // "FreeBuild" matches FreeBuildUid, so Build routes this scene to BuildFreeBuild.
            MenuButton("FreeBuild", mainMenu.transform, "mainmenu/freebuild", () => manager.StartGame("FreeBuild"));
            MissionsMenuPanel missions = MissionsPanel(root.transform);
            MenuButton("Missions", mainMenu.transform, "mainmenu/missions", () => manager.OpenPanel(missions));
            ScenariosMenuPanel scenarios = ScenariosPanel(root.transform);
            MenuButton("Scenarios", mainMenu.transform, "mainmenu/scenarios", () => manager.OpenPanel(scenarios));
            BoosterMenuPanel boosters = BoosterMenu(root.transform);
            MenuButton("Boosters", mainMenu.transform, "mainmenu/boosters", () => manager.OpenPanel(boosters));
            // The store prefab is looked up from the global config at click time, not while the
            // menu is built.
            MenuButton("Coins", mainMenu.transform, "store/get_coins", () => manager.OpenPanelPrefab(ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig().m_storeMenuPanelPrefab));
            MenuButton("Settings", mainMenu.transform, "mainmenu/settings", () => manager.OpenPanel(settings));

            // Back both closes the panel and is stored as the panel's back button.
            Host.Build.Set(settings, "m_backButton", MenuButton("Back", settings.transform, "menu/back", settings.ClosePanel));
            MenuButton("Music", settings.transform, "settings/music", settings.ToggleMusic);
            MenuButton("Sound", settings.transform, "settings/sound", settings.ToggleSoundFx);
            Host.Build.Set(settings, "m_musicOffIcon", Host.Build.Label("MusicOff", settings.transform, "settings/off").gameObject);
            Host.Build.Set(settings, "m_soundOffIcon", Host.Build.Label("SoundOff", settings.transform, "settings/off").gameObject);
            Host.Build.Set(settings, "m_adsConsentMessageBox",
                MessageBox("AdsConsentBox", settings.transform, "gdpr/ads_consent_message", 1,
                    Tuple.Create<string, UnityEngine.Events.UnityAction>("gdpr/accept", () => settings.CnnsentOrDeclineAds(true)),
                    Tuple.Create<string, UnityEngine.Events.UnityAction>("gdpr/decline", () => settings.CnnsentOrDeclineAds(false))));

            // Play Games: sign in through the connecting panel, sign out, the achievements list.
            MenuButton("PlayGames", settings.transform, "settings/play_games", () => manager.OpenPanelPrefab(GameServicesConnectingPrefab()));
            // SignOut is bound through GameCall, because its services type is not public.
            MenuButton("SignOut", settings.transform, "settings/sign_out", GameCall("Balancity.Services.GameServices", "SignOut"));
            MenuButton("Achievements", settings.transform, "settings/achievements", Balancity.Services.Achievements.ShowSystemUI);

            // The Continue button's GameObject is assigned to a public field directly rather than
            // through Set.
            update.m_continue_button = MenuButton("Continue", update.transform, "update/continue", update.PressContinue).gameObject;
            MenuButton("Update", update.transform, "update/update", update.OpenUpdate);
            Host.Build.Label("UpdateText", update.transform, "update/message");

            cameraObject.SetActive(true);
            root.SetActive(true);
        }

        // A button with the click sound of its type, as the menus' buttons have.
        static Button MenuButton(string name, Transform parent, string term, UnityEngine.Events.UnityAction onClick)
        {
            Button button = Host.Build.Button(name, parent, term, onClick);
            // Marks the button with the menu button type, which ButtonListener holds as m_type.
            button.gameObject.AddComponent<ButtonListener>().m_type = eButtonType.Menu;
            return button;
        }

        // A message box panel whose buttons are named after their terms, e.g. "gdpr/accept" makes
        // "Accept"; their texts and clicks come from the box's definition when it opens.
        static GameObject MessageBoxPrefab(string name, string[] buttonTerms)
        {
            MessageBoxPanel panel = Host.Build.Panel<MessageBoxPanel>(name, null);
            int buttons = buttonTerms.Length;
            var buttonList = new Button[buttons];
            var texts = new Text[buttons];
            for (int i = 0; i < buttons; i++)
            {
                // A name is built from the text after the last '/': its '_' segments are each
                // capitalised and joined. So "splash/terms_of_use" gives "TermsOfUse" and
                // "gdpr/decline" gives "Decline". Every segment must be non-empty, or w[0] throws.
                string term = buttonTerms[i].Substring(buttonTerms[i].LastIndexOf('/') + 1);
                string buttonName = string.Concat(term.Split('_').Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
                // Buttons are made with no term and no click. Their labels and handlers come from
                // the box's definition when it opens.
                buttonList[i] = MenuButton(buttonName, panel.transform, null, null);
                texts[i] = Host.Build.Label("Label", buttonList[i].transform, null);
            }
            Host.Build.Set(panel, "m_buttons", buttonList);
            Host.Build.Set(panel, "m_buttonTexts", texts);
            Host.Build.Set(panel, "m_messageText", Host.Build.Label("Message", panel.transform, null));
            return panel.gameObject;
        }

        // A message box with its own panel prefab, its buttons' clicks wired as in the inspector.
        static MessageBox MessageBox(string name, Transform parent, string messageTerm, int cancelButton,
            params Tuple<string, UnityEngine.Events.UnityAction>[] buttons)
        {
            MessageBox box = Host.Build.Child(name, parent).AddComponent<MessageBox>();
            var definition = new MessageBox.Definition();
            definition.m_messageTerm = messageTerm;
            // The cancel index is stored as given. The definition's buttons follow the order of
            // the params array, so index 1 is the second pair.
            definition.m_cancelButtonIdx = cancelButton;
            definition.m_buttons = new MessageBox.Button[buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                definition.m_buttons[i] = new MessageBox.Button();
                definition.m_buttons[i].m_textTerm = buttons[i].Item1;
                // Each button gets its own event. A null handler leaves that button with no
                // listener.
                definition.m_buttons[i].m_onClick = new Button.ButtonClickedEvent();
                if (buttons[i].Item2 != null)
                {
                    definition.m_buttons[i].m_onClick.AddListener(buttons[i].Item2);
                }
            }
            Host.Build.Set(box, "m_buttons", definition);
            // The panel prefab is named after the box, e.g. "AdsConsentBox" gives
            // "AdsConsentBoxPanel". Its buttons come from the same terms in the same order.
            Host.Build.Set(box, "m_panelPrefab", MessageBoxPrefab(name + "Panel", buttons.Select(b => b.Item1).ToArray()));
            return box;
        }

        // A static method of the game's own (not public) services, as a button's handler.
        static UnityEngine.Events.UnityAction GameCall(string type, string method)
        {
            // Finds the type by full name in the game's assembly and looks up the named public
            // method. CreateDelegate binds it as a UnityAction, so the method must be static,
            // parameterless and return void, or the call throws.
            return (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), typeof(Boot).Assembly.GetType(type).GetMethod(method));
        }

        static GameObject GameServicesConnectingPrefab()
        {
            // The panel is made with no parent and returned as a prefab. It gets a 0.25 s enter
            // transition, an unscaled animation, a connecting label and an error box.
            GameServicesConnectingPanel panel = Host.Build.Panel<GameServicesConnectingPanel>("GameServicesConnectingPanel", null);
            Host.Build.Set(panel, "m_enterTransition", Host.Build.Clip("PanelIn", 0.25f));
            panel.gameObject.AddComponent<UnscaledAnimation>();
            Host.Build.Label("ConnectingText", panel.transform, "settings/connecting");
            Host.Build.Set(panel, "m_messageBoxError", OkBox("ErrorBox", panel.transform, "settings/sign_in_error"));
            return panel.gameObject;
        }

        static GameObject FacebookConnectingPrefab()
        {
            // Same structure as the game-services panel, with the Facebook connecting and error
            // terms.
            FacebookConnectingPanel panel = Host.Build.Panel<FacebookConnectingPanel>("FacebookConnectingPanel", null);
            Host.Build.Set(panel, "m_enterTransition", Host.Build.Clip("PanelIn", 0.25f));
            panel.gameObject.AddComponent<UnscaledAnimation>();
            Host.Build.Label("ConnectingText", panel.transform, "facebook/connecting");
            Host.Build.Set(panel, "m_messageBoxError", OkBox("ErrorBox", panel.transform, "facebook/error"));
            return panel.gameObject;
        }
    }
}
