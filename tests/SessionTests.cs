// Power-ups, pause, the city's fall and the tally screen, the autosave and the rewind, through
// the free build as the start builds it and the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Balancity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SessionTests : GameTest
    {
        static int Charges(Powerup.EPowerupType type)
        {
            return ProgressionManager.Instance.GetPowerupCount(type);
        }

        // Charges the player owns, as the bar shows them.
        static void GiveCharges(Powerup.EPowerupType type, int count)
        {
            ProgressionManager.Instance.AddPowerups(type, count);
            MonoBehaviour manager = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().First(b => b.GetType().Name == "PowerupMgr");
            manager.GetType().GetMethod("UpdatePowerupValues").Invoke(manager, null);
        }

        // J10, J32: a power-up with no charge opens its pack, which sells three charges for
        // coins and starts it at once: time slows under a grey screen; when its time runs out,
        // the charge is used.
        [Fact]
        public void ASlowDownPackIsBoughtAndRunsOut()
        {
            PlayFreeBuild();
            Assert.Contains("SlowDown(Clone) [button]", Host.Commands.Show());
            Click("SlowDown(Clone)");
            Assert.Contains("\"x3\"", Host.Commands.Show());
            Click("Buy");
            Frames(1f);
            Assert.Equal(200, ProgressionManager.Instance.GetCreditsCount());
            Assert.Equal(0.05f, Time.timeScale, 3);
            Assert.True(Camera.main.GetComponent<GameOverGrayscale>().enabled);
            Assert.Equal(3, Charges(Powerup.EPowerupType.SlowDown));
            Frames(11f);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(2, Charges(Powerup.EPowerupType.SlowDown));
        }

        // J32: a timed power-up stopped before its time is up keeps its charge.
        [Fact]
        public void APowerupStoppedEarlyKeepsItsCharge()
        {
            PlayFreeBuild();
            GiveCharges(Powerup.EPowerupType.Heavy, 1);
            Platform platform = UnityEngine.Object.FindObjectsOfType<Platform>().First();
            float mass = platform.GetComponent<Rigidbody2D>().mass;
            Click("Heavy(Clone)");
            Frames(1f);
            Assert.True(platform.GetComponent<Rigidbody2D>().mass > mass);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<PwrpHeavyChain>());
            Click("Heavy(Clone)");
            Frames(2f);
            Assert.Equal(mass, platform.GetComponent<Rigidbody2D>().mass, 1);
            Assert.Equal(1, Charges(Powerup.EPowerupType.Heavy));
        }

        // J32: the move power-up needs a block; held on one, its claw takes it, and the block
        // follows the claw where the finger takes it and stays there.
        [Fact]
        public void TheClawCarriesABlockToANewPlace()
        {
            PlayFreeBuild();
            GiveCharges(Powerup.EPowerupType.Move, 1);
            Click("Move(Clone)");
            Assert.False(Active("Move(Clone)").GetComponent<PwrpMove>().IsPowerupActive());
            BaseBlock block = BlockTakenByTheClaw();
            Command("press " + LevelTests.ScreenPointOf("Claw"));
            Command("move " + LevelTests.ScreenPointOf("Claw").Split(' ')[0] + " 1200");
            Frames(0.5f);
            Command("release");
            Frames(1f);
            Assert.True(block.transform.position.y > 2f);
            Assert.Equal(0, Charges(Powerup.EPowerupType.Move));
        }

        // Builds a block and holds the move power-up on it, so that its claw takes it.
        static BaseBlock BlockTakenByTheClaw()
        {
            BaseBlock block = LevelTests.BuildAt<BaseBlock>(At(-2f, 0.5f));
            Click("Build");
            Click("Move(Clone)");
            Frames(0.5f);
            Command("press " + At(-2f, 0.5f));
            Frames(1f);
            Command("release");
            return block;
        }

        // J32: the move power-up stopped once its claw has taken a block, before the claw is
        // touched, leaves the block to physics again.
        [Fact]
        public void AMoveStoppedBeforeTheClawIsTouchedLetsTheBlockGo()
        {
            PlayFreeBuild();
            GiveCharges(Powerup.EPowerupType.Move, 1);
            BaseBlock block = BlockTakenByTheClaw();
            Click("Move(Clone)");
            Assert.False(Active("Move(Clone)").GetComponent<PwrpMove>().IsPowerupActive());
            Assert.False(block.GetComponent<Rigidbody2D>().isKinematic);
        }

        // J32, J42: the rewind is off until the city has a snapshot 5 seconds old; then it brings
        // the city back to it, a block built since gone, and uses its charge.
        [Fact]
        public void TheRewindPowerupBringsTheCityBack()
        {
            PlayFreeBuild();
            GiveCharges(Powerup.EPowerupType.Rewind, 1);
            Click("Rewind(Clone)");
            Assert.Equal(1, Charges(Powerup.EPowerupType.Rewind));
            LevelTests.BuildAt<BaseBlock>(At(-2f, 0.5f));
            Frames(12f);
            LevelTests.BuildAt<BaseBlock>(At(2f, 0.5f));
            Click("Rewind(Clone)");
            Frames(4f);
            Assert.Equal(0, Charges(Powerup.EPowerupType.Rewind));
            Assert.Equal(-2f, UnityEngine.Object.FindObjectsOfType<BaseBlock>().Single().transform.position.x, 1);
        }

        // The city's fall, as a user of the start plays it: the left platform put into the kill
        // zone below.
        static void DropAPlatform()
        {
            Command("place PlatformLeft -3 -20");
            Frames(0.5f);
        }

        // J38, J39: a platform falling into the kill zone ends the game: the camera shakes, the
        // screen fades grey, the newspaper tells the city's name, population and height, then the
        // tally screen opens (the game no longer pausing); its rewind for coins brings the city
        // back a few seconds.
        [Fact]
        public void TheCitysFallEndsInTheTallyScreenWhoseRewindBringsItBack()
        {
            PlayFreeBuild();
            LevelTests.BuildAt<BaseBlock>(At(2f, 0.5f));
            Frames(12f);
            Vector3 rest = Camera.main.transform.position;
            DropAPlatform();
            Assert.Equal(MainLoop.MainLoopState.GameOver, MainLoop.Instance.State);
            Assert.NotEqual(rest, Camera.main.transform.position);
            Frames(2f);
            Assert.Equal(1f, Camera.main.GetComponent<GameOverGrayscale>().m_magnitude);
            string newspaper = Host.Commands.Show();
            Assert.Contains("Free City collapses!", newspaper);
            Assert.Contains("0 citizens left homeless.", newspaper);
            Assert.Contains("Free City had reached 0 m.", newspaper);
            Frames(4f);
            Assert.NotNull(Active("TallyScreenPanel(Clone)"));
            Assert.False(MainLoop.Instance.IsPaused());
            Click("RewindCoins");
            Frames(4f);
            Assert.Equal(300, ProgressionManager.Instance.GetCreditsCount());
            Assert.Equal(MainLoop.MainLoopState.Playing, MainLoop.Instance.State);
            Assert.Equal(-3f, UnityEngine.Object.FindObjectsOfType<Platform>().Min(p => p.transform.position.x), 1);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<BaseBlock>());
        }

        // J38: during the tutorial a fall reloads the level instead of the tally screen.
        [Fact]
        public void ATutorialFallReloadsTheLevel()
        {
            StartTheGame();
            Click("Accept");
            Click("Play");
            Frames(2f);
            Click("Start");
            LevelTests.BuildAt<Residential>(At(2f, 0.5f));
            DropAPlatform();
            Frames(3f);
            Click("GameOverPanel");
            Frames(4f);
            Assert.Null(Active("TallyScreenPanel(Clone)"));
            Assert.Equal(MainLoop.MainLoopState.Playing, MainLoop.Instance.State);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Residential>());
        }

        // J43: the pause button stops the level and Resume goes on; Restart starts it afresh;
        // Main menu leaves it.
        [Fact]
        public void PauseResumesRestartsOrLeaves()
        {
            PlayFreeBuild();
            LevelTests.BuildAt<BaseBlock>(At(2f, 0.5f));
            Click("Pause");
            Assert.Equal(0f, Time.timeScale);
            Click("Resume");
            Assert.Equal(1f, Time.timeScale);
            Click("Pause");
            Click("Restart");
            Frames(4f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<BaseBlock>());
            Assert.NotNull(Active("StartScreen"));
            Click("Start");
            Click("Pause");
            Click("MainMenu");
            Frames(4f);
            Assert.NotNull(Active("MainMenuPanel"));
        }

        // J41: a free-build city left for the menu and entered again is where it was: its
        // blocks, a station's chopper that goes on to the fire it was sent to and puts it out,
        // another fire, a fallen citizen, the approval and the goals' progress.
        [Fact]
        public void AFreeBuildCityIsResumedAsItWasLeft()
        {
            PlayFreeBuild();
            LevelTests.BuildAt<FireStation>(At(-3f, 0.5f));
            BaseBlock house = LevelTests.BuildAt<Residential>(At(1f, 0.5f));
            BaseBlock block = LevelTests.BuildAt<BaseBlock>(At(3f, 0.5f));
            FireMgr.Instance.StartFireAtBlock(house);
            FireMgr.Instance.StartFireAtBlock(block);
            FallenCitizenManager.Instance.SpawnCitizenAtPos(new Vector3(0f, 3f, 0f), Vector2.zero);
            Frames(1f);
            float approval = ApprovalRatingManager.Instance.GetRating();
            DisasterTests.TapOn(block);
            LeaveAndResumeFreeBuild();
            Assert.Null(Active("StartScreen"));
            Assert.Equal(3, MainLoop.Instance.BlocksCount);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Chopper>());
            Assert.True(UnityEngine.Object.FindObjectsOfType<BaseBlock>().Single(b => b.transform.position.x > 0f && b.transform.position.x < 2f).IsInFire());
            Assert.False(UnityEngine.Object.FindObjectsOfType<BaseBlock>().Single(b => b.transform.position.x > 2f).IsInFire());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<FallenCitizen>());
            Assert.InRange(ApprovalRatingManager.Instance.GetRating(), approval - 3f, approval + 3f);
            Assert.Contains("1/2", Host.Commands.Show());
        }

        // J41: the autosave is not written while saving is locked (a power-up running); an
        // unreadable one or one older than version 13 gives a clean start.
        [Fact]
        public void TheAutosaveIsWrittenOnlyWhenItMayAndReadOnlyWhenItCan()
        {
            PlayFreeBuild();
            string autosave = Path.Combine(m_saveFolder, "balance_autosave_FreeBuild");
            GiveCharges(Powerup.EPowerupType.SlowDown, 1);
            Click("SlowDown(Clone)");
            File.Delete(autosave);
            Click("Pause");
            Assert.False(File.Exists(autosave));
            Click("Resume");
            Click("SlowDown(Clone)");
            LevelTests.BuildAt<BaseBlock>(At(2f, 0.5f));
            Click("Pause");
            Assert.True(File.Exists(autosave));
            Click("MainMenu");
            Frames(4f);

            File.WriteAllText(autosave, "not a saved city");
            Click("FreeBuild");
            Frames(4f);
            Assert.NotNull(Active("StartScreen"));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<BaseBlock>());

            Type header = typeof(GameState).GetNestedType("SaveGameInfo", BindingFlags.NonPublic);
            object oldVersion = Activator.CreateInstance(header);
            header.GetField("mayor").SetValue(oldVersion, 12);
            using (FileStream file = File.Create(autosave))
            {
#pragma warning disable SYSLIB0011
                new BinaryFormatter().Serialize(file, oldVersion);
#pragma warning restore SYSLIB0011
            }
            Loading.Instance.StartGame(Host.Scenes.FreeBuildUid);
            Frames(4f);
            Assert.NotNull(Active("StartScreen"));
        }

