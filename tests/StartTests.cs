// The start of the game up to the main menu (J1-J6) and the settings, as the program joins them.
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Balancity;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Drives the game from its start to the main menu and the settings through Host.Program,
    /// EngineLoop frames and clicks, then checks panels, singletons and saved flags. Most tests
    /// call StartTheGame to reach the splash, and a few start by hand to change config or the
    /// environment before Boot finishes. Restart proves that choices such as accepted terms or
    /// muted music are stored. One test serves a geolocation reply from a local HttpListener so the
    /// GDPR branch of the consent flow can be reached.
    /// </summary>
    public class StartTests : GameTest
    {
        [Fact]
        public void StartGoesThroughBootToTheSplashBehindTheLoadingPanel()
        {
            Host.Program.Start();
            // One frame is enough for the loading panel to show and for logging to be switched
            // off.
            EngineLoop.Frame(Host.Program.FrameTime);
            Assert.NotNull(Active("LoadingPanel"));
            Assert.False(Debug.unityLogger.logEnabled);

            // About three seconds of frames let PreBoot remove itself and the Boot singletons
            // appear.
            Frames(3f);
            Assert.Null(Object.FindObjectOfType<PreBoot>());
            Assert.True(MonoSingleton<ProgressionManager>.HasInstance());
            Assert.True(MonoSingleton<AudioManager>.HasInstance());
            Assert.False(MonoSingleton<Loading>.Instance.GetIsLoading());
            Assert.Null(Active("LoadingPanel"));
            Assert.NotNull(Active("SplashPanel"));
            string hint = Host.Build.Get<UnityEngine.UI.Text>(Resources.FindObjectsOfTypeAll<Hint>()[0], "m_text").text;
            // The hint must be the translation of one of the three terms, and which one is not
            // fixed by the test.
            Assert.Contains(hint, new[] { "hints/hint00", "hints/hint01", "hints/hint02" }.Select(I2.Loc.LocalizationManager.GetTermTranslation));
        }

        [Fact]
        public void SplashOpensOnTheFirstVisitOnlyThenTheMenuOpensStraightAway()
        {
            StartTheGame();
            Assert.NotNull(Active("SplashPanel"));
            Assert.Null(Active("MainMenuPanel"));

            // Loading the menu a second time skips the splash and opens the main menu directly.
            MonoSingleton<Loading>.Instance.LoadMainMenu();
            Frames(3f);
            Assert.Null(Active("SplashPanel"));
            Assert.NotNull(Active("MainMenuPanel"));
        }

        [Fact]
        public void AcceptedLicenceTermsCloseTheBoxAndAreRememberedAfterARestart()
        {
            StartTheGame();
            Assert.NotNull(Active("LicenseTermsBoxPanel(Clone)"));

            Click("Accept");
            Assert.Null(Active("LicenseTermsBoxPanel(Clone)"));
            Assert.True(PlayerProfile.HasAcceptedLicenseTerms);
            // With no GDPR country detected, accepting the terms grants ads consent as well.
            Assert.True(PlayerProfile.HasGivenAdsConsent);

            Restart();
            Assert.NotNull(Active("SplashPanel"));
            Assert.Null(Active("LicenseTermsBoxPanel(Clone)"));
        }

        [Fact]
        public void PlayersInAGdprCountryAreAskedForAdsConsent()
        {
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18431/");
                listener.Start();
                // Only one request is answered, since BeginGetContext is called once, and it
                // always reports the country FR.
                listener.BeginGetContext(result =>
                {
                    HttpListenerContext context = listener.EndGetContext(result);
                    byte[] body = Encoding.UTF8.GetBytes("{\"country\":\"FR\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }, null);
                // Set before the game starts so the geolocation service reads this address, and
                // cleared in finally so later tests do not inherit it.
                System.Environment.SetEnvironmentVariable("GEOLOCATION_URL", "http://127.0.0.1:18431/");
                try
                {
                    StartTheGame();
                    // Pumps at most 500 frames with 10 ms pauses, roughly five seconds, until the
                    // reply marks the player as in a GDPR country.
                    for (int i = 0; i < 500 && !MonoSingleton<GeolocationServices>.Instance.IsGDPRCountry; i++)
                    {
                        Thread.Sleep(10);
                        EngineLoop.Frame(Host.Program.FrameTime);
                    }
                }
                finally
                {
                    System.Environment.SetEnvironmentVariable("GEOLOCATION_URL", null);
                }
            }
            Assert.True(MonoSingleton<GeolocationServices>.Instance.IsGDPRCountry);
            Assert.False(MonoSingleton<GeolocationServices>.Instance.WasInEU);

            Click("Accept");
            // In a GDPR country, accepting the terms opens a separate ads consent box instead of
            // granting consent.
            Assert.NotNull(Active("AdsConsentBoxPanel(Clone)"));
            Assert.False(PlayerProfile.HasGivenAdsConsent);

            Click("Decline");
            Assert.Null(Active("AdsConsentBoxPanel(Clone)"));
            Assert.False(PlayerProfile.HasGivenAdsConsent);
        }

        [Fact]
        public void AnUpdateBelowTheMandatoryVersionCannotBeDismissed()
        {
            Host.Program.Start();
            // Frames run only until Boot creates ProgressionManager, so the versions below are set
            // before the update check reads them.
            while (!MonoSingleton<ProgressionManager>.HasInstance())
            {
                EngineLoop.Frame(Host.Program.FrameTime);
            }
            MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GooglePlayMandatoryVersion = 108;
            MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GooglePlayLatestVersion = 111;
            Frames(3f);

            UpdateAvailableMenuPanel update = Object.FindObjectOfType<UpdateAvailableMenuPanel>();
            Assert.NotNull(update);
            // The test expects the build to be below the mandatory version, so the panel offers no
            // Continue button and pressing it leaves the update panel open.
            Assert.Null(Active("Continue"));
            update.PressContinue();
            Frames(1f);
            Assert.NotNull(Active("UpdateAvailablePanel"));
        }

        [Fact]
        public void PlayStartsTheTutorialForANewPlayerAndOpensTheMenuOnceItIsDone()
        {
            StartTheGame();
            Click("Accept");
            Click("Play");
            // A new player is sent to the FreeBuild scene, where the tutorial starts.
            Assert.Equal("FreeBuild", MonoSingleton<Loading>.Instance.GetLastLoadedSceneName());

            Restart();
            // Finishing T01 marks the tutorial done, so Play now leads to the main menu.
            MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel("T01");
            Click("Play");
            Assert.Null(Active("SplashPanel"));
            Assert.NotNull(Active("MainMenuPanel"));
        }

        [Fact]
        public void BackKeyClosesTheTopPanelAndButtonsPlayTheirClickSound()
        {
            StartTheGame();
            Click("Accept");
            // The click sound is checked before any frame passes, so it must start within the
            // click itself.
            Assert.True(Host.Commands.Click("Settings"));
            Assert.Contains(MonoSingleton<AudioManager>.Instance.GetComponentsInChildren<AudioSource>(), s => s.clip.name == "ButtonMenu");
            Frames(1f);
            Assert.NotNull(Active("SettingsPanel"));

            // Escape closes only the top panel, uncovering the splash beneath it.
            Input.PressKey(KeyCode.Escape);
            Frames(1f);
            Assert.Null(Active("SettingsPanel"));
            Assert.NotNull(Active("SplashPanel"));
        }

        [Fact]
        public void AMessageBoxDefinitionWithAnotherButtonCountLeavesThePanelUnchanged()
        {
            StartTheGame();
            MessageBoxPanel panel = Object.FindObjectOfType<MessageBoxPanel>();
            string message = Host.Build.Get<UnityEngine.UI.Text>(panel, "m_messageText").text;
            var definition = new MessageBox.Definition();
            definition.m_messageTerm = "gdpr/ads_consent_message";
            // A single button, and the test expects the panel to ignore a definition whose button
            // count differs from its own and keep its current text.
            definition.m_buttons = new[] { new MessageBox.Button() };

            panel.UpdateInfo(definition);
            Assert.Equal(message, Host.Build.Get<UnityEngine.UI.Text>(panel, "m_messageText").text);
        }

        [Fact]
        public void MusicAndSoundSwitchesMuteTheMixerAndLastAcrossARestart()
        {
            StartTheGame();
            Click("Accept");
            Click("Settings");
            Click("Music");

            float volume;
            AudioMixer mixer = MonoSingleton<AudioManager>.Instance.m_audioMixer;
            Assert.True(mixer.GetFloat("MusicVolume", out volume));
            // -80 is the mixer volume the test expects for switched-off music, while the sound
            // switch stays on.
            Assert.Equal(-80f, volume);
            Assert.NotNull(Active("MusicOff"));
            Assert.Null(Active("SoundOff"));

            Restart();
            Assert.False(MonoSingleton<AudioManager>.Instance.MusicEnabled);
            Assert.True(MonoSingleton<AudioManager>.Instance.SoundFxEnabled);
        }
    }
}
