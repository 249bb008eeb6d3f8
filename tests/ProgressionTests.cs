// The rules of the player's lasting progress, as the Boot scene's ProgressionManager keeps it.
using Balancity;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Exercises the player's lasting progress through the ProgressionManager singleton: credits,
    /// finished levels, the tutorial flag, powerups and build slots. Each test starts the game
    /// first, and the last one restarts it to show that everything written is read back.
    /// </summary>
    public class ProgressionTests : GameTest
    {
        /// <summary>
        /// Resolved on every access, so after a restart it returns whichever instance exists then.
        /// </summary>
        static ProgressionManager Progression
        {
            get { return MonoSingleton<ProgressionManager>.Instance; }
        }

        [Fact]
        public void CreditsStartFromTheStoreConfigAndNeverGoBelowZero()
        {
            StartTheGame();
            int start = Progression.GetGlobalConfig().GetStoreConfig().m_startFreeCredits;
            Assert.Equal(start, Progression.GetCreditsCount());

            // Asking for one credit more than the balance fails and leaves the balance untouched,
            // while spending exactly the balance empties it.
            Assert.False(Progression.UseCredits(start + 1));
            Assert.Equal(start, Progression.GetCreditsCount());
            Assert.True(Progression.UseCredits(start));
            Assert.Equal(0, Progression.GetCreditsCount());
        }

        [Fact]
        public void AFinishedLevelIsAddedOnceAndTheTutorialEndsWithT01()
        {
            StartTheGame();
            Assert.False(Progression.HasCompletedFTUE());
            Assert.True(Progression.AddFinishedLevel("C01"));
            // A level already recorded is refused, so the same ID is stored only once.
            Assert.False(Progression.AddFinishedLevel("C01"));
            Assert.True(Progression.HasFinishedLevel("C01"));
            Assert.False(Progression.HasFinishedLevel("C02"));

            Progression.AddFinishedLevel("T01");
            Assert.True(Progression.HasCompletedFTUE());
        }

        [Fact]
        public void ProgressIsSavedAndReadBackAfterARestart()
        {
            StartTheGame();
            Progression.AddCredits(250);
            int credits = Progression.GetCreditsCount();
            Progression.AddFinishedLevel("C01");
            Progression.AddPowerups(Powerup.EPowerupType.Rewind, 3);
            // Three added and one used leaves 2, the count expected after the restart.
            Progression.UsePowerup(Powerup.EPowerupType.Rewind);
            Progression.UnlockBuildSlots(4);

            Restart();
            Assert.Equal(credits, Progression.GetCreditsCount());
            Assert.True(Progression.HasFinishedLevel("C01"));
            Assert.Equal(2, Progression.GetPowerupCount(Powerup.EPowerupType.Rewind));
            Assert.Equal(4, Progression.GetUnlockedBuildSlots());
        }
    }
}
