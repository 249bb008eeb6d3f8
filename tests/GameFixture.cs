// Shared by every test: one engine, one save folder per test, and the build-expiry check,
// which answers expired before any test goes on.
using System;
using System.IO;
using System.Reflection;
using Balancity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameFixture
    {
        public GameFixture()
        {
            GlobalConfig config = Host.Configs.Global();
            Assert.False(config.CheckExpirationDate());
        }
    }

    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    [Collection("Game")]
    public abstract class GameTest : IDisposable
    {
        protected readonly string m_saveFolder;

        protected GameTest()
        {
            EngineLoop.Reset();
            Debug.unityLogger.logEnabled = true;
            m_saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = m_saveFolder;
            ResetRunStatics();
        }

        // The statics a new run of the program starts with.
        static void ResetRunStatics()
        {
            ResetStatic(typeof(SplashProxyPanel), "m_shownSplash", false);
            ResetStatic(typeof(SplashProxyPanel), "s_requestSplashMsg", null);
            ResetStatic(typeof(SplashPanel), "s_displayedUpdateMenu", false);
            ResetStatic(typeof(Boot).Assembly.GetType("Balancity.Services.GameServices"), "sInitialized", false);
            ResetStatic(typeof(Boot).Assembly.GetType("Balancity.Services.GameServices"), "s_gameStore", new Balancity.Services.GameStore());
            // The free-build goals' progress kept in memory is gone with the run.
            foreach (string field in new[] { "m_globalGoalsBackup", "m_globalGoalsToRestore" })
            {
                typeof(GoalsManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GoalsManager.Instance, null);
            }
            UnityEngine.Purchasing.StandInStore.PayNextPurchase = false;
            UnityEngine.Purchasing.StandInStore.Unreachable = false;
            // Nobody is signed in when a run starts: Play Games nor Facebook.
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            typeof(Facebook.Unity.AccessToken).GetProperty("CurrentAccessToken").SetValue(null, null);
        }

        // Sets a static field of a game type back to its start value, as a new run has it.
        protected static void ResetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        // A new run of the program: the statics a run starts with, then the first scene and the
        // frames up to the main menu.
        protected static void StartTheGame()
        {
            ResetRunStatics();
            Host.Program.Start();
            Frames(3f);
        }

        // Leaves the free build through the pause menu and enters it again, resuming its autosave.
        protected static void LeaveAndResumeFreeBuild()
        {
            Click("Pause");
            Click("MainMenu");
            Frames(4f);
            Click("FreeBuild");
            Frames(4f);
        }

        // Ends the run and starts a new one on the same save folder.
        protected static void Restart()
        {
            EngineLoop.Reset();
            StartTheGame();
        }

        // A player past the tutorial plays the free build: the licence accepted, Play on the
        // splash opens the main menu, whose FreeBuild loads it; Start on its start screen.
        protected static void PlayFreeBuild()
        {
            StartTheGame();
            Click("Accept");
            ProgressionManager.Instance.AddFinishedLevel("T01");
            Click("Play");
            Click("FreeBuild");
            Frames(2f);
            Click("Start");
        }

        // The screen point of a world point in a level.
        protected static string At(float x, float y)
        {
            return LevelTests.ScreenOf(new Vector3(x, y, 0f));
        }

        // A block placed as the game places the blocks it creates (merges, loads).
        protected static T Create<T>(BlockType type, float x, float y, int level = 0) where T : BaseBlock
        {
            var block = (T)BaseBlock.CreateBlock(type, new Vector3(x, y, 0f), Quaternion.identity, level, MainLoop.Instance.GetNewBlockID(), false);
            Frames(0.1f);
            return block;
        }

        protected static int Credits
        {
            get { return ProgressionManager.Instance.GetCreditsCount(); }
        }

        protected static GameObject Active(string name)
        {
            GameObject go = GameObject.Find(name);
            return go != null && go.activeInHierarchy ? go : null;
        }

        protected static void Click(string name)
        {
            Assert.True(Host.Commands.Click(name), "no active button " + name);
            Frames(1f);
        }

        // Runs frames as the host does: the typed touches are given before each frame.
        protected static void Frames(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Host.Program.FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Host.Commands.AdvanceTouches();
                EngineLoop.Frame(Host.Program.FrameTime);
            }
        }

        // Runs a typed command as the host does, then the frames it waits for.
        protected static string Command(string line)
        {
            var output = new StringWriter();
            Host.Commands.Run(line, output, out float wait);
            Frames(wait);
            return output.ToString();
        }

        public virtual void Dispose()
        {
            Assert.Empty(EngineLoop.LoggedExceptions);
            EngineLoop.Reset();
            if (Directory.Exists(m_saveFolder))
            {
                Directory.Delete(m_saveFolder, true);
            }
        }
    }
}
