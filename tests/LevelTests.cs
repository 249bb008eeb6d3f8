// The level jobs, through the FreeBuild scene as the start builds it and touches as the host
// gives them: start, HUD, camera, toolbar, building, demolishing, goals, advisor, approval.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Balancity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : GameTest
    {
        // Screen points of the free build at its start: the world's x = 0 is at 540, y = 0 at 411,
        // one unit is 137 pixels.
        const string OverPlatform = "540 480";

        // The screen point of an active UI object.
        internal static string ScreenPointOf(string name)
        {
            Vector3 position = Active(name).transform.position;
            return ((int)position.x) + " " + ((int)position.y);
        }

        internal static void SelectTool(string name)
        {
            if (Active("Toolbar") == null)
            {
                Click("Build");
            }
            if (!Active(name).GetComponent<HudToolButton>().Selected)
            {
                Click(name);
            }
        }

        internal static T BuildAt<T>(string screen) where T : BaseBlock
        {
            SelectTool(typeof(T) == typeof(ParkTree) ? "Tree" : typeof(T) == typeof(BaseBlock) ? "Basic" : typeof(T).Name);
            Command("press " + screen);
            Command("release");
            Frames(1f);
            return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault();
        }

        static Residential BuildHouseAt(string screen)
        {
            return BuildAt<Residential>(screen);
        }

        internal static string ScreenOf(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            return ((int)screen.x) + " " + ((int)screen.y);
        }

        // J11, as a user runs the program: the first entry into play of a run checks the build's
        // expiry, which answers expired, so the level pauses under the expired screen and takes
        // no click or touch.
        [Fact]
        public void AnExpiredBuildPausesTheLevelUnderItsScreen()
        {
            string output = RunHost("wait 2", "click Accept", "wait 1", "click Play", "wait 3", "show",
                "click Build", "tap 980 100", "wait 0.5", "show", "quit");
            string[] shows = output.Split("ExpiredScreen").Skip(1).ToArray();
            Assert.Equal(2, shows.Length);
            Assert.Contains("This build has expired", shows[0]);
            Assert.Contains("no active button Build", output);
            Assert.DoesNotContain("Demolish", shows[1]);
        }

        string RunHost(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + m_saveFolder + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", commands) + "\n");
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(60000));
                return output;
            }
        }

        // J11, J14: behind the check, the free build plays with its HUD: population 0, the coin
        // balance, the approval and up to three goal banners.
        [Fact]
        public void TheFreeBuildPlaysWithItsCounters()
        {
            PlayFreeBuild();
            Assert.Equal(MainLoop.MainLoopState.Playing, MainLoop.Instance.State);
            string screen = Host.Commands.Show();
            Assert.Contains("Population 0", screen);
            Assert.Contains("\"500\"", screen);
            Assert.Contains("Approval 70%", screen);
            Assert.InRange(UnityEngine.Object.FindObjectsOfType<HudGoalDescription>().Count(d => d.gameObject.activeInHierarchy), 1, 3);
            Assert.Contains("Build 2 Houses", screen);
        }

        // J13: two fingers moving apart zoom in, never past the camera's limits.
        [Fact]
        public void TwoFingersZoomWithinTheLimits()
        {
            PlayFreeBuild();
            Camera camera = Camera.main;
            float startZoom = camera.orthographicSize;
            Command("press 440 900 640 900");
            Command("move 340 900 740 900");
            Assert.True(camera.orthographicSize < startZoom);
            Command("move 40 900 1040 900");
            Command("release");
            Assert.Equal(CameraController.Instance.m_zoomLimits.x, camera.orthographicSize);
        }

        // J13, J16: fingers lifted count as just released for one frame; on the frames after,
        // with no finger down, neither is pressed nor just released.
        [Fact]
        public void LiftedFingersAreJustReleasedOnlyOnce()
        {
            PlayFreeBuild();
            Command("press 440 900 640 900");
            Command("release");
            Frames(0.5f);
            for (int i = 0; i < 2; i++)
            {
                GameInput.TouchState finger = GameInput.Instance.GetTouchState(i);
                Assert.False(finger.Pressed || finger.JustReleased);
            }
        }

        // J15: the toggle opens the toolbar; a long press on a locked tool shows why it is
        // locked, until the finger lifts.
        [Fact]
        public void TheToolbarOpensAndALockedToolTellsWhy()
        {
            PlayFreeBuild();
            Click("Build");
            Assert.NotNull(Active("Toolbar"));
            Assert.False(HudBuildButtons.Instance.GetToolButton(HudBuildButtons.ToolMode.BuildBlock, BlockType.SpecialBuilding).Enabled);
            Command("press " + ScreenPointOf("SpecialBuilding"));
            Frames(1f);
            Assert.NotNull(Active("Tooltip"));
            Assert.Contains("Reach the next milestone height to build it.", Host.Commands.Show());
            Command("release");
            Frames(0.5f);
            Assert.Null(Active("Tooltip"));
        }

        // J16, J33: a house is built where the finger lifts and the build goal's banner counts it.
        [Fact]
        public void AHouseIsBuiltWhereReleasedAndItsGoalCountsIt()
        {
            PlayFreeBuild();
            Residential house = BuildHouseAt(OverPlatform);
            Assert.NotNull(house);
            Assert.InRange(house.transform.position.x, -0.5f, 0.5f);
            Assert.InRange(house.transform.position.y, 0f, 1.5f);
            Assert.Contains("1/2", Host.Commands.Show());
        }

        // J16's rules: nothing is built on a block, below the ground or above the height limit.
        [Fact]
        public void NothingIsBuiltOnABlockBelowTheGroundOrAboveTheLimit()
        {
            PlayFreeBuild();
            Residential house = BuildHouseAt(OverPlatform);
            int blocks = UnityEngine.Object.FindObjectsOfType<BaseBlock>().Length;
            string aboveLimit = ScreenOf(new Vector3(2f, MainLoop.Instance.HeightLimit + 0.3f, 0f));
            foreach (string spot in new[] { ScreenOf(house.transform.position), "700 300", aboveLimit })
            {
                Command("press " + spot);
                Command("release");
            }
            Frames(1f);
            Assert.Equal(blocks, UnityEngine.Object.FindObjectsOfType<BaseBlock>().Length);
        }

        // J17, J13: the demolish tool held on a house shakes the camera while it drills and as
        // it blows the house up, and the camera is back where it was once the shake ends; a block
        // that is not erasable stays.
        [Fact]
        public void HoldingDemolishBlowsUpOnlyErasableBlocks()
        {
            PlayFreeBuild();
            Residential house = BuildHouseAt(OverPlatform);
            Residential kept = BuildHouseAt(ScreenOf(new Vector3(2.5f, 0.5f, 0f)));
            kept.m_isErasable = false;
            Frames(4f);
            SelectTool("Demolish");
            Vector3 rest = Camera.main.transform.position;
            Command("press " + ScreenOf(house.transform.position));
            bool drillShook = false;
            for (int i = 0; i < 120 && house != null; i++)
            {
                Frames(0f);
                drillShook |= Camera.main.transform.position != rest;
            }
            Assert.True(drillShook);
            Assert.True(house == null);
            Vector3 exploding = Camera.main.transform.position;
            Frames(0f);
            Assert.NotEqual(exploding, Camera.main.transform.position);
            Command("release");
            Command("press " + ScreenOf(kept.transform.position));
            Frames(1.5f);
            Command("release");
            Frames(1f);
            Assert.True(kept != null);
            Assert.True(Camera.main.transform.position == rest);
        }

        // J33: a won goal pays its coins once, and the goal that required it is picked next.
        [Fact]
        public void AWonGoalPaysOnceAndUnlocksTheNextGoal()
        {
            PlayFreeBuild();
            int coins = ProgressionManager.Instance.GetCreditsCount();
            BuildHouseAt(OverPlatform);
            Frames(4f);
            BuildHouseAt(ScreenOf(new Vector3(2.5f, 0.5f, 0f)));
            Frames(15f);
            Assert.Equal(coins + 20, ProgressionManager.Instance.GetCreditsCount());
            Assert.True(MainLoop.Instance.HasWonGameSessionGoal("build_houses"));
            Frames(10f);
            Assert.Equal(coins + 20, ProgressionManager.Instance.GetCreditsCount());
            string screen = Host.Commands.Show();
            Assert.Contains("Reach a height of 30 m", screen);
            Assert.DoesNotContain("Build 2 Houses", screen);
        }

        // J35: the advisor explains a block type the first time its tool is chosen, only once.
        [Fact]
        public void TheAdvisorExplainsABlockTypeOnce()
        {
            PlayFreeBuild();
            const string text = "Houses fill with people when they have power and jobs nearby.";
            SelectTool("Residential");
            Frames(0.2f);
            Assert.True(Advisor.Instance.IsIdle() == false);
            Frames(10f);
            Assert.True(Advisor.Instance.IsIdle());
            SelectTool("Office");
            Frames(10f);
            SelectTool("Residential");
            Frames(3f);
            Assert.DoesNotContain(text, Host.Commands.Show());
        }

        // The approval rating moves toward its target by at most its step per check.
        [Fact]
        public void ApprovalMovesTowardItsTargetByAtMostItsStep()
        {
            PlayFreeBuild();
            BuildHouseAt(OverPlatform);
            BuildAt<PowerPlant>(ScreenOf(new Vector3(1.5f, 0.5f, 0f)));
            Frames(1.5f);
            GlobalConfig config = ProgressionManager.Instance.GetGlobalConfig();
            float rating = ApprovalRatingManager.Instance.GetRating();
            float target = config.BaseApprovalRating * ResidentialManager.Instance.AverageHappinessFactor;
            Assert.NotEqual(target, rating);
            Frames(config.ApprovalCheckTime * 3.5f);
            float moved = ApprovalRatingManager.Instance.GetRating() - rating;
            Assert.Equal(Math.Sign(target - rating), Math.Sign(moved));
            Assert.InRange(Math.Abs(moved), config.MaxRatingChangePerCheck, 3 * config.MaxRatingChangePerCheck + 0.01f);
        }
    }
}
