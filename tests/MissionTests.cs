// The tutorial, the challenges, the scenarios and the boosters, through the scenes as the start
// builds them and the frame loop.
using System.Linq;
using Balancity;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MissionTests : GameTest
    {
        // Taps the advisor's texts away, as a player reading them does.
        static void ReadAdvisor()
        {
            for (int i = 0; i < 5 && Active("AdvisorPanel") != null; i++)
            {
                Frames(3f);
                Click("AdvisorTap");
            }
            Frames(1f);
        }

        // A player past the tutorial in the main menu.
        static void MainMenu()
        {
            StartTheGame();
            Click("Accept");
            ProgressionManager.Instance.AddFinishedLevel("T01");
            Click("Play");
        }

        // Plays the first challenge from the missions panel to its end: two houses.
        static void PlayFirstChallenge()
        {
            Click("Missions");
            Click("challenge_Challenges/Challenge01");
            Frames(2f);
            Click("Start");
            ReadAdvisor();
            LevelTests.BuildAt<Residential>(LevelTests.ScreenOf(new Vector3(-2f, 0.5f, 0f)));
            LevelTests.BuildAt<Residential>(LevelTests.ScreenOf(new Vector3(2f, 0.5f, 0f)));
            Frames(3f);
        }

        // J5, J34: a new player lands in the free build's tutorial, follows the advisor (a house,
        // then power and jobs) to its end, and from then on Play opens the main menu.
        [Fact]
        public void ANewPlayerFollowsTheTutorialToTheMainMenu()
        {
            StartTheGame();
            Click("Accept");
            Click("Play");
            Frames(2f);
            Click("Start");
            ReadAdvisor();
            LevelTests.BuildAt<Residential>(LevelTests.ScreenOf(new Vector3(-2f, 0.5f, 0f)));
            ReadAdvisor();
            LevelTests.BuildAt<PowerPlant>(LevelTests.ScreenOf(new Vector3(2f, 0.5f, 0f)));
            LevelTests.BuildAt<Office>(LevelTests.ScreenOf(new Vector3(3f, 0.5f, 0f)));
            Frames(3f);
            Assert.Contains("Well done!", Host.Commands.Show());
            Assert.True(ProgressionManager.Instance.HasCompletedFTUE());
            Restart();
            Click("Play");
            Assert.NotNull(Active("MainMenuPanel"));
            Assert.Null(MainLoop.Instance);
        }

        // J34: the tutorial waits for a house; an office does not move it on.
        [Fact]
        public void TheTutorialWaitsForAHouse()
        {
            StartTheGame();
            Click("Accept");
            Click("Play");
            Frames(2f);
            Click("Start");
            ReadAdvisor();
            LevelTests.BuildAt<Office>(LevelTests.ScreenOf(new Vector3(2f, 0.5f, 0f)));
            ReadAdvisor();
            Assert.DoesNotContain("power and jobs", Host.Commands.Show());
            LevelTests.BuildAt<Residential>(LevelTests.ScreenOf(new Vector3(-2f, 0.5f, 0f)));
            Frames(3f);
            Click("AdvisorTap");
            Frames(3f);
            Assert.Contains("Houses need power and jobs", Host.Commands.Show());
        }

        // J34: once the tutorial is done, its steps are gone from the free build.
        [Fact]
        public void TheTutorialIsGoneOnceDone()
        {
            PlayFreeBuild();
            Frames(3f);
            Assert.Null(GameObject.Find("Tutorial"));
            Assert.DoesNotContain("Welcome, mayor!", Host.Commands.Show());
        }

        // J7, J40: the missions panel counts the finished challenges; the first one starts, and
        // played to its goal ends in the mission finish, which counts its coins into the balance
        // and offers the next challenge.
        [Fact]
        public void TheFirstChallengeEndsInTheMissionFinish()
        {
            MainMenu();
            Click("Missions");
            Assert.Contains("0/2 finished", Host.Commands.Show());
            Click("Back");
            int credits = Credits;
            PlayFirstChallenge();
            Assert.NotNull(Active("MissionFinishPanel(Clone)"));
            Assert.Contains("\"100\"", Host.Commands.Show());
            Assert.Equal(credits + 100, Credits);
            Assert.True(ProgressionManager.Instance.HasFinishedLevel(Host.Scenes.Challenge1));
            Click("Next");
            Frames(3f);
            Assert.Equal(Host.Scenes.Challenge2, LevelConfig.Instance.m_levelUID);
        }

        // J34, J35: a brief whose first text has no translation skips that text; the script goes
        // on to the next text and the challenge to its end.
        [Fact]
        public void AnUntranslatedAdvisorTextDoesNotStopTheScript()
        {
            MainMenu();
            SceneManager.sceneLoaded += UntranslatedBrief;
            try
            {
                PlayFirstChallenge();
            }
            finally
            {
                SceneManager.sceneLoaded -= UntranslatedBrief;
            }
            Assert.NotNull(Active("MissionFinishPanel(Clone)"));
        }

        static void UntranslatedBrief(Scene scene, LoadSceneMode mode)
        {
            GameObject brief = GameObject.Find("Brief");
            if (brief != null)
            {
                Host.Build.Set(brief.GetComponent<Balancity.LevelScript.AdvisorStep>(), "m_advisorTexts", new[] { "Challenges/Untranslated", "Challenges/" + Host.Scenes.Challenge1 });
            }
        }

        // J40: a challenge finished again pays nothing; after the last one, Next is off.
        [Fact]
        public void RewardsComeOnceAndTheLastChallengeHasNoNext()
        {
            MainMenu();
            ProgressionManager.Instance.AddFinishedLevel(Host.Scenes.Challenge1);
            int credits = Credits;
            PlayFirstChallenge();
            Assert.Equal(credits, Credits);
            Assert.True(Active("Next").GetComponent<Button>().interactable);
            Click("Menu");
            Frames(3f);
            Click("Missions");
            Click("challenge_Challenges/Challenge02");
            Frames(2f);
            Click("Start");
            ReadAdvisor();
            foreach (float x in new[] { -2f, -1f, 2f })
            {
                LevelTests.BuildAt<Residential>(LevelTests.ScreenOf(new Vector3(x, 0.5f, 0f)));
            }
            LevelTests.BuildAt<PowerPlant>(LevelTests.ScreenOf(new Vector3(3f, 0.5f, 0f)));
            LevelTests.BuildAt<Office>(LevelTests.ScreenOf(new Vector3(0f, 0.5f, 0f)));
            Frames(5f);
            Assert.NotNull(Active("MissionFinishPanel(Clone)"));
            Assert.False(Active("Next").GetComponent<Button>().interactable);
        }

        // J34: a challenge's checkpoint saves a point to rewind to.
        [Fact]
        public void AChallengesCheckpointSavesARewindPoint()
        {
            MainMenu();
            Click("Missions");
            Click("challenge_Challenges/Challenge01");
            Frames(2f);
            Click("Start");
            Frames(8f);
            Assert.False(MainLoop.Instance.CanRewind());
            ReadAdvisor();
            Frames(6f);
            Assert.True(MainLoop.Instance.CanRewind());
        }

        // J7: a locked challenge shows its unlock panel with its screenshot; a rewarded video
        // unlocks only the next locked challenge, and not again before its cooldown.
        [Fact]
        public void AVideoUnlocksTheNextChallengeOnlyAfterItsCooldown()
        {
            MainMenu();
            Advertisement.StandInMakeReady("unlockChallenge", ShowResult.Finished);
            Advertisement.StandInMakeReady("unlockChallenge", ShowResult.Finished);
            Click("Missions");
            Click("challenge_Challenges/Challenge02");
            Assert.Contains("Growing Town", Host.Commands.Show());
            Assert.Same(ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.m_challenges[1].m_screenshot, Active("Screenshot").GetComponent<Image>().sprite);
            Click("WatchVideo");
            Frames(3f);
            Assert.Equal(Host.Scenes.Challenge2, LevelConfig.Instance.m_levelUID);
            Click("Start");
            Loading.Instance.LoadMainMenu();
            Frames(3f);
            Click("Missions");
            Click("challenge_Challenges/Challenge02");
            Assert.Contains("WatchVideo [button, off]", Host.Commands.Show());
        }

        // J8: a locked scenario costs more coins than a new player has: its Buy opens the store;
        // with the coins, it is bought and opens; one not yet available says so.
        [Fact]
        public void AScenarioIsBoughtForCoinsAndPlayed()
        {
            MainMenu();
            Click("Scenarios");
            Click(Host.Scenes.Highlands);
            Assert.Contains("Coming soon!", Host.Commands.Show());
            Click("Ok");
            Click(Host.Scenes.Riverside);
            Click("Buy");
            Assert.NotNull(Active("StorePanel(Clone)"));
            Click("Back");
            ProgressionManager.Instance.AddCredits(1000);
            Click("Buy");
            Assert.Equal(400, Credits);
            Click(Host.Scenes.Riverside);
            Frames(3f);
            Assert.Equal(Host.Scenes.Riverside, LevelConfig.Instance.m_levelUID);
        }

        // The start screen of a fresh level, the free build or a challenge from the missions
        // panel, the player owning the clean air booster, with the loadout given.
        static StartScreen OpenStartScreen(string levelButton, params string[] loadout)
        {
            MainMenu();
            ProgressionManager.Instance.UnlockBooster(BoosterVault.Instance.m_boosts[0]);
            foreach (string booster in loadout)
            {
                PlayerProfile.AddSelectedBoosterId(booster);
            }
            if (levelButton != "FreeBuild")
            {
                Click("Missions");
            }
            Click(levelButton);
            Frames(2f);
            return Object.FindObjectOfType<StartScreen>();
        }

        // J12: the start screen shows the level's goals, a challenge's own goal too, and the
        // slots; a booster dragged from the collection into a slot is used at Start (the power
        // plants pollute half as much) and kept for the next level.
        [Fact]
        public void ABoosterDraggedIntoASlotIsUsedAtStart()
        {
            OpenStartScreen("challenge_Challenges/Challenge01");
            Assert.Contains("GoalText \"Build 2 Houses\"", Host.Commands.Show());
            Click("Collection");
            Assert.Contains("dragged", Command("drag BoosterIcon(Clone) BoosterSlot(Clone)#1"));
            Click("Start");
            Frames(1f);
            Assert.Equal(0.5f, MainLoop.Instance.CurrentPerks.PolutionFactor);
            Assert.Equal(new[] { Host.Scenes.CleanAirBooster }, PlayerProfile.GetSelectedBoostersList().Select(b => b.m_boosterId));
        }

        // J12: a booster is dragged only while the collection is open.
        [Fact]
        public void ABoosterIsDraggedOnlyInTheCollection()
        {
            OpenStartScreen("FreeBuild", Host.Scenes.CleanAirBooster);
            BoosterIcon icon = Object.FindObjectOfType<BoosterIcon>();
            BoosterSlot slot = icon.Slot;
            Host.Commands.Drag("BoosterIcon(Clone)", "BoosterSlot(Clone)#2");
            Assert.Same(slot, icon.Slot);
            Click("Collection");
            Host.Commands.Drag("BoosterIcon(Clone)", "BoosterSlot(Clone)#2");
            Assert.NotSame(slot, icon.Slot);
        }

        // J12: the main menu's booster menu puts a booster of the collection into a slot, and
        // its Remove empties the slot, which then shows no Remove.
        [Fact]
        public void TheBoosterMenuFillsASlotAndEmptiesIt()
        {
            MainMenu();
            ProgressionManager.Instance.UnlockBooster(BoosterVault.Instance.m_boosts[0]);
            Click("Boosters");
            // The eight slots come first, then the collection. A choice given up brings the faded
            // collection back, and a slot tapped then is not filled.
            Click("Booster#9");
            Click("Change");
            Frames(1f);
            Click("Cancel");
            Frames(1f);
            GameObject collection = Object.FindObjectOfType<BoosterMenuPanel>().m_catalogueContent;
            Assert.Equal(collection.GetComponentsInChildren<BoosterButton>(true).Length, collection.GetComponentsInChildren<BoosterButton>().Length);
            Click("Booster#1");
            Assert.Empty(PlayerProfile.GetSelectedBoostersList());
            Click("Booster#9");
            Click("Change");
            Click("Booster#1");
            Assert.Equal(new[] { Host.Scenes.CleanAirBooster }, PlayerProfile.GetSelectedBoostersList().Select(b => b.m_boosterId));
            // The collection faded out for the choice is replaced, not kept hidden beside the new.
            Assert.Equal(20, Object.FindObjectOfType<BoosterMenuPanel>().m_catalogueContent.GetComponentsInChildren<BoosterButton>(true).Length);
            Click("Booster#1");
            Click("Change");
            Assert.Empty(PlayerProfile.GetSelectedBoostersList());
            Assert.False(Host.Commands.Click("Change"));
        }

        // J10: the locked slot's + sells one more slot for coins, and the start screen shows it.
        [Fact]
        public void AFourthSlotIsBoughtForCoins()
        {
            OpenStartScreen("FreeBuild");
            ProgressionManager.Instance.AddCredits(1000);
            Click("UnlockSlot");
            Assert.Contains("\"1000\"", Host.Commands.Show());
            Click("Buy");
            Assert.Equal(4, ProgressionManager.Instance.GetUnlockedBuildSlots());
            Assert.Equal(5, Object.FindObjectsOfType<BoosterSlot>().Count(s => s.Type == BoosterSlot.EType.Selection && s.gameObject.activeInHierarchy));
        }
    }
}
