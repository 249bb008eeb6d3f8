// Sign-in, achievements, posted stats and the friends' best heights, through the scenes as the
// start builds them, over the online, Facebook and Play Games stand-ins.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Balancity;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Game.Tests
{
    public class OnlineTests : GameTest
    {
        string Players { get { return Path.Combine(m_saveFolder, "online_players.json"); } }

        // The friends of the player on Facebook (Ann and Bob) and their players on the back end.
        void WriteFriends()
        {
            Directory.CreateDirectory(m_saveFolder);
            File.WriteAllText(Path.Combine(m_saveFolder, "facebook_friends.json"), "[{\"id\":\"1001\",\"name\":\"Ann\"},{\"id\":\"1002\",\"name\":\"Bob\"}]");
            File.WriteAllText(Players, "[{\"playerId\":\"ann\",\"facebookId\":\"1001\",\"bestHeight\":120},{\"playerId\":\"bob\",\"facebookId\":\"1002\",\"bestHeight\":0}]");
        }

        static string Markers()
        {
            return string.Join("|", Object.FindObjectsOfType<FriendHeightMarker>().Where(m => m.gameObject.activeInHierarchy)
                .Select(m => m.GetComponentsInChildren<UnityEngine.UI.Text>(true).First().text));
        }

        // J37, with its rules: a marker per friend with a height, beside the tower, once signed
        // in online and to Facebook; the player's own score and scores of 0 get none.
        [Fact]
        public void FriendsBestHeightsShowOnceConnectedToFacebook()
        {
            WriteFriends();
            PlayFreeBuild();
            Assert.Equal("", Markers());

            var players = JsonNode.Parse(File.ReadAllText(Players)).AsArray();
            players.First(p => p["playerId"].GetValue<string>() == Balancity.Services.OnlineServices.UserId)["bestHeight"] = 77;
            File.WriteAllText(Players, players.ToJsonString());
            Restart();
            Click("Connect");
            Frames(2f);
            Click("Play");
            Click("FreeBuild");
            Frames(2f);
            Assert.Equal("120m     Ann", Markers());
        }

        // J44: the splash's Connect logs in to Facebook and the settings panel signs in to Play
        // Games, both kept after a restart; achievements are reported as percentages while
        // signed in, skipped after signing out.
        [Fact]
        public void SignInsAreKeptAfterARestartAndPlayGamesReportsAchievements()
        {
            StartTheGame();
            Click("Accept");
            Click("Connect");
            Frames(1f);
            Assert.Null(Active("Connect"));
            Click("Settings");
            Click("PlayGames");
            Frames(1f);
            Assert.True(Social.localUser.authenticated);
            Assert.True(PlayerProfile.AutoSignInGameServices);
            Restart();
            Assert.True(Social.localUser.authenticated);
            Assert.True(FacebookConnection.IsConnected());
            Assert.Null(Active("Connect"));

            GlobalConfig config = ProgressionManager.Instance.GetGlobalConfig();
            ProgressionManager.Instance.IncreaseAchievement(config.GetAchievement(Host.Configs.FireFighter), 5);
            Assert.Equal(50d, Achieved(Host.Configs.FireFighter));

            Click("Settings");
            Click("SignOut");
            Assert.False(Social.localUser.authenticated);
            ProgressionManager.Instance.UnlockAchievement(config.GetAchievement(Host.Configs.Nero));
            Assert.Null(Achieved(Host.Configs.Nero));
        }

        static double? Achieved(string id)
        {
            IAchievement[] achievements = null;
            Social.LoadAchievements(a => achievements = a);
            return achievements?.FirstOrDefault(a => a.id == id)?.percentCompleted;
        }

        // Signing in is refused until the game services have started (at boot).
        [Fact]
        public void SignInIsRefusedBeforeTheServicesStart()
        {
            bool? signedIn = null;
            typeof(Boot).Assembly.GetType("Balancity.Services.GameServices").GetMethod("SignIn")
                .Invoke(null, new object[] { new System.Action<bool>(ok => signedIn = ok) });
            Assert.False(signedIn);
            Assert.False(Social.localUser.authenticated);
        }
    }
}
