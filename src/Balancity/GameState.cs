/*
 * Captures a running city level as plain serializable records and writes them to, or reads them
 * back from, a file under Application.persistentDataPath with BinaryFormatter. Setup copies each
 * block's transform and 2D physics state, the platforms, the manager snapshots and the session
 * counters into the public fields. Save writes these fields as a sequence of separate objects, and
 * Load reads the same sequence back in the same order. Nothing in the stream labels each object,
 * so Save and Load must list sections in matching order, and Load skips or defaults sections
 * according to the file's major version. The auto-save helpers build a file name from a scene name
 * and pass it to the same save, load and delete paths.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Balancity
{
    public class GameState
    {
        /// <summary>
        /// Major is written into every save. Each Min constant is the lowest major at which Load
        /// expects a given section, so files written by earlier majors get that section defaulted
        /// instead of read.
        /// </summary>
        private class Version
        {
            public const int Major = 20;
            public const int Minor = 1;
            /// <summary>
            /// Files whose major is below 13 are refused with VersionNotSupported before anything
            /// past the header is read.
            /// </summary>
            public const int MinSupported = 13;
            public const int MinBlockSmoothData = 14;
            public const int MinLevelConfig = 14;
            public const int MinEarthquake = 15;
            public const int MinLevelConfig2 = 16;
            public const int MinTemporaryPowerups = 17;
            public const int MinBodyTypeFix = 18;
            public const int MinSessionGoals = 19;
            public const int MinLevelConfig3 = 20;
        }

        /// <summary>
        /// One record per building block. pos, scale and orientation come from the Transform. The
        /// fields from pos2 to velocity come from the Rigidbody2D and keep their zero or false
        /// defaults when the block has none.
        /// </summary>
        [System.Serializable]
        public struct BlockSaveData
        {
            public BlockType blockType;
            public int level;
            public int blockID;
            public V3Serializable pos;
            public V3Serializable scale;
            public V3Serializable orientation;

            public V2Serializable pos2;
            public float rotation;
            public V2Serializable centerofMass;
            public bool isKinematic;
            public float drag;
            public float angularDrag;
            public float angularVelocity;
            public bool freezeRotation;
            public float inertia;
            public bool sleeping;
            public V2Serializable velocity;

            public int energyBlockID;
            public int officeBlockID;
        }

        /// <summary>
        /// Written only for blocks registered in smooth update. It carries the block's blockID
        /// together with the block's target scale and grow speed.
        /// </summary>
        [System.Serializable]
        public struct BlockSmoothData
        {
            public int blockID;
            public V3Serializable desiredScale;
            public V3Serializable scaleGrowSpeed;
        }

        /// <summary>
        /// Current platform record. bodyType holds the integer from RigidbodyType2D_2_Int, or -1
        /// when the record was converted from a file that predates the field.
        /// </summary>
        [System.Serializable]
        public struct PlatformSaveData
        {
            public string name;
            public V3Serializable pos;
            public V3Serializable scale;
            public V3Serializable orientation;

            public float angularDrag;
            public float angularVelocity;
            public bool freezeRotation;
            public float inertia;
            public bool sleeping;
            public V2Serializable velocity;
            public int bodyType;
        }

        /// <summary>
        /// Layout of platform records in files with a major below 17: the same fields without
        /// bodyType. BinaryFormatter restores the stored struct type, and unboxing it as
        /// PlatformSaveData would throw, so older records are read as this struct and copied
        /// across.
        /// </summary>
        [System.Serializable]
        public struct PlatformSaveData1
        {
            public string name;
            public V3Serializable pos;
            public V3Serializable scale;
            public V3Serializable orientation;

            public float angularDrag;
            public float angularVelocity;
            public bool freezeRotation;
            public float inertia;
            public bool sleeping;
            public V2Serializable velocity;
        }

        /// <summary>
        /// Maps the body type to the integer stored in PlatformSaveData.bodyType: Dynamic gives 0,
        /// Kinematic 1 and Static 2, and any other value gives -1.
        /// </summary>
        public static int RigidbodyType2D_2_Int(RigidbodyType2D i)
        {
            switch (i)
            {
                case RigidbodyType2D.Dynamic:
                    return 0;
                case RigidbodyType2D.Kinematic:
                    return 1;
                case RigidbodyType2D.Static:
                    return 2;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Inverse of RigidbodyType2D_2_Int for 0 to 2. Every other value, including the -1 left by
        /// older saves, becomes Static.
        /// </summary>
        public static RigidbodyType2D Int_2_RigidbodyType2D(int i)
        {
            switch (i)
            {
                case 0:
                    return RigidbodyType2D.Dynamic;
                case 1:
                    return RigidbodyType2D.Kinematic;
                case 2:
                    return RigidbodyType2D.Static;
                default:
                    return RigidbodyType2D.Static;
            }
        }

        /// <summary>
        /// Always the first object in a save. Load reads it alone to decide whether to read the
        /// rest and which sections to expect.
        /// </summary>
        [System.Serializable]
        struct SaveGameInfo
        {
            public int mayor;
            public int minor;
        }
        /// <summary>
        /// Second object in a save. blockCount and platformsCount tell Load how many separate block
        /// and platform records follow, so they must equal the numbers Save writes.
        /// </summary>
        [System.Serializable]
        public struct SaveGameExtendedInfo
        {
            public string sceneFileName;
            public float maxHeight;
            public int blockCount;
            public int platformsCount;
            public int currentMilestone;
            public float playedTime;
            public int creditsWon;
            public int powerupsUsed;
        }

        public SaveGameExtendedInfo m_sgei;
        public List<BlockSaveData> m_blocks;
        public List<PlatformSaveData> m_platforms;

        public FireMgr.SavingData m_fires;
        public RiotManager.SavingData m_riots;
        public RobberyManager.SavingData m_robberies;
        public FallenCitizenManager.SavingData m_fallenCitizens;
        public EarthquakeManager.SavingData m_earthquake;
        public MeteoriteManager.SavingData m_meteoriote;
        public List<ChopperSaveData> m_choppers;
        public ApprovalRatingSavingData m_appRating;
        public CameraController.SavingData m_camera;
        public LevelConfig.SavingData m_levelState;
        public List<BlockSmoothData> m_blocksSmoothData;

        /// <summary>
        /// Setup resets this to an empty dictionary, while Load fills it from files of major 17 or
        /// later.
        /// </summary>
        public Dictionary<int, ProgressionManager.PowerupData> m_temporalPowerupData;
        /// <summary>
        /// May be null. Save then writes a count of 0, and Load leaves it null for files below
        /// major 19.
        /// </summary>
        public GoalBase.GoalTracker[] m_gameSessionGoals;
        public Dictionary<string, int> m_gameSeesionGoalsIds;

        /// <summary>
        /// Passed to MainLoop.ProcessBlocksByType for each station type. It casts every visited
        /// block to BasicStation and adds the chopper's Save result to a list it shares with the
        /// owning GameState, so stations without a chopper add nothing.
        /// </summary>
        class ChoppersSaveProcess : MainLoop.CustomBlockProcess
        {
            public List<ChopperSaveData> m_choppers;
            public override bool ProcessBlock(BaseBlock b)
            {
                BasicStation station = (BasicStation)b;
                Chopper chopper = station.GetChopper();
                if (chopper != null)
                {
                    m_choppers.Add(chopper.Save());
                }
                return true;
            }
        }

        /// <summary>
        /// Starts with empty lists so that Load can append to them directly. The manager snapshots,
        /// m_temporalPowerupData and m_gameSessionGoals are not set here, only by Setup or Load.
        /// </summary>
        public GameState()
        {
            m_sgei = new SaveGameExtendedInfo();
            m_blocks = new List<BlockSaveData>();
            m_platforms = new List<PlatformSaveData>();
            m_choppers = new List<ChopperSaveData>();
            m_blocksSmoothData = new List<BlockSmoothData>();
            m_gameSeesionGoalsIds = new Dictionary<string, int>();
        }

        /// <summary>
        /// Clears the previous snapshot and rebuilds every field from the live scene. Save writes
        /// only what the fields hold, so this must run before Save. Blocks and platforms are
        /// recorded in the order of the two linked lists.
        /// </summary>
        public void Setup(LinkedList<BaseBlock> buildingBlocks, LinkedList<Platform> platforms, int currentMilestone, float maxHeight)
        {
            m_blocks.Clear();
            m_blocksSmoothData.Clear();
            m_platforms.Clear();
            m_choppers.Clear();

            foreach (BaseBlock b in buildingBlocks)
            {
                BlockSaveData bsd = new BlockSaveData();
                bsd.blockType = b.GetBlockType();
                bsd.level = b.BlockLevel;
                bsd.blockID = b.BlockID;
                bsd.pos.Set(b.transform.position);
                bsd.scale.Set(b.transform.localScale);
                bsd.orientation.Set(b.transform.eulerAngles);

                // A block without a Rigidbody2D still gets a record, but its physics fields stay
                // zero or false.
                Rigidbody2D rigidbody2D = b.GetComponent<Rigidbody2D>();
                if (rigidbody2D)
                {
                    bsd.centerofMass.Set(rigidbody2D.centerOfMass);
                    bsd.drag = rigidbody2D.drag;
                    bsd.isKinematic = rigidbody2D.isKinematic;
                    bsd.pos2.Set(rigidbody2D.position);
                    bsd.rotation = rigidbody2D.rotation;
                    bsd.angularDrag = rigidbody2D.angularDrag;
                    bsd.angularVelocity = rigidbody2D.angularVelocity;
                    bsd.freezeRotation = rigidbody2D.freezeRotation;
                    bsd.inertia = rigidbody2D.inertia;
                    bsd.sleeping = rigidbody2D.IsSleeping();
                    bsd.velocity.Set(rigidbody2D.velocity);
                }
                bsd.officeBlockID = b.GetOfficeBlockID();
                bsd.energyBlockID = b.GetEnergyBlockID();
                m_blocks.Add(bsd);

                // Only blocks still registered in smooth update get a smooth record, so
                // m_blocksSmoothData may be shorter than m_blocks.
                if (b.IsRegisteredInSmoothUpdate)
                {
                    BlockSmoothData smoothData = new BlockSmoothData();
                    smoothData.blockID = b.BlockID;
                    smoothData.desiredScale.Set(b.DesiredScale);
                    smoothData.scaleGrowSpeed.Set(b.ScaleGrowSpeed);
                    m_blocksSmoothData.Add( smoothData );
                }
            }

            m_fires = MonoSingleton<FireMgr>.Instance.Save();
            m_riots = MonoSingleton<RiotManager>.Instance.Save();
            m_robberies = MonoSingleton<RobberyManager>.Instance.Save();
            m_fallenCitizens = MonoSingleton<FallenCitizenManager>.Instance.Save();
            m_earthquake = MonoSingleton<EarthquakeManager>.Instance.Save();
            m_meteoriote = MonoSingleton<MeteoriteManager>.Instance.Save();
            m_appRating = MonoSingleton<ApprovalRatingManager>.Instance.Save();
            m_camera = MonoSingleton<CameraController>.Instance.Save();
            m_levelState = MonoSingleton<LevelConfig>.Instance.Save();
            // cs holds a reference to m_choppers itself, so every chopper it saves lands in this
            // snapshot. Fire stations, police stations and hospitals are visited in that order.
            ChoppersSaveProcess cs = new ChoppersSaveProcess();
            cs.m_choppers = m_choppers;
            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.FireStation, cs);
            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.PoliceStation, cs);
            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.Hospital, cs);

            foreach (Platform p in platforms)
            {
                PlatformSaveData psd = new PlatformSaveData();
                psd.name = p.gameObject.name; 
                psd.pos.Set(p.transform.position);
                psd.scale.Set(p.transform.localScale);
                psd.orientation.Set(p.transform.eulerAngles);
                
                Rigidbody2D rigidbody2D = p.GetComponent<Rigidbody2D>();
                if (rigidbody2D)
                {
                    psd.angularDrag = rigidbody2D.angularDrag;
                    psd.angularVelocity = rigidbody2D.angularVelocity;
                    psd.freezeRotation = rigidbody2D.freezeRotation;
                    psd.inertia = rigidbody2D.inertia;
                    psd.sleeping = rigidbody2D.IsSleeping();
                    psd.velocity.Set(rigidbody2D.velocity);
                    psd.bodyType = RigidbodyType2D_2_Int(rigidbody2D.bodyType);
                }

                m_platforms.Add(psd);
            }
            m_sgei.sceneFileName = MonoSingleton<Loading>.Instance.GetLastLoadedSceneName();
            // The counts are read after the loops, so they match the records Save will write. For
            // example, 40 blocks and 3 platforms give blockCount 40 and platformsCount 3, and Load
            // then reads exactly 40 block records and 3 platform records.
            m_sgei.blockCount = m_blocks.Count;
            m_sgei.platformsCount = m_platforms.Count;
            m_sgei.maxHeight = maxHeight;
            m_sgei.currentMilestone = currentMilestone;
            m_sgei.playedTime = MonoSingleton<MainLoop>.Instance.PlayedTime;
            m_sgei.creditsWon = MonoSingleton<MainLoop>.Instance.CreditsWon;
            m_sgei.powerupsUsed = MonoSingleton<MainLoop>.Instance.PowerupsUsed;

            // A fresh empty dictionary, so saves produced through Setup always carry no temporal
            // powerup entries.
            m_temporalPowerupData = new Dictionary<int, ProgressionManager.PowerupData>();
            m_gameSessionGoals = GoalsManager.Instance.GetGameSessionGoalsClone();
            m_gameSeesionGoalsIds = MonoSingleton<MainLoop>.Instance.GetWonGameSessionGoalsIdsClone();
        }

        /// <summary>
        /// Writes each section as its own BinaryFormatter object, in a fixed order: header,
        /// extended info, blocks one by one, the manager snapshots, choppers as one list, platforms
        /// one by one, smooth data, temporal powerups, a session goal count with its goals, and the
        /// won goal IDs. Load has no other way to find section boundaries, so any change to this
        /// order must be mirrored there.
        /// </summary>
        public void Save(string filename)
        {
            BinaryFormatter bf = new BinaryFormatter();
            string filePath = Application.persistentDataPath + "/" + filename;
            FileStream file = File.Open(filePath, FileMode.OpenOrCreate);
            SaveGameInfo sgi;
            sgi.mayor = Version.Major;
            sgi.minor = Version.Minor;
            bf.Serialize(file, sgi);
            bf.Serialize(file, m_sgei);
            foreach (BlockSaveData bsd in m_blocks)
            {
                bf.Serialize(file, bsd);
            }
            bf.Serialize(file, m_fires);
            bf.Serialize(file, m_riots);
            bf.Serialize(file, m_robberies);
            bf.Serialize(file, m_fallenCitizens);
            bf.Serialize(file, m_earthquake);
            bf.Serialize(file, m_meteoriote);
            bf.Serialize(file, m_appRating);
            bf.Serialize(file, m_camera);
            bf.Serialize(file, m_levelState);
            bf.Serialize(file, m_choppers);
            foreach (PlatformSaveData psd in m_platforms)
            {
                bf.Serialize(file, psd);
            }
            bf.Serialize(file, m_blocksSmoothData);
            bf.Serialize(file, m_temporalPowerupData);
            // Goals are written as a count followed by separate items. A null array is therefore
            // stored as 0, and Load can size its array before reading the items.
            int sessionGoalCount = m_gameSessionGoals != null ? m_gameSessionGoals.Length : 0;
            bf.Serialize(file, sessionGoalCount);
            for (int i = 0; i < sessionGoalCount; i++)
            {
                bf.Serialize(file, m_gameSessionGoals[i]);
            }
            bf.Serialize(file, m_gameSeesionGoalsIds);
            file.Close();
        }

        public enum LoadResult
        {
            Sucessfull,
            FileNotFound,
            VersionNotSupported,
            OtherError
        }

        /// <summary>
        /// Returns FileNotFound before opening anything, VersionNotSupported for a major below 13,
        /// and OtherError for any exception, such as a stream that ends early or holds an
        /// unexpected type. On OtherError the fields may already hold part of the file's data.
        /// Records are appended to m_blocks and m_platforms, so a fresh GameState ends up with only
        /// the file's rows.
        /// </summary>
        public LoadResult Load(string filename)
        {
            FileStream file = null;
            try
            {
                string filePath = Application.persistentDataPath + "/" + filename;
                if (File.Exists(filePath) == false)
                {
                    return LoadResult.FileNotFound;
                }

                SaveGameInfo sgi;
                BinaryFormatter bf = new BinaryFormatter();
                file = File.Open(filePath, FileMode.Open);
                sgi = (SaveGameInfo)bf.Deserialize(file);
                if (sgi.mayor < Version.MinSupported)
                {
                    file.Close();
                    return LoadResult.VersionNotSupported;
                }

                m_sgei = (SaveGameExtendedInfo)bf.Deserialize(file);
                for (int i = 0; i < m_sgei.blockCount; i++)
                {
                    BlockSaveData bsd = (BlockSaveData)bf.Deserialize(file);
                    m_blocks.Add(bsd);
                }
                m_fires = (FireMgr.SavingData)bf.Deserialize(file);
                m_riots = (RiotManager.SavingData)bf.Deserialize(file);
                m_robberies = (RobberyManager.SavingData)bf.Deserialize(file);
                m_fallenCitizens = (FallenCitizenManager.SavingData)bf.Deserialize(file);
                // Earthquake data exists only from major 15. Older files go straight from fallen
                // citizens to the meteorite section, and this GameState gets a new default
                // earthquake snapshot instead.
                if(sgi.mayor >= Version.MinEarthquake)
                {
                    m_earthquake = (EarthquakeManager.SavingData)bf.Deserialize(file);
                }
                else
                {
                    m_earthquake = new EarthquakeManager.SavingData();
                }
                m_meteoriote = (MeteoriteManager.SavingData)bf.Deserialize(file);
                m_appRating = (ApprovalRatingSavingData)bf.Deserialize(file);
                m_camera = (CameraController.SavingData)bf.Deserialize(file);
                // Level config is read from major 14. Below that, a default LevelConfig.SavingData
                // is used and the next object read is the chopper list.
                if(sgi.mayor >= Version.MinLevelConfig)
                {
                    m_levelState = (LevelConfig.SavingData)bf.Deserialize(file);
                }
                else
                {
                    m_levelState = new LevelConfig.SavingData();
                }
                m_choppers = (List<ChopperSaveData>)bf.Deserialize(file);
                for (int i = 0; i < m_sgei.platformsCount; i++)
                {
                    PlatformSaveData psd;
                    // Majors 17 and above store PlatformSaveData, while older files store
                    // PlatformSaveData1, which is copied field by field. For example, a major-16
                    // file yields platforms with bodyType -1, which Int_2_RigidbodyType2D turns
                    // into Static.
                    if (sgi.mayor >= Version.MinTemporaryPowerups)
                    {
                        psd = (PlatformSaveData)bf.Deserialize(file);
                    }
                    else
                    {
                        PlatformSaveData1 psd1 = (PlatformSaveData1)bf.Deserialize(file);
                        psd.name = psd1.name;
                        psd.pos = psd1.pos;
                        psd.scale = psd1.scale;
                        psd.orientation = psd1.orientation;
                        psd.angularDrag = psd1.angularDrag;
                        psd.angularVelocity = psd1.angularVelocity;
                        psd.freezeRotation = psd1.freezeRotation;
                        psd.inertia = psd1.inertia;
                        psd.sleeping = psd1.sleeping;
                        psd.velocity = psd1.velocity;
                        psd.bodyType = -1;
                    }
                    m_platforms.Add(psd);
                }

                // Smooth data starts at major 14. Earlier files get an empty list, so no block is
                // restored with a pending resize.
                if (sgi.mayor >= Version.MinBlockSmoothData)
                {
                    m_blocksSmoothData = (List<BlockSmoothData>)bf.Deserialize(file);
                }
                else
                {
                    m_blocksSmoothData = new List<BlockSmoothData>();
                }

                // The same major-17 gate as the platform format. Files from major 13 to 16 end
                // their powerup section with an empty dictionary.
                if (sgi.mayor >= Version.MinTemporaryPowerups)
                {
                    m_temporalPowerupData = (Dictionary<int, ProgressionManager.PowerupData>)bf.Deserialize(file);
                }
                else
                {
                    m_temporalPowerupData = new Dictionary<int, ProgressionManager.PowerupData>();
                }

                // From major 19 the goal count comes before the goals, as Save writes them. A
                // count of 0 gives an empty array rather than null, while older files leave
                // m_gameSessionGoals null and get an empty ID dictionary.
                if (sgi.mayor >= Version.MinSessionGoals)
                {
                    int sessionGoalCount = 0;
                    sessionGoalCount = (int)bf.Deserialize(file);
                    m_gameSessionGoals = new GoalBase.GoalTracker[sessionGoalCount];
                    for (int i = 0; i < sessionGoalCount; i++)
                    {
                        m_gameSessionGoals[i] = (GoalBase.GoalTracker)bf.Deserialize(file);
                    }
                    m_gameSeesionGoalsIds = (Dictionary<string, int>)bf.Deserialize(file);
                }
                else
                {
                    m_gameSessionGoals = null;
                    m_gameSeesionGoalsIds = new Dictionary<string, int>();
                }

                file.Close();
                return LoadResult.Sucessfull;
            }
            catch
            {
                // The file is let go, or no later save could write it.
                if (file != null)
                {
                    file.Close();
                }
                return LoadResult.OtherError;
            }
        }

        /// <summary>
        /// Deletes the named file under persistentDataPath. File.Delete does not throw when the
        /// file is absent.
        /// </summary>
        public static void DeleteSaveGame(string filename)
        {
            string filePath = Application.persistentDataPath + "/" + filename;
            File.Delete(filePath);
        }

        /// <summary>
        /// Builds a flat file name by replacing every slash. For example, scene name "Levels/City"
        /// gives "balance_autosave_Levels_City", which sits directly under persistentDataPath.
        /// </summary>
        static string GetAutoSaveName(string scenarioName)
        {
            string retval = "balance_autosave_" + scenarioName;
            retval = retval.Replace("/", "_");
            return retval;
        }

        /// <summary>
        /// Uses the last loaded scene, so SaveAutoSave, the parameterless LoadAutoSave and
        /// DeleteAutoSave all act on the current level's file.
        /// </summary>
        static string GetAutoSaveName()
        {
            return GetAutoSaveName(MonoSingleton<Loading>.Instance.GetLastLoadedSceneName());
        }

        const string AutoSaveNamePrefix = "balance_autosave";
        /// <summary>
        /// Only checks that the file exists and reads nothing from it, so a later Load can still
        /// return VersionNotSupported or OtherError.
        /// </summary>
        public static bool CheckForAutoSave(string scenarioName)
        {
            string filename = GetAutoSaveName(scenarioName);
            string filePath = Application.persistentDataPath + "/" + filename;
            return File.Exists(filePath);
        }

        /// <summary>
        /// Takes the scenario name directly, unlike the parameterless overload, which follows the
        /// last loaded scene.
        /// </summary>
        public LoadResult LoadAutoSave(string scenarioName)
        {
            return Load(GetAutoSaveName(scenarioName));
        }

        public LoadResult LoadAutoSave()
        {
            return Load(GetAutoSaveName());
        }

        /// <summary>
        /// Writes the current fields as they stand, so Setup must have run for the file to reflect
        /// the scene.
        /// </summary>
        public void SaveAutoSave()
        {
            Save(GetAutoSaveName());
        }

        /// <summary>
        /// Removes the current scene's autosave through DeleteSaveGame, with the same quiet result
        /// when no file exists.
        /// </summary>
        public static void DeleteAutoSave()
        {
            DeleteSaveGame(GetAutoSaveName());
        }
    }
}