#pragma warning disable SYSLIB0011, SYSLIB0050
        // J41: a city saved before the level's settings kept the gravity's direction (the
        // upside-down flag off) resumes with the gravity pulling down.
        [Fact]
        public void ACitySavedWithoutTheGravityDirectionResumesFallingDown()
        {
            PlayFreeBuild();
            LevelTests.BuildAt<BaseBlock>(At(2f, 0.5f));
            Click("Pause");
            Click("MainMenu");
            Frames(4f);
            string autosave = Path.Combine(m_saveFolder, "balance_autosave_FreeBuild");
            var saved = new List<object>();
            using (FileStream file = File.OpenRead(autosave))
            {
                while (file.Position < file.Length)
                {
                    saved.Add(new BinaryFormatter().Deserialize(file));
                }
            }
            var older = new SurrogateSelector();
            older.AddSurrogate(typeof(LevelConfig.SavingData), new StreamingContext(StreamingContextStates.All), new WithoutGravityDirection());
            using (FileStream file = File.Create(autosave))
            {
                foreach (object part in saved)
                {
                    new BinaryFormatter { SurrogateSelector = older }.Serialize(file, part);
                }
            }
            Click("FreeBuild");
            Frames(4f);
            Assert.Equal(1, MainLoop.Instance.BlocksCount);
            Assert.True(Physics2D.gravity == new Vector2(0f, -10f));
        }

        // Writes a level's settings as a save from before the gravity's direction was kept.
        sealed class WithoutGravityDirection : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (FieldInfo field in obj.GetType().GetFields().Where(f => !f.Name.StartsWith("m_gravityDirection")))
                {
                    info.AddValue(field.Name, field.GetValue(obj), field.FieldType);
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                throw new NotSupportedException();
            }
        }
#pragma warning restore SYSLIB0011, SYSLIB0050

        // J41: a challenge, whose level does not enable it, writes no autosave.
        [Fact]
        public void AChallengeWritesNoAutosave()
        {
            StartTheGame();
            Click("Accept");
            ProgressionManager.Instance.AddFinishedLevel("T01");
            Click("Play");
            Click("Missions");
            Click("challenge_Challenges/Challenge01");
            Frames(2f);
            Click("Start");
            Click("Pause");
            Assert.False(File.Exists(Path.Combine(m_saveFolder, "balance_autosave_Challenges_Challenge01")));
        }
    }
}
