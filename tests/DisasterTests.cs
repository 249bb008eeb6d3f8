// The disasters and the stations' choppers, through the FreeBuild scene as the start builds it and
// the frame loop: the disaster bar, fires, riots, robberies, fallen citizens, earthquakes,
// meteorites, air traffic, the alerts and the choppers that end the incidents.
using System.Collections.Generic;
using System.Linq;
using Balancity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DisasterTests : GameTest
    {
        // Opens the disaster bar and presses a disaster's button.
        static void Provoke(string disaster)
        {
            if (Active("DisasterBar") == null)
            {
                Click("Disasters");
            }
            Click(disaster);
        }

        // Taps an incident where the screen shows it now, the toolbar closed.
        internal static void TapOn(Component target)
        {
            if (Active("Toolbar") != null)
            {
                Click("Build");
            }
            Command("tap " + LevelTests.ScreenOf(target.transform.position));
        }

        // J31, J24, J22 (stations): the bar's fire sets a block on fire and its alert shows; the
        // alert glides the camera to it; a tap sends the fire station's chopper, which flies to it,
        // puts it out and flies back, and the alert clears.
        [Fact]
        public void AFireTappedIsPutOutByTheFireStationsChopper()
        {
            PlayFreeBuild();
            FireStation station = LevelTests.BuildAt<FireStation>(At(-3f, 0.5f));
            BaseBlock house = LevelTests.BuildAt<Residential>(At(2f, 0.5f));
            Chopper chopper = Object.FindObjectOfType<Chopper>();
            Vector3 home = station.transform.position + new Vector3(0f, 2f, 0f);
            Assert.Equal(home, chopper.transform.position);
            Provoke("Fire");
            Assert.True(house.IsInFire());
            Assert.NotNull(Active("AlertFire"));
            Click("AlertFire");
            Frames(2f);
            Assert.Equal(2f, Camera.main.transform.position.x, 0);
            TapOn(house);
            Frames(0.3f);
            Assert.NotEqual(home, chopper.transform.position);
            Frames(2f);
            Assert.False(house.IsInFire());
            Assert.Null(Active("AlertFire"));
            Frames(2f);
            Assert.Equal(home, chopper.transform.position);
        }

        // J25, J27: the bar's riot gathers protesters on a platform with its alert; tapped, the
        // police chopper disperses them, leaving a fallen protester and the health alert; tapped,
        // the hospital's chopper rescues them and the alerts clear.
        [Fact]
        public void ARiotIsDispersedAndItsFallenProtesterRescued()
        {
            PlayFreeBuild();
            LevelTests.BuildAt<PoliceStation>(At(-3f, 0.5f));
            LevelTests.BuildAt<Hospital>(At(3f, 0.5f));
            Provoke("Riot");
            Riot riot = Object.FindObjectOfType<Riot>();
            Assert.NotNull(Active("AlertRiot"));
            TapOn(riot);
            Frames(3f);
            Assert.Null(Object.FindObjectOfType<Riot>());
            Assert.Null(Active("AlertRiot"));
            FallenCitizen protester = Object.FindObjectOfType<FallenCitizen>();
            Assert.NotNull(Active("AlertHealth"));
            TapOn(protester);
            Frames(3f);
            Assert.Null(Object.FindObjectOfType<FallenCitizen>());
            Assert.Null(Active("AlertHealth"));
        }

        // J26: the bar's robbery puts a robber beside the robbed citizen on a platform with the
        // crime alert; tapped, the police chopper takes the robber and the alert clears.
        [Fact]
        public void ARobberyIsEndedByThePoliceChopper()
        {
            PlayFreeBuild();
            LevelTests.BuildAt<PoliceStation>(At(-3f, 0.5f));
            // A spot without room for the robbed citizen gives no robbery: the player presses again.
            for (int i = 0; i < 10 && Object.FindObjectOfType<Robbery>() == null; i++)
            {
                Provoke("Robbery");
            }
            Robbery robbery = Object.FindObjectOfType<Robbery>();
            Assert.True((robbery.transform.position - robbery.m_citizen.transform.position).magnitude <= 1.5f);
            Assert.NotNull(Active("AlertCrime"));
            TapOn(robbery);
            Frames(3f);
            Assert.Null(Object.FindObjectOfType<Robbery>());
            Assert.Null(Active("AlertCrime"));
        }

        // J28: the bar's earthquake shakes the camera at once; halfway, fires start on the blocks
        // and citizens fall from the houses; then it ends.
        [Fact]
        public void AnEarthquakeShakesTheCityAndStartsFires()
        {
            PlayFreeBuild();
            Create<Residential>(BlockType.Residential, 2f, 0.5f);
            Create<BaseBlock>(BlockType.Basic, -2f, 0.5f);
            Vector3 rest = Camera.main.transform.position;
            Provoke("Earthquake");
            Assert.True(EarthquakeManager.Instance.IsEarthquakeActive());
            bool shook = false;
            for (int i = 0; i < 30; i++)
            {
                Frames(1f / 60f);
                shook |= Camera.main.transform.position != rest;
            }
            Assert.True(shook);
            Frames(10f);
            Assert.Equal(2, FireMgr.Instance.GetFireCount());
            Assert.NotNull(Object.FindObjectOfType<FallenCitizen>());
            Assert.False(EarthquakeManager.Instance.IsEarthquakeActive());
        }

        // J29: the bar's meteorite falls toward the platforms and hits the city: its impact
        // plays, and then it is gone.
        [Fact]
        public void AMeteoriteFallsAndHitsTheCity()
        {
            PlayFreeBuild();
            Provoke("Meteorite");
            Meteorite meteorite = Object.FindObjectOfType<Meteorite>();
            float start = meteorite.transform.position.y;
            bool impact = false;
            for (int i = 0; i < 600 && !impact; i++)
            {
                Frames(1f / 60f);
                impact = Object.FindObjectsOfType<ParticleSystemEffect>().Any(e => e.name.StartsWith("MeteoriteImpact"));
            }
            Assert.True(impact);
            Assert.True(meteorite == null || meteorite.transform.position.y < start);
            Frames(3f);
            Assert.Null(Object.FindObjectOfType<Meteorite>());
        }

        // J30: no plane comes while the level has no tunnel; after one is built a plane enters,
        // docks in it and leaves; the next one, tapped, is shot down.
        [Fact]
        public void PlanesDockInTheTunnelAndATapShootsOneDown()
        {
            PlayFreeBuild();
            var events = new List<PlaneManager.PlaneEvent>();
            PlaneManager.Instance.OnPlaneEvent += (plane, planeEvent) => events.Add(planeEvent);
            Frames(8f);
            Assert.Null(Object.FindObjectOfType<Airplane>());
            LevelTests.BuildAt<PlaneTunnel>(At(2f, 0.5f));
            Frames(6f);
            Assert.Equal(PlaneManager.PlaneEvent.EnterLevel, events.First());
            Frames(5f);
            Assert.Contains(PlaneManager.PlaneEvent.ArriveToPlaneTunnel, events);
            Assert.Contains(PlaneManager.PlaneEvent.DepartFromPlaneTunnel, events);
            Frames(8f);
            Assert.Equal(2, events.Count(e => e == PlaneManager.PlaneEvent.EnterLevel));
            TapOn(Object.FindObjectOfType<Airplane>());
            Assert.Equal(PlaneManager.PlaneEvent.Killed, events.Last());
        }

        // J24: no fire without a block that can burn: none on an empty level, none near a fire
        // station; one farther away catches fire.
        [Fact]
        public void AFireNeedsABlockAwayFromAFireStation()
        {
            PlayFreeBuild();
            Provoke("Fire");
            Assert.Equal(0, FireMgr.Instance.GetFireCount());
            Create<FireStation>(BlockType.FireStation, -3f, 0.5f);
            BaseBlock near = Create<BaseBlock>(BlockType.Basic, -1f, 0.5f);
            Frames(2f);
            Provoke("Fire");
            Assert.Equal(0, FireMgr.Instance.GetFireCount());
            BaseBlock far = Create<BaseBlock>(BlockType.Basic, 2f, 0.5f);
            Frames(2f);
            Provoke("Fire");
            Assert.True(far.IsInFire());
            Assert.False(near.IsInFire());
        }

        // J24: a fire nobody puts out burns its block down.
        [Fact]
        public void AnUnattendedFireBurnsItsBlockDown()
        {
            PlayFreeBuild();
            BaseBlock block = Create<BaseBlock>(BlockType.Basic, 2f, 0.5f);
            Provoke("Fire");
            Frames(55f);
            Assert.True(block != null && block.IsInFire());
            Frames(6f);
            Assert.True(block == null);
        }

        // J25: while the approval level's riot factor is 0 no riot is scheduled; when the
        // approval falls to a level with riots, they are scheduled again.
        [Fact]
        public void RiotsComeBackWhenTheApprovalFallsToALevelWithRiots()
        {
            PlayFreeBuild();
            Assert.Equal(0f, Host.Build.Get<float>(RiotManager.Instance, "m_nextRiotTimeStamp"));
            Provoke("Robbery");
            Provoke("Robbery");
            Provoke("Robbery");
            Frames(10f);
            Assert.True(ApprovalRatingManager.Instance.GetLevel().m_riotsFrequencyFactor > 0f);
            Assert.True(Host.Build.Get<float>(RiotManager.Instance, "m_nextRiotTimeStamp") > Time.time);
        }

        // J26: a robbery needs a spot on a platform with room for the robbed citizen beside the
        // robber.
        [Fact]
        public void NoRobberyWithoutASpotOnAPlatform()
        {
            PlayFreeBuild();
            foreach (Platform platform in Object.FindObjectsOfType<Platform>())
            {
                platform.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 1f);
            }
            for (int i = 0; i < 5; i++)
            {
                Provoke("Robbery");
            }
            Assert.Equal(0, RobberyManager.Instance.GetRobberiesCount());
        }

        // J31: a target tapped with no station of its kind: the advisor says which to build.
        [Fact]
        public void ATargetWithoutItsStationMakesTheAdvisorSaySo()
        {
            PlayFreeBuild();
            BaseBlock block = Create<BaseBlock>(BlockType.Basic, 2f, 0.5f);
            Provoke("Fire");
            Frames(10f);
            TapOn(block);
            Frames(3f);
            Assert.Contains("Build a fire station to put out fires.", Host.Commands.Show());
            Assert.True(block.IsInFire());
        }

        // J29: meteorites come only once the population is over the minimum, and only while the
        // level is played.
        [Fact]
        public void MeteoritesComeOnlyOverThePopulationMinimum()
        {
            PlayFreeBuild();
            LevelConfig.Instance.m_meteoriteFrequencyFactor = 100f;
            Frames(5f);
            Assert.Null(Object.FindObjectOfType<Meteorite>());
            BuildACityOf63();
            Frames(2f);
            Assert.Equal(63, ResidentialManager.Instance.TotalPopulationReal);
            bool fell = false;
            for (int i = 0; i < 50 && !fell; i++)
            {
                Frames(0.1f);
                fell = Object.FindObjectOfType<Meteorite>() != null;
            }
            Assert.True(fell);

            // Once the city has fallen, no more come (the one on its way lands first).
            Object.FindObjectsOfType<Platform>().First().transform.position = new Vector3(-3f, -20f, 0f);
            Frames(8f);
            for (int i = 0; i < 50; i++)
            {
                Frames(0.1f);
                Assert.Null(Object.FindObjectOfType<Meteorite>());
            }
        }

        // A power plant and an office with seven houses: 63 people, over the meteorites' minimum.
        static void BuildACityOf63()
        {
            Create<PowerPlant>(BlockType.PowerPlant, 0f, 0.5f);
            Create<Office>(BlockType.Office, 0f, 1.5f);
            foreach (float x in new[] { -4f, -3f, -2f, -1f, 1f, 2f, 3f })
            {
                Create<Residential>(BlockType.Residential, x, 0.5f);
            }
        }

        // J29, J41: a city left while no meteorite is scheduled and entered again schedules one
        // once its population passes the minimum, with the wait and warning: none falls at once.
        [Fact]
        public void AResumedCityWaitsForItsFirstMeteorite()
        {
            PlayFreeBuild();
            Frames(5f);
            LeaveAndResumeFreeBuild();
            Assert.Null(Active("StartScreen"));
            BuildACityOf63();
            Frames(5f);
            Assert.Equal(63, ResidentialManager.Instance.TotalPopulationReal);
            Assert.Null(Object.FindObjectOfType<Meteorite>());
        }

        // J31: in a challenge the disaster bar is off.
        [Fact]
        public void TheDisasterBarIsOffInAChallenge()
        {
            StartTheGame();
            var challenge = new MissionsConfig.ChallengeInfo { m_levelUID = Host.Scenes.FreeBuildUid, m_unlockables = new Unlockable[0], m_temporatyUnlockables = new Unlockable[0] };
            ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.m_challenges = new[] { challenge };
            Click("Accept");
            Click("Play");
            Frames(2f);
            Assert.True(LevelConfig.Instance.IsChallenge);
            Assert.Contains("Disasters [button, off]", Host.Commands.Show());
        }
    }
}
