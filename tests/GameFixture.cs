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
        }

        // Sets a static field of a game type back to its start value, as a new run has it.
        protected static void ResetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        protected static void Frames(float seconds)
        {
            EngineLoop.Run(seconds);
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
