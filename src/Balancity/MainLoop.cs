/*
 * Runs one building level as a Unity singleton. It keeps the registered platforms and blocks in
 * linked lists: one master list of blocks and one list per block type, with each block holding its
 * own nodes. Update handles time scale, the height-limit bar, max-height progress with its coin
 * rewards, smooth block updates and the per-frame manager calls. FixedUpdate moves the level into
 * Playing, counts played time, runs the dependency checks about once per second and restores
 * physics after a load. Milestones advance as special buildings register, and each one sets a
 * height limit from the level config. Game state is captured for autosaves, save slots and a
 * rolling rewind buffer, and LoadGameState rebuilds blocks, platforms and manager state from one
 * of these captures.
 */
using Balancity.Services;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Balancity
{
    /// <summary>
    /// Other code reaches it through MonoSingleton&lt;MainLoop&gt;.Instance. Setup is split between
    /// SingletonAwake, which allocates the lists and managers, and Start, which reads the scene and
    /// level singletons.
    /// </summary>
    public class MainLoop : MonoSingleton<MainLoop>
    {
        /// <summary>
        /// Lifecycle values set through SetMainLoopState. Start enters WaitingForStarts, and
        /// FixedUpdate moves to Playing once loading has finished. LoadGameState passes through
        /// LoadingGameState and back to WaitingForStarts. In GameOver, Update and FixedUpdate skip
        /// most of their work.
        /// </summary>
        public enum MainLoopState
        {
            None,
            WaitingForStarts,
            LoadingGameState,
            Playing,
            Celebration,
            GameOver,
        }

        MainLoopState m_mainLoopState;
        public MainLoopState State { get { return m_mainLoopState; } }

        /// <summary>
        /// Counts FixedUpdate calls outside GameOver. It is used only to wait more than two physics
        /// steps before entering Playing.
        /// </summary>
        int m_steps = 0;
        /// <summary>
        /// Next ID returned by GetNewBlockID, starting at 1. LoadGameState raises it past every
        /// loaded ID so that new blocks do not reuse a saved ID.
        /// </summary>
        int m_blockIDNext = 1;
        /// <summary>
        /// Countdown in physics steps. When it drops from 1 to 0, FixedUpdate calls RestorePhysics.
        /// Zero means idle.
        /// </summary>
        int m_restorePhysics = 0;

        /// <summary>
        /// Kept in registration order. ProcessPlatforms, GetRandomPlatform and the load step all
        /// walk it from the first node.
        /// </summary>
        LinkedList<Platform> m_platforms = new LinkedList<Platform>();

        /// <summary>
        /// Only the keys matter. MarkGameSessionGoalAsWon stores 1, and LoadGameState replaces the
        /// whole dictionary with the saved one.
        /// </summary>
        Dictionary<String, int> m_wonGameSessionGoalsIds = new Dictionary<String, int>();


        /// <summary>
        /// Raised at the end of UnRegisterBlock, after the block has left both of its lists.
        /// </summary>
        public Action<BaseBlock> OnBlockUnregistered;
        /// <summary>
        /// Master list of registered blocks. Each block stores its node (SetBasicBlockListNode), so
        /// UnRegisterBlock removes it without a search.
        /// </summary>
        private LinkedList<BaseBlock> m_buildingBlocks = new LinkedList<BaseBlock>();
        /// <summary>
        /// Blocks whose SmoothUpdate runs every frame from BlocksSmoothUpdate while the level is
        /// not in GameOver.
        /// </summary>
        private LinkedList<BaseBlock> m_blocksSmoothUpdate = new LinkedList<BaseBlock>();
        private LinkedList<EnergyBlock> m_energyBlocks = new LinkedList<EnergyBlock>();
        private LinkedList<Office> m_offices = new LinkedList<Office>();
        /// <summary>
        /// Counts down by the fixed step. When it goes negative, one second is added back and
        /// CheckBlocks runs, so checks run about once per second of scaled physics time.
        /// </summary>
        float m_nextBlockCheckTimer;
		/// <summary>
		/// One list per BlockType index, allocated in SingletonAwake before any block can register.
		/// A registered block sits in exactly its own type list and in m_buildingBlocks.
		/// </summary>
		LinkedList<BaseBlock>[] m_blockListByType;

		// Height
		public int m_currentMilestone = -1;
        /// <summary>
        /// Stays -1 until Start calls SetCurrentMilestone(0).
        /// </summary>
        public int CurrentMilestone { get { return m_currentMilestone; } }
        /// <summary>
        /// Highest height reached, in game units (world y times 10), written through the MaxHeight
        /// setter. m_currentMaxHeight climbs toward it in UpdateMaxHeight, and MaxHeight reads the
        /// rounded current value.
        /// </summary>
        float m_targetMaxHeight;
        float m_currentMaxHeight;
        GameStateRewind m_gsr = new GameStateRewind();
        /// <summary>
        /// World units per second for the height-limit bar's rise. SetNewHeightLimit picks it so
        /// the gap closes in half a second, or sets -1, which makes UpdateHeightLimit snap straight
        /// to the limit.
        /// </summary>
        float m_heightLimitSpeed = 1;
        /// <summary>
        /// Last credit step reached, in game units. Each time the rising max height passes it by
        /// m_heightPerCredit, it moves up one step and coins are paid.
        /// </summary>
        int m_prevMaxHeight;
        /// <summary>
        /// Decays by 4 per second of scaled time down to a floor of 12, and Update writes it to
        /// Physics2D.velocityIterations. For example, after 5 seconds it is 30, and it reaches 12
        /// after 9.5 seconds.
        /// </summary>
        float m_velIterations = 50;
        /// <summary>
        /// Removals from the smooth-update list are deferred to the start of the next pass.
        /// Removing the current node during a pass would end the walk early, because a removed
        /// LinkedListNode has a null Next.
        /// </summary>
        LinkedList<BaseBlock> m_blocksToUnregisterFromSmoothUpdate = new LinkedList<BaseBlock>();
        MergeBlocks m_mergeResidentialBlocks = new MergeBlocks();
        MergeBlocks m_mergeOfficeBlocks = new MergeBlocks();
        /// <summary>
        /// While true, UpdateHeightLimit leaves the bar where it is. A free-build milestone sets
        /// it, and UnblockHeightRuler or entering Playing clears it.
        /// </summary>
        bool m_blockHeightRuler;

        ScenarioBasics m_scenarioBasics;
        Transform m_heightLimitTransform;
        GlobalConfig m_globalConfig;
        /// <summary>
        /// Highest milestone reached, starting at 0. Only a milestone above it triggers fireworks,
        /// progression tokens and celebrations in SetCurrentMilestone.
        /// </summary>
        int m_maxMilestone;

        // Save State
        float m_autoSaveTime = 0;
        /// <summary>
        /// Nesting depth of LockStateSave calls. Autosaves, and snapshots taken through
        /// SaveSnapshot, are refused while it is above zero.
        /// </summary>
        int m_saveStateLocked = 0;
        /// <summary>
        /// Set when the last lock is released, so ProcessAutoSave saves on the next Playing frame
        /// instead of waiting for the 60-second timer.
        /// </summary>
        bool m_autoSaveQueued = false;

        // Result score
        int m_creditsWon = 0;
        /// <summary>
        /// Unscaled seconds spent in Playing, added in FixedUpdate with each step's share clamped
        /// to 0.1 s, so long stalls or app suspensions add little.
        /// </summary>
        float m_playedTime = 0.0f;
        /// <summary>
        /// Time.unscaledTime at the last counted step. It starts at 0, so the first Playing step
        /// adds at most 0.1 s.
        /// </summary>
        float m_lastUnscaledTimestamp = 0.0f;
        public float PlayedTime { get { return m_playedTime; } }

        public int CreditsWon { get { return m_creditsWon; } }
        /// <summary>
        /// No clamping is applied. The total is read back through CreditsWon and restored by
        /// LoadGameState.
        /// </summary>
        public void AddCredits(int amount)
        {
            m_creditsWon += amount;
        }

        int m_powerupsUsed = 0;
        public int PowerupsUsed { get { return m_powerupsUsed; } }
        public void IncrementPowerupsUsed()
        {
            m_powerupsUsed++;
        }

        /// <summary>
        /// True after a LoadGameState that did not throw. On entering Playing it decides between
        /// applying boosters directly and opening the start screen, and it is passed to
        /// GoalsManager.StartPlaying.
        /// </summary>
        bool m_loadedFromGameState = false;

        // Max height
        float m_maxHeightBarAlpha = 0;
        /// <summary>
        /// Seconds left of the pulse played after each credit step. While it runs, the max-height
        /// value stops rising.
        /// </summary>
        float m_maxHeightAnimTimer = 0;

        // Height Limit
        Vector3 m_heightLimitPos = Vector3.zero;
        /// <summary>
        /// Horizontal scroll speed of the height-limit bar, in world units per second.
        /// ScrollHeightLimit wraps the offset into [-0.5, 0.5].
        /// </summary>
        const float m_heightLimitShiftSpeed = 2;

        // Pause
        enum EPauseState
        {
            NotPaused,
            Paused,
        }

        /// <summary>
        /// While Paused, UpdateTimeScale forces Time.timeScale to 0 regardless of SceneTimeFactor.
        /// </summary>
        EPauseState m_pauseState;

        enum EIngameImageStatus
        {
            None,
            Requested,
            Ready,
            Displayed,
            Dismissed,
        }

		/// <summary>
		/// Time scale used whenever the game is not paused.
		/// </summary>
		float m_sceneTimeFactor = 1f;

        // Special Buildings
        SpecialBuilding[] m_currentSpecialBuildings;
		/// <summary>
		/// Number of special buildings currently registered. GetMilestoneBuildingRequired compares
		/// it with the current milestone.
		/// </summary>
		int m_specialBuildingCount = 0;

        /// <summary>
        /// The setter applies the new factor at once through UpdateTimeScale, so a pause still
        /// keeps time at 0.
        /// </summary>
        public float SceneTimeFactor { get { return m_sceneTimeFactor; } set { m_sceneTimeFactor = value; UpdateTimeScale(); } }

        /// <summary>
        /// Process returns true to stop the walk early. This is the opposite convention to
        /// CustomBlockProcess.
        /// </summary>
        public interface IPlatformIterator
        {
            bool Process(Platform p);
        }

        /// <summary>
        /// Post-increment, so a fresh level hands out 1, 2, 3 and so on. After loading a save whose
        /// highest ID is 41, the next call returns 42.
        /// </summary>
        public int GetNewBlockID()
        {
            return m_blockIDNext++;
        }

        public bool HasWonGameSessionGoal(string goalId)
        {
            return m_wonGameSessionGoalsIds.ContainsKey(goalId);
        }

        /// <summary>
        /// Repeated calls for the same ID leave the dictionary unchanged.
        /// </summary>
        public void MarkGameSessionGoalAsWon(string goalId)
        {
            if (!m_wonGameSessionGoalsIds.ContainsKey(goalId))
            {
                m_wonGameSessionGoalsIds[goalId] = 1;
            }
        }

        /// <summary>
        /// Builds a new dictionary, so changes made by the caller do not touch the live set.
        /// </summary>
        public Dictionary<String, int> GetWonGameSessionGoalsIdsClone()
        {
            Dictionary<String, int> ret = new Dictionary<String, int>();
            foreach(KeyValuePair<string, int> kvp in m_wonGameSessionGoalsIds)
            {
                ret.Add(kvp.Key, kvp.Value);
            }
            return ret;
        }

        /// <summary>
        /// Visits platforms in registration order and stops at the first one for which the iterator
        /// returns true.
        /// </summary>
        public void ProcessPlatforms(IPlatformIterator pi)
        {
            LinkedListNode<Platform> it = m_platforms.First;
            while(it != null)
            {
                if(pi.Process(it.Value))
                {
                    return;
                }

                it = it.Next;
            }
        }

        public void RegisterPlatform(Platform p)
        {
            m_platforms.AddLast(p);
        }

        public void UnRegisterPlatform(Platform p)
        {
            m_platforms.Remove(p);
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the index is 0 to Count-1
        /// and the walk stops on that node. With no platforms, Range(0,0) returns 0, the loop never
        /// runs and the result is null.
        /// </summary>
        public Platform GetRandomPlatform()
        {
            int randomIndex = Random.Range(0, m_platforms.Count);
            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                if (randomIndex == 0)
                {
                    return pn.Value;
                }
                randomIndex--;
                pn = pn.Next;
            }
            return null;
        }

        /// <summary>
        /// Arithmetic mean of the platforms' world x. With no platforms, 0 is divided by 0 and the
        /// result is NaN.
        /// </summary>
        public float GetPlatformsCenteredXPosition()
        {
            float avgX = 0.0f;
            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                avgX += pn.Value.transform.position.x;
                pn = pn.Next;
            }
            return avgX / m_platforms.Count;
        }

        /// <summary>
        /// Returns float.MaxValue when no platform is registered.
        /// </summary>
        public float GetPlatformLowestYPosition()
        {
            float min = Single.MaxValue;
            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                if(pn.Value.transform.position.y <= min)
                {
                    min = pn.Value.transform.position.y;
                }
                pn = pn.Next;
            }
            return min;
        }

        /// <summary>
        /// Because of the &gt;= comparison, ties go to the later block in the list. With no blocks,
        /// every component is float.MinValue.
        /// </summary>
        public Vector3 GetHigherBlockPosition()
        {
            Vector3 high = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);

            LinkedListNode<BaseBlock> bn = m_buildingBlocks.First;
            while (bn != null)
            {
                if (bn.Value.transform.position.y >= high.y)
                {
                    high = bn.Value.transform.position;
                }
                bn = bn.Next;
            }
            return high;
        }

        /// <summary>
        /// The box starts as a zero-size box at the origin, so the result always contains the
        /// origin as well as every platform collider. Each platform must carry a Collider2D, or
        /// reading c.bounds throws.
        /// </summary>
        public Bounds GetPlatformsBounds()
        {
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                Collider2D c = pn.Value.gameObject.GetComponent<Collider2D>();

                Bounds bounds = c.bounds;
                
                b.Encapsulate(bounds);

                pn = pn.Next;
            }
            return b;
        }


        /// <summary>
        /// Only platforms whose collider spans pos.x horizontally count. With gravity pointing up,
        /// platforms whose top is below pos are skipped and the distance is top minus pos.y.
        /// Otherwise, platforms whose bottom is above pos are skipped and the distance is pos.y
        /// minus top; for example, pos.y 5 and top 3 give 2. The smallest distance wins, and null
        /// is returned when no platform spans x.
        /// </summary>
        public Platform GetPlatformUnderPos(Vector3 pos)
        {
            float minDistance = 100000000.0f;
            Platform ret = null;

            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                Collider2D c = pn.Value.gameObject.GetComponent<Collider2D>();

                Bounds bounds = c.bounds;

                if(pos.x >= bounds.min.x && pos.x <= bounds.max.x)
                {
                    float dist = 0;
                    if (Physics2D.gravity.y > 0)
                    {
                        if (bounds.max.y < pos.y)
                        {
                            pn = pn.Next;
                            continue;
                        }
                        dist = bounds.max.y - pos.y;
                    }
                    else
                    {
                        if (bounds.min.y > pos.y)
                        {
                            pn = pn.Next;
                            continue;
                        }
                        dist = pos.y - bounds.max.y;
                    }

                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        ret = pn.Value;
                    }
                }

                pn = pn.Next;
            }
            return ret;
        }

        /// <summary>
        /// Applies an angular impulse to every platform, scaled by its body's mass. The sign of
        /// magnitude picks the direction, and each platform needs a Rigidbody2D.
        /// </summary>
        public void ApplyForceToPlatforms(float magnitude)
        {
            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                Rigidbody2D rb2d = pn.Value.GetComponent<Rigidbody2D>();
                rb2d.AddTorque(magnitude * rb2d.mass, ForceMode2D.Impulse);

                pn = pn.Next;
            }
        }

        /// <summary>
        /// Uniform pick from the type list, found by walking randomIndex nodes from the head.
        /// Returns null when no block of that type is registered.
        /// </summary>
        public BaseBlock GetRandomBlock(BlockType blockType)
        {
            LinkedList<BaseBlock> ll = m_blockListByType[(int)blockType];
            int size = ll.Count;

            if(size == 0)
            {
                return null;
            }

            int randomIndex = Random.Range(0, size);

            LinkedListNode<BaseBlock> pn = ll.First;
            while(randomIndex > 0)
            {
                pn = pn.Next;
                randomIndex--;
            }
            return pn.Value;
        }

        public int BlocksCount { get { return m_buildingBlocks.Count; } }

        /// <summary>
        /// ProcessBlock returns false to stop the walk, which is the reverse of IPlatformIterator.
        /// </summary>
        public abstract class CustomBlockProcess
        {
            public abstract bool ProcessBlock(BaseBlock b);
        }

        public void ProcessBlocks(CustomBlockProcess p)
        {
            LinkedListNode<BaseBlock> bn = m_buildingBlocks.First;
            while (bn != null)
            {
                if(!p.ProcessBlock(bn.Value))
                {
                    return;
                }
                bn = bn.Next;
            }
        }

        /// <summary>
        /// Returns true when there are no residences. Any residence whose office block ID is
        /// negative makes the result false.
        /// </summary>
        public bool AllResidencesHaveWork()
        {
            LinkedListNode<BaseBlock> bn = m_buildingBlocks.First;
            while (bn != null)
            {
                if (bn.Value.GetBlockType() == BlockType.Residential)
                {
                    Residential r = (Residential)bn.Value;
                    if (r.GetOfficeBlockID() < 0)
                    {
                        return false;
                    }
                }
                bn = bn.Next;
            }
            return true;
        }

        public void ProcessBlocksByType(BlockType bt, CustomBlockProcess p)
        {
            LinkedListNode<BaseBlock> bn = m_blockListByType[(int)bt].First;
            while (bn != null)
            {
                if (!p.ProcessBlock(bn.Value))
                {
                    return;
                }
                bn = bn.Next;
            }
        }

        /// <summary>
        /// Linear search of the master list. A negative ID, which save data uses for "none",
        /// returns null without scanning.
        /// </summary>
        public BaseBlock GetBlockByID(int id)
        {
            if(id > -1)
            {
                LinkedListNode<BaseBlock> bn = m_buildingBlocks.First;
                while (bn != null)
                {
                    if (bn.Value.BlockID == id)
                    {
                        return bn.Value;
                    }
                    bn = bn.Next;
                }
            }
            return null;
        }

        /// <summary>
        /// Gate for rewind snapshots. It refuses while saves are locked or while any platform
        /// reports IsMoreRotatedThan(0.5f), so the buffer does not capture a tilting scene.
        /// </summary>
        bool IsSafeToTakeSnapshot()
        {
            if (IsStateSaveLocked())
            {
                return false;
            }

            LinkedListNode<Platform> pn = m_platforms.First;
            while (pn != null)
            {
                if (pn.Value.IsMoreRotatedThan(0.5f))
                {
                    return false;
                }
                pn = pn.Next;
            }
            return true;
        }

        public bool CanRewind()
        {
            return m_gsr.CanRewind();
        }

        public void SaveRewindSnapshot()
        {
            m_gsr.SaveSnapshot();
        }

        /// <summary>
        /// Automatic snapshots are taken only when the level does not use manual checkpoints, at
        /// most one per second through CheckAutomaticSnapshot.
        /// </summary>
        private void ProcessGameStateRewind()
        {
            LevelConfig lc = MonoSingleton<LevelConfig>.Instance;
            if (!lc.m_manualRewindCheckpoints)
            {
                if (m_gsr.CheckAutomaticSnapshot())
                {
                    SaveRewindSnapshot();
                }
            }
        }

        /// <summary>
        /// Returns false when no snapshot is old enough. Otherwise the result is whatever
        /// RestoreSnapshot returns.
        /// </summary>
        public bool RestoreRewind()
        {
            if(!m_gsr.CanRewind())
            {
                return false;
            }

            return m_gsr.RestoreSnapshot();
        }

        /// <summary>
        /// Rolling rewind buffer ordered oldest first. Each save trims at most one node, the
        /// oldest, and only once the second-oldest is at least 10 s old. With a save every second,
        /// the oldest therefore stays about 10 to 11 s old: at t=11 the list holds t=0..10, t=1 is
        /// 10 s old, so t=0 is dropped. Rewinding always targets that oldest entry.
        /// </summary>
        class GameStateRewind
        {
            const float m_minRewindTime = 5.0f;
            const float m_optimalRewindTime = 10.0f;
            const float m_rewindSnapshotInterval = 1.0f;

            LinkedList<RewindSnapshot> m_snapshots = new LinkedList<RewindSnapshot>();
            float m_lastSavedTime = 0;

            /// <summary>
            /// Rewind needs at least one snapshot, and the oldest must be at least m_minRewindTime
            /// (5 s) old.
            /// </summary>
            public bool CanRewind()
            {
                // at least one at least minium seconds old
                return (m_snapshots.Count > 0 && m_snapshots.First.Value.GetAge() >= m_minRewindTime);
            }

            /// <summary>
            /// When the snapshot gate refuses, m_lastSavedTime is left unchanged, so
            /// CheckAutomaticSnapshot stays true and a save is retried every frame until one
            /// succeeds.
            /// </summary>
            public void SaveSnapshot()
            {
                if (!MonoSingleton<MainLoop>.Instance.IsSafeToTakeSnapshot())
                {
                    return;
                }

                // Trims at most one snapshot per save. If snapshots were skipped for a while, the
                // older entries are dropped one per later save.
                if(m_snapshots.Count > 1)
                {
                    LinkedListNode<RewindSnapshot> second = m_snapshots.First.Next;
                    if(second.Value.GetAge() >= m_optimalRewindTime)
                    {
                        m_snapshots.RemoveFirst();
                    }
                }

                m_lastSavedTime = Time.time;
                m_snapshots.AddLast(new RewindSnapshot());
            }

            /// <summary>
            /// Restores the oldest snapshot but keeps it in the list, so repeated rewinds return to
            /// the same point until trimming drops it.
            /// </summary>
            public bool RestoreSnapshot()
            {
                if (!CanRewind())
                {
                    return false;
                }
                RewindSnapshot rw = m_snapshots.First.Value;
                rw.Restore();

                return true;
            }

            /// <summary>
            /// Compares scaled game time, so nothing is due while Time.timeScale is 0.
            /// </summary>
            public bool CheckAutomaticSnapshot()
            {
                return ((Time.time - m_lastSavedTime) >= m_rewindSnapshotInterval);
            }

            /// <summary>
            /// Captures the full game state at construction, through MainLoop.GetNewGameState,
            /// together with the time of capture.
            /// </summary>
            public class RewindSnapshot
            {
                GameState m_gameState;
                float m_timeStamp;
                public RewindSnapshot()
                {
                    m_gameState = MonoSingleton<MainLoop>.Instance.GetNewGameState();
                    m_timeStamp = Time.time;
                }

                public float GetAge()
                {
                    return (Time.time - m_timeStamp);
                }

                /// <summary>
                /// Restoring goes through the Loading singleton rather than calling
                /// MainLoop.LoadGameState directly.
                /// </summary>
                public void Restore()
                {
                    MonoSingleton<Loading>.Instance.LoadGameState(m_gameState);
                }

            }
        }

        /// <summary>
        /// Mutable holder for session modifiers, reached through CurrentPerks. The pollution factor
        /// starts at 1.
        /// </summary>
        public class Perks
        {
            float m_polutionFactor = 1;

            public float PolutionFactor
            {
                get
                {
                    return m_polutionFactor;
                }
                set
                {
                    m_polutionFactor = value;
                }
            }
        }

        Perks m_perks = new Perks();
        public Perks CurrentPerks { get { return m_perks; } }

        // Height
        public int MaxHeight { get { return (int)System.Math.Round(m_currentMaxHeight, 0); } set { m_targetMaxHeight = value; } }

        /// <summary>
        /// The type lists must exist before any block calls RegisterBlock. The manager components
        /// are attached to this same GameObject, and later code reaches them through
        /// MonoSingleton&lt;...&gt;.Instance.
        /// </summary>
        protected override void SingletonAwake()
        {
            // Initialize Type lists
            m_blockListByType = new LinkedList<BaseBlock>[(int)BlockType.NUM_TYPES];
            for (int i = 0; i < (int)BlockType.NUM_TYPES; i++)
            {
                m_blockListByType[i] = new LinkedList<BaseBlock>();
            }

            gameObject.AddComponent<ResidentialManager>();
            gameObject.AddComponent<OfficeManager>();
            gameObject.AddComponent<WindmillManager>();
            gameObject.AddComponent<GroundTransportationManager>();
            gameObject.AddComponent<SolarPlantManager>();
            gameObject.AddComponent<ParkTreeManager>();
            gameObject.AddComponent<PolutionManager>();
            gameObject.AddComponent<PlaneManager>();
        }
        protected override void SingletonDestroy()
        {
        }

        public void UnblockHeightRuler()
        {
            m_blockHeightRuler = false;
        }

        /// <summary>
        /// Sets the rise speed so the gap closes in 0.5 s. For example, target 12 with the bar at
        /// 10 gives 4 units per second. A gap of 0.1 or less, or a lower target, gives -1, so
        /// UpdateHeightLimit snaps to the limit.
        /// </summary>
        private void SetNewHeightLimit(float target)
        {
            float sizediff = target - m_heightLimitTransform.position.y;
            if (sizediff > 0.1f)
            {
                m_heightLimitSpeed = sizediff / 0.5f;
            }
            else
            {
                m_heightLimitSpeed = -1;
            }
        }

        /// <summary>
        /// Animates only upward, clamping at HeightLimit. When the bar is at or above the limit, or
        /// the speed is negative, it jumps straight to HeightLimit, so a lowered limit applies at
        /// once.
        /// </summary>
        private void UpdateHeightLimit(float dt)
        {
            if (!m_blockHeightRuler)
            {
                Vector3 pos = m_heightLimitTransform.position;

                if (pos.y < HeightLimit && m_heightLimitSpeed > 0)
                {
                    pos.y += m_heightLimitSpeed * dt;
                    if (pos.y > HeightLimit)
                    {
                        pos.y = HeightLimit;
                    }
                }
                else
                {
                    pos.y = HeightLimit;
                }
                m_heightLimitTransform.position = pos;
            }
        }

        // Use this for initialization
        void Start()
        {
            // These singletons must be read before SetCurrentMilestone and UpdateHeightLimit,
            // which use m_heightLimitTransform and m_globalConfig.
            m_scenarioBasics = MonoSingleton<ScenarioBasics>.Instance;
            m_heightLimitTransform = m_scenarioBasics.GetHeightLimit().transform;
            m_globalConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();

            SetMainLoopState(MainLoopState.WaitingForStarts);

            MonoSingleton<AudioManager>.Instance.PlayMusic(MonoSingleton<LevelConfig>.Instance.m_music);

            // One special-building slot per milestone, indexed like m_milestones.
            m_currentSpecialBuildings = new SpecialBuilding[MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones.Length];

            // Milestone 0 is not above m_maxMilestone (0), so this only sets the height and camera
            // limits without any celebration.
            SetCurrentMilestone(0);
            Telemetry.StartLevel();
        }

        public int MaxMilestone
        {
            get
            {
                return m_maxMilestone;
            }
        }
        /// <summary>
        /// Returns silently when no LevelConfig exists. Every call refreshes the height-limit
        /// target and extends the camera's vertical limit 5 units above it. Only a milestone above
        /// any reached before, and only while Playing, triggers fireworks at the max height,
        /// records the progression token once, shows the level-end text on the last milestone and,
        /// on free-build levels, freezes the ruler and shows the celebration.
        /// </summary>
        private void SetCurrentMilestone(int milestone)
        {
            if (!MonoSingleton<LevelConfig>.HasInstance())
            {
                return;
            }
            m_currentMilestone = milestone;
            SetNewHeightLimit(HeightLimit);
            Camera.main.GetComponent<CameraController>().ExtendVerticalLimit(HeightLimit + 5);

            if (milestone > m_maxMilestone)
            {
                m_maxMilestone = milestone;
                if(m_mainLoopState == MainLoopState.Playing)
                {
                    Instantiate(m_globalConfig.GetUIReferences().m_fireworksPrefab, new Vector3(0, GameHeightToWorldPos(m_targetMaxHeight)), Quaternion.identity);
                    string milestoneToken = GetMilestoneToken(milestone);

                    if (!MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(milestoneToken))
                    {
                        MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(milestoneToken);
                        Telemetry.UnlockMilestone(milestoneToken);
                    }

                    MilestoneSetup.MilestoneConfig[] milestoneConfigs = MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones;
                    // The last index of the milestone array marks the final milestone of the
                    // level.
                    if (milestone == milestoneConfigs.Length-1)
                    {
                        MonoSingleton<Advisor>.Instance.ShowLevelEndText();
                    }

                    if(MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel)
                    {
                        m_blockHeightRuler = true;
                        ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).ShowMilestoneCelebration();
                    }
                }
            }
        }

        /// <summary>
        /// Joins the scenario name and the index, so milestone 2 of scenario "City" gives "City_2".
        /// </summary>
        static public String GetMilestoneToken(int milestone)
        {
            return MonoSingleton<LevelConfig>.Instance.ScenarioName + "_" + milestone;
        }

        /// <summary>
        /// The timer advances with scaled time and runs only while Playing and unpaused. It resets
        /// after any attempt, even when AutoSave declines because saving is disabled or locked.
        /// </summary>
        void ProcessAutoSave()
        {
            m_autoSaveTime += Time.deltaTime;

            if (m_autoSaveTime > 60 || m_autoSaveQueued)
            {
                AutoSave();
                m_autoSaveTime = 0;
            }
        }

        /// <summary>
        /// Only the outermost lock saves, right before locking, so nested locks do not write extra
        /// saves.
        /// </summary>
        public void LockStateSave()
        {
            if (!IsStateSaveLocked())
            {
                AutoSave();
            }

            ++m_saveStateLocked;
        }

        /// <summary>
        /// Must pair with LockStateSave, because the counter is not clamped. Releasing the last
        /// lock queues an autosave rather than saving immediately.
        /// </summary>
        public void UnlockStateSave()
        {
            --m_saveStateLocked;
            if (!IsStateSaveLocked())
            {
                m_autoSaveQueued = true;
            }
        }

        public bool IsStateSaveLocked()
        {
            return (m_saveStateLocked > 0);
        }

        /// <summary>
        /// Pause wins over the scene factor. Update calls this every frame outside GameOver, so a
        /// Time.timeScale written elsewhere is overwritten.
        /// </summary>
        private void UpdateTimeScale()
        {
            if (m_pauseState == EPauseState.Paused)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = SceneTimeFactor;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // In GameOver, time scale, input, height and smooth updates all stop. The transport,
            // windmill and plane managers still update every frame, and goals update only in
            // Playing.
            if (m_mainLoopState != MainLoopState.GameOver)
            {
                UpdateTimeScale();
                // Uses scaled delta, so the decay halts while paused.
                m_velIterations -= Time.deltaTime * 4;
                m_velIterations = System.Math.Max(12, m_velIterations);
                Physics2D.velocityIterations = (int)m_velIterations;


                if (m_pauseState == EPauseState.NotPaused)
                {
                    // Autosave, rewind snapshots and the height-limit rise run only while Playing,
                    // unpaused and not loading. A missing Loading instance counts as not loading.
                    if (m_mainLoopState == MainLoopState.Playing && (MonoSingleton<Loading>.Instance == null || !MonoSingleton<Loading>.Instance.GetIsLoading()))
                    {
                        ProcessAutoSave();
                        ProcessGameStateRewind();
                        UpdateHeightLimit(Time.deltaTime);
                    }
                }
                // These run even when paused, but with Time.timeScale at 0 their scaled delta is
                // 0, so they effectively hold still.
                ScrollHeightLimit();
                UpdateMaxHeight();


                MonoSingleton<GameInput>.Instance.UpdateInput();
                MonoSingleton<HudBuildButtons>.Instance.CheckToolAction();

                // Runs after input and tool handling, so deferred unregistrations from earlier in
                // the frame are applied first.
                BlocksSmoothUpdate();
                MonoSingleton<ParkTreeManager>.Instance.RemoveOverlappingTrees();
                MonoSingleton<SolarPlantManager>.Instance.UpdateBurningBlocks();
            }
            MonoSingleton<GroundTransportationManager>.Instance.UpdateGroundTransportationState();
            MonoSingleton<WindmillManager>.Instance.UpdateWindmillState(m_blockListByType[(int)BlockType.Windmill]);
            MonoSingleton<PlaneManager>.Instance.UpdatePlanes(m_blockListByType[(int)BlockType.PlaneTunnel], m_blockListByType[(int)BlockType.ControlTower]);
            if (m_mainLoopState == MainLoopState.Playing)
            {
                GoalsManager.Instance.Update();
            }
        }

        /// <summary>
        /// Adds a TestBot only if one is not already attached.
        /// </summary>
        public void StartTestBot()
        {
            if (!GetComponent<TestBot>())
            {
                gameObject.AddComponent<TestBot>();
            }
		}

        /// <summary>
        /// Stops the bot's coroutines before destroying it and always turns test input mode off,
        /// even when no bot was present.
        /// </summary>
        public void StopTestBot()
        {
            TestBot tb = GetComponent<TestBot>();
            if (tb)
            {
                tb.StopAllCoroutines();
                Destroy(tb);
            }

            MonoSingleton<GameInput>.Instance.SetTestInputMode(false);
        }

        /// <summary>
        /// Two phases. While a pulse runs, the bar is scaled by the animation curve and the height
        /// does not rise. Otherwise the current height climbs toward the target at
        /// m_maxHeightSpeed, and each m_heightPerCredit step snaps to the step, starts a pulse and
        /// may pay coins. After either phase, the progression max height and the bar's position,
        /// scale and alpha are written.
        /// </summary>
        private void UpdateMaxHeight()
        {
            float scale = 1.0f;
            if (m_maxHeightAnimTimer > 0.0f)
            {
                m_maxHeightAnimTimer -= Time.deltaTime;
                // k runs from 0 to 1 over the pulse as the timer falls from the full duration to
                // 0.
                float k = m_maxHeightAnimTimer / m_scenarioBasics.m_maxHeightReachStepDuration;
                k = 1.0f - k;
                scale = m_scenarioBasics.m_maxHeightAnimScale.Evaluate(k);
            }
            else
            {
                if (m_targetMaxHeight > m_currentMaxHeight)
                {
                    m_currentMaxHeight += m_scenarioBasics.m_maxHeightSpeed * Time.deltaTime;

                    if (m_currentMaxHeight > m_targetMaxHeight)
                    {
                        m_currentMaxHeight = m_targetMaxHeight;
                    }

                    // For example, with a step of 10 and m_prevMaxHeight at 20, passing 30 snaps
                    // the height to exactly 30. Any overshoot is dropped and climbed again after
                    // the pulse.
                    if (m_currentMaxHeight > m_prevMaxHeight + m_scenarioBasics.m_heightPerCredit)
                    {
                        m_prevMaxHeight += m_scenarioBasics.m_heightPerCredit;
                        m_currentMaxHeight = m_prevMaxHeight;
                        m_maxHeightAnimTimer = m_scenarioBasics.m_maxHeightReachStepDuration;

                        // Coins are paid on every step unless the level sets a base height, in
                        // which case only steps above that base pay.
                        if (!MonoSingleton<LevelConfig>.Instance.m_useHeightBaseForCoins || m_currentMaxHeight > MonoSingleton<LevelConfig>.Instance.m_heighBaseForCoins)
                        {
                            // The base reward is multiplied by the current milestone's multiplier
                            // and truncated, so 10 with 1.5 gives 15.
                            int amount = m_globalConfig.GetStoreConfig().m_heightCreditsToWin;
                            amount = (int)(amount * HeightCreditsMultiplier);

                            // The coin appears at a random x in [-1, 1] at the step height in
                            // world units, parented to the HUD's doober canvas, and flies to the
                            // coin counter.
                            Vector3 pos = new Vector3(Random.Range(-1f, 1f), GameHeightToWorldPos(m_prevMaxHeight), 0);

                            HudMenuManager hudMenuManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
                            GameObject dooberGO = Instantiate(m_globalConfig.GetUIReferences().m_dooberCoin, pos, Quaternion.identity, hudMenuManager.m_dooberCanvas.transform);

                            if (dooberGO)
                            {
                                Doober tweener = dooberGO.GetComponent<Doober>();
                                if (tweener != null)
                                {
                                    tweener.Set(pos, MonoSingleton<HudInfo>.Instance.CoinUIPos, amount);
                                }
                            }
                        }

                    }

                    // The bar fades in at 8 alpha per second while rising and fades out at 1 per
                    // second once caught up. Alpha is kept within [0, 1].
                    m_maxHeightBarAlpha += Time.deltaTime * 8.0f;

                    m_maxHeightBarAlpha = System.Math.Min(m_maxHeightBarAlpha, 1.0f);
                }
                else
                {
                    m_maxHeightBarAlpha -= Time.deltaTime;
                    m_maxHeightBarAlpha = System.Math.Max(m_maxHeightBarAlpha, 0.0f);
                }
            }

            // Writes the truncated target height, not the animated one, every frame.
            if(MonoSingleton<LevelConfig>.Instance.m_useMaxHeight)
            {
                MonoSingleton<ProgressionManager>.Instance.MaxHeight = (int)m_targetMaxHeight;
            }

            m_scenarioBasics.UpdateHeightMaxBar(new Vector3(0, GameHeightToWorldPos(m_currentMaxHeight), 0), new  Vector3(1f, scale, 1f), new Color(1f, 1, 1, m_maxHeightBarAlpha));
        }

        /// <summary>
        /// The offset lives in m_heightLimitPos.x and wraps past 0.5 by subtracting 1: 0.49 plus
        /// 0.02 gives 0.51, which becomes -0.49. The y is read back from the transform, so the
        /// height UpdateHeightLimit set is kept.
        /// </summary>
        void ScrollHeightLimit()
        {
            float shift = m_heightLimitPos.x + Time.deltaTime * m_heightLimitShiftSpeed;
            if (shift > 0.5f)
            {
                shift -= 1;
            }
            m_heightLimitPos.Set(shift, m_heightLimitTransform.position.y, 0);
            m_heightLimitTransform.position = m_heightLimitPos;
        }

        /// <summary>
        /// Deferred removals are applied before the pass, so a block unregistered last frame gets
        /// no further SmoothUpdate.
        /// </summary>
        void BlocksSmoothUpdate()
        {
            foreach (BaseBlock bb in m_blocksToUnregisterFromSmoothUpdate)
            {
                m_blocksSmoothUpdate.Remove(bb);
            }
            m_blocksToUnregisterFromSmoothUpdate.Clear();

            LinkedListNode<BaseBlock> iterator = m_blocksSmoothUpdate.First;
            while (iterator != null)
            {
                iterator.Value.SmoothUpdate();
                iterator = iterator.Next;
            }
        }

        // Physics related thins, check positions, check stability..
        void FixedUpdate()
        {
            // GameOver freezes all fixed-step work, including the block checks and physics
            // restore.
            if (m_mainLoopState == MainLoopState.GameOver)
                return;

            // The count must exceed 2, so the level enters Playing on the third physics step at
            // the earliest, and only after loading has ended.
            m_steps++;
            if (m_steps > 2 && m_mainLoopState == MainLoopState.WaitingForStarts && !MonoSingleton<Loading>.Instance.GetIsLoading())
            {
                SetMainLoopState(MainLoopState.Playing);
            }

            if(m_mainLoopState == MainLoopState.Playing)
            {
                float unscaledDelta = Time.unscaledTime - m_lastUnscaledTimestamp;
                unscaledDelta = Mathf.Clamp(unscaledDelta, 0, 0.1f);
                m_playedTime += unscaledDelta;
                m_lastUnscaledTimestamp = Time.unscaledTime;
            }

            // Uses fixedDeltaTime, so with a paused time scale no FixedUpdate runs and the checks
            // stop.
            m_nextBlockCheckTimer -= Time.fixedDeltaTime;
            if (m_nextBlockCheckTimer < 0)
            {
                m_nextBlockCheckTimer += 1;
                CheckBlocks();
            }

            // Decrements once per step and fires when the count reaches 0. The value 2 set by
            // LoadGameState fires on the second step.
            if (m_restorePhysics > 0)
            {
                m_restorePhysics--;
                if (m_restorePhysics < 1)
                {
                    RestorePhysics();
                }
            }
        }

        /// <summary>
        /// Every registered block that has a Rigidbody2D is made non-kinematic.
        /// </summary>
        void RestorePhysics()
        {
            LinkedListNode<BaseBlock> iterator = m_buildingBlocks.First;
            while (iterator != null)
            {
                Rigidbody2D r2d = iterator.Value.GetComponent<Rigidbody2D>();
                if (r2d)
                {
                    r2d.isKinematic = false;
                }
                iterator = iterator.Next;
            }
        }

        /// <summary>
        /// World y of the current milestone's max height, with game units divided by 10. The
        /// milestone index is clamped by FixToMaxMilestone.
        /// </summary>
        public float HeightLimit
        {
            get
            {
                return GameHeightToWorldPos(MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones[FixToMaxMilestone(m_currentMilestone)].m_maxHeight);
            }
        }

        /// <summary>
        /// Returns the last milestone index when m_currentMilestone is at or past the number of
        /// configured milestones, otherwise the value passed in.
        /// </summary>
        int FixToMaxMilestone(int desiredMilestone)
        {
			if(MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones.Length <= m_currentMilestone)
			{
				return MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones.Length - 1;
			}
			return desiredMilestone;
        }

        /// <summary>
        /// Stores both nodes on the block so that UnRegisterBlock can remove it directly. The
        /// block's type must not change while it is registered, because removal picks the type list
        /// from GetBlockType.
        /// </summary>
        public void RegisterBlock(BaseBlock block)
        {
            block.SetBlockTypeListNode(m_blockListByType[(int)block.GetBlockType()].AddLast(block));
            block.SetBasicBlockListNode(m_buildingBlocks.AddLast(block));
        }

        /// <summary>
        /// Null nodes are skipped. Each registration should be removed only once, because
        /// LinkedList.Remove throws InvalidOperationException for a node that is no longer in the
        /// list, and the nodes are not cleared here.
        /// </summary>
        public void UnRegisterBlock(BaseBlock block)
        {
            if (block.GetBasicBlockListNode() != null)
            {
                m_buildingBlocks.Remove(block.GetBasicBlockListNode());
            }
            if (block.GetBlockTypeListNode() != null)
            {
                m_blockListByType[(int)block.GetBlockType()].Remove(block.GetBlockTypeListNode());
            }

            if(OnBlockUnregistered != null)
            {
                OnBlockUnregistered(block);
            }
        }

        public void RegisterBlockSmoothUpdate(BaseBlock block)
        {
            m_blocksSmoothUpdate.AddLast(block);
        }

        /// <summary>
        /// Only queues the block. The actual removal happens at the start of the next
        /// BlocksSmoothUpdate.
        /// </summary>
        public void UnregisterBlockSmoothUpdate(BaseBlock block)
        {
            m_blocksToUnregisterFromSmoothUpdate.AddLast(block);
        }

        /// <summary>
        /// The caller keeps the returned node and passes it back to RemoveEnergyBlock.
        /// </summary>
        public LinkedListNode<EnergyBlock> RegisterEnergyBlock(EnergyBlock energyBlock)
        {
            return m_energyBlocks.AddLast(energyBlock);
        }

        /// <summary>
        /// Every block is told to drop this energy block before it leaves the list.
        /// </summary>
        public void RemoveEnergyBlock(LinkedListNode<EnergyBlock> energyBlockNode)
        {
            EnergyBlock eb = energyBlockNode.Value;
            foreach (BaseBlock b in m_buildingBlocks)
            {
                b.RemoveFromToBeDestroyedEnergyBlock(eb);
            }
            m_energyBlocks.Remove(energyBlockNode);
        }

        public LinkedListNode<Office> RegisterOffice(Office office)
        {
            return m_offices.AddLast(office);
        }

        /// <summary>
        /// Same pattern as RemoveEnergyBlock: blocks drop references to the office, then the node
        /// is removed.
        /// </summary>
        public void RemoveOffice(LinkedListNode<Office> officeNode)
        {
            Office office = officeNode.Value;
            foreach (BaseBlock b in m_buildingBlocks)
            {
                b.RemoveFromToBeDestroyedOffice(office);
            }
            m_offices.Remove(officeNode);
        }

        /// <summary>
        /// One world unit equals 10 game height units, so world y 2.5 gives 25.
        /// GameHeightToWorldPos is the exact inverse.
        /// </summary>
        public static float WorldPosToGameHeight(float worldPosY)
        {
            // Warning, if we change a scenario scale PrefabScaleFactor should also be changed
            // Now this is from floor 0 mean height is 0
            return worldPosY * 10;
        }

        public static float GameHeightToWorldPos(float gameHeight)
        {
            return gameHeight / 10;
        }

        /// <summary>
        /// All blocks validate their existing links before any block searches for new ones, so the
        /// search starts from pruned state. Managers then update their states, merges are checked,
        /// visuals follow, and pollution is recalculated last from the final values.
        /// </summary>
        public void CheckBlocks()
        {
            LinkedListNode<BaseBlock> iterator = m_buildingBlocks.First;
            // Validate existing neighbourhood
            while (iterator != null)
            {
                iterator.Value.ValidateDependencies();
                iterator = iterator.Next;
            }
            // Find new dependencies
            iterator = m_buildingBlocks.First;
            while (iterator != null)
            {
                iterator.Value.UpdateDependencies();
                iterator = iterator.Next;
            }

            MonoSingleton<ResidentialManager>.Instance.UpdateResidentialState(m_blockListByType[(int)BlockType.Residential]);
            MonoSingleton<OfficeManager>.Instance.UpdateOfficeState(m_blockListByType[(int)BlockType.Office]);

            m_mergeResidentialBlocks.CheckBlocksThatCanMerge(m_blockListByType[(int)BlockType.Residential]);
            m_mergeOfficeBlocks.CheckBlocksThatCanMerge(m_blockListByType[(int)BlockType.Office]);

            MonoSingleton<ResidentialManager>.Instance.UpdateVisualState(m_blockListByType[(int)BlockType.Residential]);
            MonoSingleton<OfficeManager>.Instance.UpdateVisualState(m_blockListByType[(int)BlockType.Office]);

            // Final values into the managers
            MonoSingleton<PolutionManager>.Instance.RecalculatePolution();
        }

        /// <summary>
        /// A negative level returns the whole type list's count. A level of 0 or more counts only
        /// blocks with that BlockLevel.
        /// </summary>
        public int GetBlockCount(BlockType type, int level = -1)
        {
            int count = 0;
            if (level >= 0)
            {
                LinkedListNode<BaseBlock> iterator = m_blockListByType[(int)type].First;
                while (iterator != null)
                {
                    if (iterator.Value.BlockLevel == level)
                    {
                        count++;
                    }
                    iterator = iterator.Next;
                }
            }
            else
            {
                count = m_blockListByType[(int)type].Count;
            }
            return count;
        }

        /// <summary>
        /// Counts residential and office blocks that currently have an energy block assigned.
        /// </summary>
        public int GetPoweredBlocksCount()
        {
            int count = 0;
            LinkedListNode<BaseBlock> iterator = m_blockListByType[(int)BlockType.Residential].First;
            while (iterator != null)
            {
                if (iterator.Value.EnergyBlock != null)
                {
                    count++;
                }
                iterator = iterator.Next;
            }

            iterator = m_blockListByType[(int)BlockType.Office].First;
            while (iterator != null)
            {
                if (iterator.Value.EnergyBlock != null)
                {
                    count++;
                }
                iterator = iterator.Next;
            }
            return count;
        }

        /// <summary>
        /// Energy blocks are asked in registration order. The first one whose RegisterBlock accepts
        /// the request is returned, and that call also registers the consumer with it.
        /// </summary>
        public EnergyBlock FindAEnergyBlock(float xPos, float yPos, float objectRadius, int powerConsumption)
        {
            LinkedListNode<EnergyBlock> iterator = m_energyBlocks.First;
            while (iterator != null)
            {
                if (iterator.Value.RegisterBlock(xPos, yPos, objectRadius, powerConsumption))
                {
                    return iterator.Value;
                }
                iterator = iterator.Next;
            }
            return null;
        }

        /// <summary>
        /// Same as FindAEnergyBlock, but for offices and work consumption.
        /// </summary>
        public Office FindAOffice(float xPos, float yPos, float objectRadius, int workConsumption)
        {
            LinkedListNode<Office> iterator = m_offices.First;
            while (iterator != null)
            {
                if (iterator.Value.RegisterBlock(xPos, yPos, objectRadius, workConsumption))
                {
                    return iterator.Value;
                }
                iterator = iterator.Next;
            }
            return null;
        }

        /// <summary>
        /// Compares squared distances against the squared radius, so no square root is taken.
        /// Moving blocks are skipped when considerMovingBlocks is false.
        /// </summary>
        public int GetCountOfNearbyBlocksByType(BlockType t, float xPos, float yPos, float distance, bool considerMovingBlocks = true)
        {
            int ret = 0;

            float distance2 = distance * distance;

            LinkedListNode<BaseBlock> iterator = m_blockListByType[(int)t].First;
            while (iterator != null)
            {
                Vector3 pivot = iterator.Value.GetWorldPivot();

                if (Welsarex.Math.GetIsInDistance2(pivot.x, pivot.y, xPos, yPos, distance2))
                {
                    if (considerMovingBlocks || !iterator.Value.IsMoving())
                    {
                        ret++;
                    }
                }

                iterator = iterator.Next;
            }
            return ret;
        }
        /// <summary>
        /// Same filter as GetCountOfNearbyBlocksByType, but returns the first match in the type
        /// list, or null.
        /// </summary>
        public BaseBlock FindFirstBlockByType(BlockType t, float xPos, float yPos, float distance, bool considerMovingBlocks = true)
        {
            float distance2 = distance * distance;

            LinkedListNode<BaseBlock> iterator = m_blockListByType[(int)t].First;
            while (iterator != null)
            {
                Vector3 pivot = iterator.Value.GetWorldPivot();

                if (Welsarex.Math.GetIsInDistance2(pivot.x, pivot.y, xPos, yPos, distance2))
                {
                    if (considerMovingBlocks || !iterator.Value.IsMoving())
                    {
                        return iterator.Value;
                    }
                }

                iterator = iterator.Next;
            }
            return null;
        }

        /// <summary>
        /// Collects blocks that report a fire hazard. A radius of 0 or less disables the distance
        /// filter; otherwise the 3D distance from pos to the block's transform must be within
        /// radius. One candidate is picked uniformly, or null when none qualify.
        /// </summary>
        public BaseBlock FindABlockForFire(Vector3 pos = new Vector3(), float radius = 0)
        {
            int blockCount = m_buildingBlocks.Count;
            if (blockCount > 0)
            {
                List<BaseBlock> burnableBlocks = new List<BaseBlock>();
                float sqrRadius = radius * radius;

                LinkedListNode<BaseBlock> iterator = m_buildingBlocks.First;
                while (iterator != null)
                {
                    if (!iterator.Value.IsInFireHazard())
                    {
                        iterator = iterator.Next;
                        continue;
                    }

                    if (radius > 0)
                    {
                        Vector3 distance = pos - iterator.Value.transform.position;

                        float sqrDist = distance.sqrMagnitude;

                        if (sqrDist > sqrRadius)
                        {
                            iterator = iterator.Next;
                            continue;
                        }
                    }

                    burnableBlocks.Add(iterator.Value);
                    iterator = iterator.Next;
                }

                if (burnableBlocks.Count > 0)
                {
                    int index = Random.Range(0, burnableBlocks.Count);
                    return burnableBlocks[index];
                }
            }
            return null;
        }

        public void StartWithCleanState()
        {
            MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();
        }

        /// <summary>
        /// Static, so the state last read by LoadSlot survives scene reloads within the session.
        /// </summary>
        static GameState m_debugGS = null;
        public void LoadGameState(GameState gs)
        {
            // The state is set to LoadingGameState while rebuilding and back to WaitingForStarts
            // at the end, so FixedUpdate re-enters Playing afterward.
            SetMainLoopState(MainLoopState.LoadingGameState);
            m_loadedFromGameState = true;

            // Cleaning
            LinkedListNode<BaseBlock> iterator = m_buildingBlocks.First;
            while (iterator != null)
            {
                // Unity's Destroy takes effect at the end of the frame.
                Destroy(iterator.Value.gameObject);
                iterator = iterator.Next;
            }
            // Resetting to milestone 0 here means special buildings recreated from the save raise
            // the milestone again as they register.
            SetCurrentMilestone(0);

            // Any exception in the rebuild falls into the catch below, including a duplicate saved
            // block ID (Dictionary.Add) or a reference to an ID that was not created (the
            // dictionary indexer).
            try
            {
                // Spawning
                Dictionary<int, BaseBlock> orderedBlocks = new Dictionary<int, BaseBlock>();
                foreach (GameState.BlockSaveData bsd in gs.m_blocks)
                {
                    Quaternion quat = Quaternion.Euler(bsd.orientation.Get());
                    // A null block, for example a type that could not be created, is skipped. Its
                    // ID then has no entry in orderedBlocks.
                    BaseBlock newBlock = BaseBlock.CreateBlock(bsd.blockType, bsd.pos.Get(), quat, bsd.level, bsd.blockID, false);
                    if(newBlock == null)
                    {
                        continue;
                    }
                    orderedBlocks.Add(newBlock.BlockID, newBlock);

                    // Keeps m_blockIDNext above every loaded ID. For example, loading IDs 3 and 41
                    // leaves it at 42.
                    m_blockIDNext = System.Math.Max(bsd.blockID + 1, m_blockIDNext);

                    GameObject block = newBlock.gameObject;

                    // These will overwrite previous scale values and positions to not have the ground animation and update at the same time
                    block.transform.localScale = bsd.scale.Get();
                    // The saved rigidbody values overwrite those the spawn set, including sleep
                    // state, so the body resumes as it was saved.
                    Rigidbody2D r2d = block.GetComponent<Rigidbody2D>();
                    if (r2d)
                    {
                        r2d.position = bsd.pos2.Get();
                        r2d.centerOfMass = bsd.centerofMass.Get();
                        r2d.drag = bsd.drag;
                        r2d.isKinematic = bsd.isKinematic;
                        r2d.position = bsd.pos2.Get();
                        r2d.rotation = bsd.rotation;
                        r2d.angularDrag = bsd.angularDrag;
                        r2d.angularVelocity = bsd.angularVelocity;
                        r2d.freezeRotation = bsd.freezeRotation;
                        r2d.inertia = bsd.inertia;
                        r2d.velocity = bsd.velocity.Get();

                        if (bsd.sleeping)
                        {
                            r2d.sleepMode = RigidbodySleepMode2D.StartAsleep;
                            r2d.Sleep();
                        }
                        else
                        {
                            r2d.sleepMode = RigidbodySleepMode2D.StartAwake;
                            r2d.WakeUp();
                        }
                    }

                    Vector3 desiredScale = Vector3.one;
                    Vector3 scaleGrowSpeed = Vector3.one;
                    bool fillValues = false;
                    // Linear scan of the smooth data for this block's ID. A match resumes the grow
                    // animation from the saved scale; without one the block appears at full size.
                    foreach (GameState.BlockSmoothData bsmoothData in gs.m_blocksSmoothData)
                    {
                        if (bsd.blockID == bsmoothData.blockID)
                        {
                            fillValues = true;
                            desiredScale = bsmoothData.desiredScale.Get();
                            scaleGrowSpeed = bsmoothData.scaleGrowSpeed.Get();
                            break;
                        }
                    }

                    if(fillValues)
                    {
                        newBlock.ResumeSmoothlyGrowing(bsd.scale.Get(), desiredScale, scaleGrowSpeed);
                    }
                    else
                    {
                        newBlock.DontSpawnSmoothlyGrowing();
                    }

                }

                // Assign energy and office blocks
                foreach (GameState.BlockSaveData bsd in gs.m_blocks)
                {
                    BaseBlock bb = orderedBlocks[bsd.blockID];
                    if( bb != null)
                    {
                        if (bsd.energyBlockID > -1)
                        {
                            bb.EnergyBlock = (EnergyBlock)orderedBlocks[bsd.energyBlockID];
                        }
                        if(bsd.officeBlockID > -1)
                        {
                            bb.OfficeBlock = (Office)orderedBlocks[bsd.officeBlockID];
                        }
                    }
                }

                // Choppers attach to their saved base by ID. A missing base is skipped.
                foreach (ChopperSaveData csd in gs.m_choppers)
                {
                    BaseBlock bb = GetBlockByID(csd.baseID);
                    if (!bb)
                    {
                        continue;
                    }

                    BasicStation bs = (BasicStation)bb;

                    if (bs != null)
                    {
                        Chopper c = bs.CreateChopper();
                        c.Load(csd);
                    }
                }

                // Saved platforms are matched to live ones by GameObject name, and every platform
                // with that name gets the saved transform and body values.
                foreach (GameState.PlatformSaveData psd in gs.m_platforms)
                {
                    LinkedListNode<Platform> platformIterator = m_platforms.First;
                    while (platformIterator != null)
                    {
                        if (platformIterator.Value.name.Equals(psd.name))
                        {
                            platformIterator.Value.transform.position = psd.pos.Get();
                            platformIterator.Value.transform.rotation = Quaternion.Euler(psd.orientation.Get());
                            platformIterator.Value.transform.localScale = psd.scale.Get();
                            Rigidbody2D r2d = platformIterator.Value.gameObject.GetComponent<Rigidbody2D>();
                            if (r2d)
                            {
                                r2d.angularDrag = psd.angularDrag;
                                r2d.angularVelocity = psd.angularVelocity;
                                r2d.freezeRotation = psd.freezeRotation;
                                r2d.inertia = psd.inertia;
                                r2d.velocity = psd.velocity.Get();
                                r2d.bodyType = GameState.Int_2_RigidbodyType2D(psd.bodyType);

                                if(psd.sleeping)
                                {
                                    r2d.sleepMode = RigidbodySleepMode2D.StartAsleep;
                                    r2d.Sleep();
                                }
                                else
                                {
                                    r2d.sleepMode = RigidbodySleepMode2D.StartAwake;
                                    r2d.WakeUp();
                                }
                            }
                        }
                        platformIterator = platformIterator.Next;
                    }
                }

                // Each manager loads only when its section is present in the save, so older or
                // partial saves keep the current state of that manager.
                if(gs.m_fires != null)
				{
					MonoSingleton<FireMgr>.Instance.Load(gs.m_fires);
				}
				if(gs.m_riots != null)
				{
					MonoSingleton<RiotManager>.Instance.Load(gs.m_riots);
				}
                if (gs.m_robberies != null)
                {
                    MonoSingleton<RobberyManager>.Instance.Load(gs.m_robberies);
                }
                if (gs.m_fallenCitizens != null)
                {
                    MonoSingleton<FallenCitizenManager>.Instance.Load(gs.m_fallenCitizens);
                }
                if (gs.m_earthquake != null)
                {
					MonoSingleton<EarthquakeManager>.Instance.Load(gs.m_earthquake);
				}
				if(gs.m_meteoriote != null)
				{
					MonoSingleton<MeteoriteManager>.Instance.Load(gs.m_meteoriote);
				}
				if(gs.m_appRating != null)
				{
					MonoSingleton<ApprovalRatingManager>.Instance.Load(gs.m_appRating);
				}

                if(gs.m_camera != null)
                {
                    MonoSingleton<CameraController>.Instance.Load(gs.m_camera);
                }

				if(gs.m_levelState != null)
				{
					MonoSingleton<LevelConfig>.Instance.Load(gs.m_levelState);
				}
				

                // All three height values start at the saved max height, so UpdateMaxHeight
                // neither animates nor pays coins for heights already reached.
                m_prevMaxHeight = (int)gs.m_sgei.maxHeight;
                m_currentMaxHeight = m_prevMaxHeight;
                m_targetMaxHeight = m_prevMaxHeight;

                m_restorePhysics = 2; // Wait at least two frames to let the physics manager to settle after changing the positions manually
                                      //if it was set false in the same Unity frame, the scrollable pushes will have no effect.

                m_playedTime = gs.m_sgei.playedTime;
                m_creditsWon = gs.m_sgei.creditsWon;
                m_powerupsUsed = gs.m_sgei.powerupsUsed;

                // Powerup values are refreshed after the counters above are restored.
                MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();

                if(gs.m_gameSessionGoals != null && gs.m_gameSessionGoals.Length > 0)
                {
                    GoalsManager.Instance.LoadGameSessionGoals(gs.m_gameSessionGoals);
                }
                
                // The won-goal set is replaced wholesale rather than merged.
                m_wonGameSessionGoalsIds = new Dictionary<string, int>();

                foreach (KeyValuePair<string, int> kvp in gs.m_gameSeesionGoalsIds)
                {
                    m_wonGameSessionGoalsIds.Add(kvp.Key, kvp.Value);
                }
            }
            catch (Exception)
            {
                // On failure every block is destroyed and the milestone goes back to 0. The level
                // then continues as a fresh start, because m_loadedFromGameState is false.
                m_loadedFromGameState = false;
                iterator = m_buildingBlocks.First;
                while (iterator != null)
                {
                    Destroy(iterator.Value.gameObject);
                    iterator = iterator.Next;
                }
                SetCurrentMilestone(0);
            }
            SetMainLoopState(MainLoopState.WaitingForStarts);
        }

        /// <summary>
        /// Captures blocks, platforms, the current milestone and the target max height into a new
        /// GameState. This is shared by autosave, the rewind buffer and SaveSlot.
        /// </summary>
        GameState GetNewGameState()
        {
            GameState ret = new GameState();
            ret.Setup(m_buildingBlocks, m_platforms, m_currentMilestone, m_targetMaxHeight);
            return ret;
        }

        /// <summary>
        /// Returns null without saving when the level disables autosave or saves are locked.
        /// m_autoSaveQueued is cleared only after a save actually happens, so a queued save is
        /// retried later.
        /// </summary>
        public GameState AutoSave()
        {
			if (MonoSingleton<LevelConfig>.Instance.m_autoSave && !IsStateSaveLocked())
			{
				GameState ret = GetNewGameState();
				ret.SaveAutoSave();

                if(MonoSingleton<LevelConfig>.Instance.m_usesGlobalFreebuildGlobal)
                {
                    GoalsManager.Instance.BackupProgress();
                }

                m_autoSaveQueued = false;
				return ret;
			}
            return null;
        }

        /// <summary>
        /// Each booster of the player's loadout applies its effect to this level.
        /// </summary>
        public void ApplySelectedBoosters()
        {
            // Does nothing when the profile returns no list.
            List<BoosterBase> boosters = PlayerProfile.GetSelectedBoostersList();
            if (boosters != null)
            {
                foreach (BoosterBase booster in boosters)
                {
                    booster.onStartGame();
                }
            }
        }

        /// <summary>
        /// The slot is zero-padded to two digits, so slot 3 saves as "balance_03".
        /// </summary>
        public void SaveSlot(int slot)
        {
            GameState gs = GetNewGameState();
            gs.Save("balance_" + slot.ToString("00"));
        }

        /// <summary>
        /// Unpauses before handing the state to Loading. Nothing happens if the load result is not
        /// successful.
        /// </summary>
        public void LoadSlot(int slot)
        {
            m_debugGS = new GameState();
            if (m_debugGS.Load("balance_" + slot.ToString("00")) == GameState.LoadResult.Sucessfull)
            {
                if(IsPaused())
                {
                    UnPauseGame();
                }
                MonoSingleton<Loading>.Instance.LoadGameState(m_debugGS);
            }
        }

        private HudMenuManager HudMenuManagerInstance
        {
            get { return (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance; }
        }

        /// <summary>
        /// Setting the current state again does nothing. The switch runs before m_mainLoopState
        /// changes, so code called from it still sees the previous state, except in the expiration
        /// path.
        /// </summary>
        public void SetMainLoopState(MainLoopState state)
		{
			if (m_mainLoopState != state)
			{
                switch(state)
                {
                    case MainLoopState.Playing:
						MonoSingleton<FireMgr>.Instance.Init();
						MonoSingleton<RiotManager>.Instance.Init();
                        MonoSingleton<RobberyManager>.Instance.Init();
						MonoSingleton<FallenCitizenManager>.Instance.Init();
						MonoSingleton<EarthquakeManager>.Instance.Init();
						MonoSingleton<MeteoriteManager>.Instance.Init();
                        // Goals are told whether this session resumed from a save.
                        GoalsManager.Instance.StartPlaying(m_loadedFromGameState);

                        // Saves once on entering Playing, unless saves are locked or the level
                        // disables autosave.
                        AutoSave();

                        MonoSingleton<LevelConfig>.Instance.RunLevelScript();
						// m_mainLoopState is assigned before PauseGame because SetPauseState only
						// pauses from Playing. The early return skips the height-limit snap and
						// ActivateCustomButtons.
						if(!m_globalConfig.CheckExpirationDate())
						{
							m_mainLoopState = state;
							PauseGame();
							Instantiate(m_globalConfig.m_expiredScreen);
							return;
						}

                        // Snaps the height-limit bar to the current limit instead of animating it,
                        // and releases any ruler freeze.
                        Vector3 destPos = m_heightLimitTransform.position;
                        destPos.y = HeightLimit;
                        m_heightLimitTransform.position = destPos;
                        m_blockHeightRuler = false;

                        // A fresh level opens the start screen, whose Start applies the chosen
                        // boosters; a level loaded from a save (a rewind, a resume) applies them
                        // at once.
                        if (m_loadedFromGameState)
                        {
                            ApplySelectedBoosters();
                        }
                        else
                        {
                            HudMenuManagerInstance.OpenStartScreen();
                        }
                        break;
                    // Ends the session for powerups, the goals HUD and pollution before the state
                    // becomes GameOver.
                    case MainLoopState.GameOver:
                        MonoSingleton<PowerupMgr>.Instance.EndOfGameSession();
                        ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_hudGoalsContainer.EndOfGameSession();

                        MonoSingleton<PolutionManager>.Instance.StartGameOver();
                        break;
                }

                m_mainLoopState = state;

                // Custom build buttons are activated only after the state is Playing.
                if (state == MainLoopState.Playing)
				{
					MonoSingleton<HudBuildButtons>.Instance.ActivateCustomButtons();
				}
			}
		}

		public void PauseGame()
        {
            SetPauseState(EPauseState.Paused);
        }

        public void UnPauseGame()
        {
            SetPauseState(EPauseState.NotPaused);
        }

        /// <summary>
        /// Pausing is allowed only while Playing, not already paused and not loading. This call
        /// needs a Loading instance.
        /// </summary>
        public bool CanBePaused()
        {
            return !IsPaused() && m_mainLoopState == MainLoopState.Playing && !MonoSingleton<Loading>.Instance.GetIsLoading();
        }

        public bool IsPaused()
        {
            return (m_pauseState == EPauseState.Paused);
        }

        /// <summary>
        /// Unity calls this when the application is suspended. It opens the pause menu only when
        /// CanBePaused allows, and does nothing on resume.
        /// </summary>
        void OnApplicationPause(bool appIsPaused)
        {
            if (appIsPaused)
            {
                if (CanBePaused())
                {
                    ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).ShowPauseMenu();
                }
            }
        }

        /// <summary>
        /// Pausing only applies while Playing and not already paused, sets the time scale to 0 and
        /// autosaves. Unpausing only applies when paused and restores SceneTimeFactor.
        /// </summary>
        void SetPauseState(EPauseState pauseState)
        {
            switch (pauseState)
            {
                case EPauseState.Paused:
                    if (m_mainLoopState == MainLoopState.Playing && m_pauseState == EPauseState.NotPaused)
                    {
                        m_pauseState = EPauseState.Paused;
                        Time.timeScale = 0.0f;

                        AutoSave();
                    }
                    break;
                case EPauseState.NotPaused:
                    if (m_pauseState == EPauseState.Paused)
                    {
                        m_pauseState = EPauseState.NotPaused;
                        Time.timeScale = SceneTimeFactor;
                    }
                    break;
            }
        }


        /// <summary>
        /// Maximum population of the current milestone, with the index clamped by
        /// FixToMaxMilestone.
        /// </summary>
        public int PopulationTarget
        {
            get
            {
                return MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones[FixToMaxMilestone(m_currentMilestone)].m_maxPopulation;
            }
        }


        /// <summary>
        /// Reads the store config's multiplier array at the clamped milestone index, so the array
        /// needs an entry for each milestone in use.
        /// </summary>
        public float HeightCreditsMultiplier
        {
            get
            {
                return m_globalConfig.GetStoreConfig().m_heightCreditsMultiplier[FixToMaxMilestone(m_currentMilestone)];
            }
        }



        /// <summary>
        /// Returns the first empty special-building slot from 0 up to the current milestone. If all
        /// are filled, it clears the selected tool and returns 0.
        /// </summary>
        public int GetSpecialBuildingLevelToBuild()
        {
            for (int i = 0; i <= FixToMaxMilestone(m_currentMilestone); i++)
            {
                if (m_currentSpecialBuildings[i] == null)
                {
                    return i;
                }
            }

            MonoSingleton<HudBuildButtons>.Instance.SelectTool(HudBuildButtons.ToolMode.None);

            return 0;
        }

        /// <summary>
        /// Finds the milestone whose special-building prefab has the same BlockLevel as the
        /// building and fills that slot, unlocking its achievement if one is set. The new milestone
        /// is the count of consecutive filled slots from 0: slots 0 and 1 filled with 2 empty gives
        /// 2. Returns the slot index, or 0 when no prefab level matches.
        /// </summary>
        public int RegisterSpecialBuilding(SpecialBuilding building)
        {
            MilestoneSetup.MilestoneConfig[] milestoneConfigs = MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones;

            BlocksSetup bs = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();
            
            for (int i = 0; i < milestoneConfigs.Length; i++)
            {
                BlocksSetup.BlockSetupLevels bsl = bs.GetBlockSetupLevels(BlockType.SpecialBuilding, i);
                // Milestones without a special-building setup are skipped.
                if (bsl == null )
                {
                    continue;
                }

                int buildingLevel = bsl.m_prefab.GetComponent<BaseBlock>().BlockLevel;
                if (building.BlockLevel == buildingLevel)
                {
					m_specialBuildingCount++;
                    m_currentSpecialBuildings[i] = building;

                    Achievement achievement = milestoneConfigs[i].m_achievement;
                    if (achievement != null)
                    {
                        MonoSingleton<ProgressionManager>.Instance.UnlockAchievement(achievement);
                    }

                    int setMileStone = 0;
                    while (setMileStone < milestoneConfigs.Length)
                    {
                        if (m_currentSpecialBuildings[setMileStone] == null)
                        {
                            break;
                        }
                        setMileStone++;
                    }

                    SetCurrentMilestone(setMileStone);
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Does nothing for an already empty slot. Clearing a slot below the current milestone
        /// drops the milestone to that slot, except in GameOver.
        /// </summary>
        public void UnregisterSpecialBuilding(int level)
        {
            if (m_currentSpecialBuildings[level] == null)
            {
                return;
            }
			
			m_specialBuildingCount--;

            m_currentSpecialBuildings[level] = null;
            if (level < m_currentMilestone && m_mainLoopState != MainLoopState.GameOver)
            {
                SetCurrentMilestone(level);
            }
        }

        /// <summary>
        /// Returns -1 when there is no level config or no milestone yet. When fewer special
        /// buildings exist than the current milestone, it returns that count. Otherwise, for any
        /// milestone before the last, it returns the current milestone once the real population
        /// reaches that milestone's target, and -1 if not.
        /// </summary>
        public int GetMilestoneBuildingRequired()
        {
            if (MonoSingleton<LevelConfig>.Instance == null)
            {
                return -1;
            }

            if (m_currentMilestone < 0)
            {
                return -1;
            }
			
			if(m_specialBuildingCount < m_currentMilestone)
			{
				return m_specialBuildingCount;
			}

            int currentPopulation = MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal;
            MilestoneSetup.MilestoneConfig[] milestoneConfigs = MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones;
            if (m_currentMilestone < (milestoneConfigs.Length - 1))
            {
                if (currentPopulation >= milestoneConfigs[m_currentMilestone].m_maxPopulation)
                {
                    return m_currentMilestone;
                }
            }

            return -1;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool CloseInGameImageMessage()
        {
            return false;
        }
    }
}
