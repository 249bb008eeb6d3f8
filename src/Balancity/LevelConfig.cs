/*
 * Holds a level's settings and runs its level script. SingletonAwake finds the level's challenge
 * entry and gathers unlockables. Start pushes gravity, powerup buttons and camera limits into
 * physics, the HUD and CameraController. RunLevelScript runs each BaseStep below this object in
 * hierarchy order. Steps such as LevelConfigStep change these fields while the script runs. Save
 * and Load carry them, plus a checkpoint counter that lets a loaded level resume the script.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Balancity.LevelScript;

namespace Balancity
{
	public class LevelConfig : MonoSingleton<LevelConfig> {

		// Minimum data needed to build a level
		public string m_levelUID;
		public AudioClip m_music;
		public BlocksSetup m_blocksSetup;
		public MilestoneSetup m_milestoneSetup;
		public bool m_treeRemovalEnabled = true;
		public bool m_cameraMovementEnabled = true;
		public bool m_limitCameraHorizontally;
		public bool m_limitCameraVertically;
		public bool m_usesGlobalFreebuildGlobal;
		public bool m_useConcurrentGoalsLimit;
		public Vector2 m_cameraStartPos;
		public float m_cameraStartZoom = 7f;
		public Vector2 m_overrideCameraVerticalLimits;
		public Vector2 m_overrideCameraHorizontalLimits;
		public Vector2 m_overrideCameraZoomLimits;
		public bool m_manualRewindCheckpoints;
		public bool m_showAdWhenFinished;

		// Use height for coins
		[Header("Height Stuff")]
		public bool m_useHeightBaseForCoins;
		public float m_heighBaseForCoins;

		// Goals
		[Header("Level goals")]
		[Tooltip("If a main goal is defined, the level will be completed when the main goal is done")]
		public GoalBase m_mainGoal;
		public GoalBase[] m_secondaryGoals;

		// Powers
		[SerializeField] private bool m_powerupsEnabled = true;
		[SerializeField] private Vector2 m_gravityDirection = Vector2.down;
		// Save management

		public bool m_autoSave { get; set; }

		/// <summary>
		/// Start and Load assign through this setter, so the HUD powerup buttons follow the value.
		/// The setter needs BaseMenuManager.Instance to be a HudMenuManager.
		/// </summary>
		public bool PowerupsEnabled
		{
			get { return m_powerupsEnabled; }
			set 
			{ 
				m_powerupsEnabled = value;
				HudMenuManager mgr = (HudMenuManager)BaseMenuManager.Instance;
				mgr.m_powerupButtons.SetActive(value);
			}
		}

		/// <summary>
		/// Assigning the field alone would leave Physics2D gravity unchanged; the setter applies
		/// it.
		/// </summary>
		public Vector2 GravityDirection
		{
			get { return m_gravityDirection; }
			set
			{ 
				m_gravityDirection = value;
				SetGravityDirection(value);
			}
		}

		public static void SetGravityDirection(Vector2 gravityDirection)
		{
			// Scales without normalising: Vector2.down gives (0, -10), and (0, -2) gives (0, -20).
			Physics2D.gravity = gravityDirection * 10f;
		}

		// Disasters
		public bool m_useMaxHeight = true;

		[Header("Disaster factors")]
		public bool m_firesEnabled = true;
		public float m_firesFrequencyFactor = 1f;
		public bool m_riotsEnabled = true;
		public float m_riotsFrequencyFactor = 1f;
		public bool m_robberiesEnabled = true;
		public float m_robberiesFrequencyFactor = 1f;
		public bool m_earthquakesEnabled = true;
		public float m_earthquakesFrequencyFactor = 1f;
		public float m_earthquakesDurationFactor = 1f;
		public float m_earthquakesIntensityFactor = 1f;
		public bool m_meteoritesEnabled = false;
		public float m_meteoriteFrequencyFactor = 1f;
        public bool m_smogEnabled = false;
        [Tooltip("This number is how many power plant are needed to reach max opacity")]
		public float m_smogPowerPlantFactor = 10f;

		// Level script
		private int m_lastCheckpointIdx = -1;

		/// <summary>
		/// Set in SingletonAwake. Null means the level is not a challenge, which is what
		/// IsChallenge, IsFreeBuildLevel and HasMaxHeightLeaderboard derive from.
		/// </summary>
		private MissionsConfig.ChallengeInfo m_challengeInfo;
		public BlocksSetup GetBlocksSetup()
		{
			return m_blocksSetup;
		}

		public string ScenarioName
		{
			get { return m_levelUID; }
		}

		public MissionsConfig.ChallengeInfo ChallangeInfo
		{
			get { return m_challengeInfo; }
		}

		public bool IsChallenge
		{
			get { return m_challengeInfo != null; }
		}

		public bool IsFreeBuildLevel
		{
			get { return !IsChallenge; }
		}

		public bool HasMaxHeightLeaderboard
		{
			get { return IsFreeBuildLevel; }
		}

		// Not to be serialized
		private HashSet<Unlockable> m_unlockables;

		public bool IsUnlocked(Unlockable unlockable)
		{
			return m_unlockables.Contains(unlockable);
		}

		/// <summary>
		/// The set collects three groups of unlockables: the current challenge's, when
		/// m_unlockablesWhilePlaying is set; those of every finished challenge; and the current
		/// challenge's temporary ones. The HashSet keeps repeats once. IsUnlocked needs this to
		/// have run.
		/// </summary>
		protected override void SingletonAwake()
		{
			// Collect unlockables
			base.SingletonAwake();
			m_unlockables = new HashSet<Unlockable>();
			MissionsConfig missionsConfig = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration;

			m_challengeInfo = missionsConfig.GetChallengeInfo(m_levelUID);

			if (m_challengeInfo != null && m_challengeInfo.m_unlockablesWhilePlaying)
			{
				CacheChallengeUnlockables(m_challengeInfo);
			}
			
			foreach (MissionsConfig.ChallengeInfo ci in missionsConfig.GetChallengesInfo())
			{
				if (ProgressionManager.Instance.HasFinishedLevel(ci.m_levelUID))
				{
					CacheChallengeUnlockables(ci);
				}
			}

			if (IsChallenge)
			{
				foreach (Unlockable unlockable in m_challengeInfo.m_temporatyUnlockables)
				{
					m_unlockables.Add(unlockable);
				}
			}

			// Free-build levels start with autosave on, challenges with it off; steps or Load may
			// change it.
			m_autoSave = IsFreeBuildLevel;
		}

		private void CacheChallengeUnlockables(MissionsConfig.ChallengeInfo ci)
		{
			foreach (Unlockable unlockable in ci.m_unlockables)
			{
				m_unlockables.Add(unlockable);
			}
		}

		/// <summary>
		/// RunSteps reads the checkpoint counter once when it starts, so Load must come first for a
		/// restored checkpoint to count.
		/// </summary>
		public void RunLevelScript()
		{
			StartCoroutine(RunSteps());
		}

		/// <summary>
		/// Goes through the setters so physics gravity and the HUD match the serialized values.
		/// </summary>
		private void Start () 
		{
			GravityDirection = m_gravityDirection;
			PowerupsEnabled = m_powerupsEnabled;

			// A zero vector means no override: (0, 0) keeps the CameraController's limits, and any
			// non-zero pair replaces them.
			if (m_overrideCameraHorizontalLimits.sqrMagnitude > 0f)
			{
				MonoSingleton<CameraController>.Instance.m_horizontalLimits = m_overrideCameraHorizontalLimits;
			}

			if (m_overrideCameraVerticalLimits.sqrMagnitude > 0f)
			{
				MonoSingleton<CameraController>.Instance.m_verticalLimits = m_overrideCameraVerticalLimits;
			}

			if (m_overrideCameraZoomLimits.sqrMagnitude > 0f)
			{
				MonoSingleton<CameraController>.Instance.m_zoomLimits = m_overrideCameraZoomLimits;
			}
		}
		
		/// <summary>
		/// The counter is the number of checkpoints passed minus one. A value left by Load becomes
		/// the skip target, and the counter restarts at -1. Example: a saved 1 skips everything
		/// before the second CheckpointStep, then runs it and all later steps.
		/// </summary>
		private IEnumerator RunSteps()
		{
			BaseStep[] steps = GetComponentsInChildren<BaseStep>();

			int skipUntilCheckpointIdx = -1;

			if (m_lastCheckpointIdx >= 0)
			{
				skipUntilCheckpointIdx = m_lastCheckpointIdx;
				m_lastCheckpointIdx = -1;
			}

			foreach (BaseStep step in steps)
			{
				// Exact type match, so a subclass of CheckpointStep would not advance the counter.
				if (step.GetType() == typeof(CheckpointStep))
				{
					m_lastCheckpointIdx++;
				}

				// A skipped step's UnlockGoals are not started either.
				if (m_lastCheckpointIdx < skipUntilCheckpointIdx)
				{
					continue;
				}

				UnlockGoal[] unlockGoals = step.gameObject.GetComponents<UnlockGoal>();
				foreach(UnlockGoal ug in unlockGoals){
					if(ug != null){
						// Delays add up and hold the step back: delays of 1 and 2 start the goals
						// about 1 s and 3 s after the step is reached.
						if (ug.m_delay > 0)
						{
							yield return new WaitForSeconds(ug.m_delay);
						}
						ug.StartGoal();
					}
				}


				// Unity runs a yielded enumerator as a nested coroutine, so the next step starts
				// only once this Run finishes.
				yield return step.Run();
			}
		}

		[System.Serializable]
		public class SavingData
		{
			/// <summary>
			/// A new SavingData reads as a finished script; Save always writes false.
			/// </summary>
			public bool m_playedScript = true;
			public int m_lastCheckpointIdx = -1;
			public bool m_treeRemovalEnabled;
			public bool m_cameraMovementEnabled;
			public bool m_cameraHorizontalLock;
			public bool m_cameraVerticalLock;

			public bool m_autoSave;
			public bool m_powerupButtons;

			public bool m_fires;
			public bool m_riots;
			public bool m_robberies;
			public bool m_upsideDownGravity;
			public float m_gravityDirectionX;
			public float m_gravityDirectionY;
		}

		public LevelConfig.SavingData Save()
		{
			return new LevelConfig.SavingData()
			{
				m_playedScript = false,
				m_lastCheckpointIdx = m_lastCheckpointIdx,
				m_treeRemovalEnabled = m_treeRemovalEnabled,
				m_cameraMovementEnabled = m_cameraMovementEnabled,
				m_cameraHorizontalLock = m_limitCameraHorizontally,
				m_cameraVerticalLock = m_limitCameraVertically,
				m_autoSave = m_autoSave,
				m_powerupButtons = m_powerupsEnabled,
				m_fires = m_firesEnabled,
				m_riots = m_riotsEnabled,
				m_robberies = m_robberiesEnabled,
				m_upsideDownGravity = false,
				m_gravityDirectionX = m_gravityDirection.x,
				m_gravityDirectionY = m_gravityDirection.y
			};
		}

		/// <summary>
		/// If m_playedScript is true, only the counter is set, to 10000; RunSteps then skips every
		/// step unless the script has more than 10000 checkpoints. Otherwise the saved flags and
		/// counter come back, with powerups and gravity restored through their setters.
		/// </summary>
		public void Load(LevelConfig.SavingData fsd)
		{
			if (fsd.m_playedScript)
			{
				m_lastCheckpointIdx = 10000;
			}
			else
			{
				m_lastCheckpointIdx = fsd.m_lastCheckpointIdx;

				m_treeRemovalEnabled = fsd.m_treeRemovalEnabled;
				m_cameraMovementEnabled = fsd.m_cameraMovementEnabled;
				m_limitCameraHorizontally = fsd.m_cameraHorizontalLock;
				m_limitCameraVertically = fsd.m_cameraVerticalLock;
				m_autoSave = fsd.m_autoSave;
				PowerupsEnabled = fsd.m_powerupButtons;
				m_firesEnabled = fsd.m_fires;
				m_riotsEnabled = fsd.m_riots;
				m_robberiesEnabled = fsd.m_robberies;

				if (fsd.m_upsideDownGravity)
				{
					// Keep supporting the old savings sort of
					GravityDirection = Vector2.up;
				}
				else if (fsd.m_gravityDirectionX == 0f && fsd.m_gravityDirectionY == 0f)
				{
					// A save from before the direction fields reads zero for both: gravity pulls down.
					GravityDirection = Vector2.down;
				}
				else
				{
					// Example: a saved (1, 0) gives a physics gravity of (10, 0).
					GravityDirection = new Vector2(fsd.m_gravityDirectionX, fsd.m_gravityDirectionY);
				}
			}
		}
	}
}
