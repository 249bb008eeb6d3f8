/*
 * Base component for placed blocks. It caches its collider, rigidbody and pivot, and grows its
 * scale from a small spawn size to a target size. It links itself to power and work providers
 * through the EnergyBlock and OfficeBlock setters, which move its consumption from the old
 * provider to the new one. Start asks the MainLoop singleton for an ID and registers only when
 * none was given, because the static CreateBlock path calls Init and RegisterBlock itself.
 * UpdateDependencies looks for missing providers, fire-station cover and elevator reach;
 * ValidateDependencies drops providers that no longer reach the block; UpdateAlert turns the
 * result into a single alert object. OnDestroy releases providers, the fire and MainLoop
 * registrations, and checks for singletons already torn down.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class BaseBlock : MonoBehaviour
    {
        // Enums
        protected enum AlertType
        {
            /// <summary>
            /// None means no requirement is missing; IsInPerfectState checks for exactly this
            /// value.
            /// </summary>
            None,
            Energy,
            Work,
            Elevator
        }

        // Static
        private static LinkedList<ICreateBlockCallBack> s_createBlockCallback
            = new LinkedList<ICreateBlockCallBack>();

        // Public
        public Vector3 m_spawnScale = new Vector3(0.01f, 0.01f, 0.01f);
        /// <summary>
        /// Target scale where growth stops; ResumeSmoothlyGrowing can replace it before Start.
        /// </summary>
        [HideInInspector]
        public Vector3 m_desiredScale = Vector3.one;
        /// <summary>
        /// Units per second added to every axis while growing; at 4 per second a block goes from
        /// 0.01 to 1 in about 0.25 seconds.
        /// </summary>
        private Vector3 m_scaleGrowSpeed = Vector3.one * 4.0f;
        public AudioClip m_spawnAudioClip;
        public AudioClip m_destroyAudioClip;

        [HideInInspector]
        public Transform m_transform;

        /// <summary>
        /// Serialized, so its value comes with the prefab; BaseBlock only reads it through
        /// BlockLevel.
        /// </summary>
        [SerializeField]
        protected int m_blockLevel; // Visible in debug for debugging
        protected bool m_canMerge;

        /// <summary>
        /// -1 means no ID yet; Start requests and registers one only in that case, so calling Init
        /// before Start prevents a second registration.
        /// </summary>
        private int m_blockID = -1;

        // Cached - Collider, rigidbody, and local pivot
        private Collider2D m_collider;
        private Rigidbody2D m_rigidBody;
        /// <summary>
        /// Collider bounds centre in local space, computed on the first GetLocalPivot call and
        /// never recomputed; the flag marks that it is done.
        /// </summary>
        private Vector3 m_localPivot;
        private bool m_localPivotDone;
        /// <summary>
        /// Last sprite given to UpdateBlockSprite, so repeated calls with the same sprite skip the
        /// renderer write.
        /// </summary>
        private Sprite m_lastSprite;

        // Sprite renderer
        public SpriteRenderer m_spriteRenderer;

        // Requirements
        public float m_needsElevatorDistance = -1.0f;
        /// <summary>
        /// Current providers, where null means none is assigned. Assign through the EnergyBlock and
        /// OfficeBlock properties so the providers' usage counts stay matched.
        /// </summary>
        protected EnergyBlock m_energyBlock;
        protected Office m_officeBlock;
        [Header("Requirements")]
        public int m_powerConsumption;
        public int m_workConsumption;
        public float m_ghostBlockAreaSize;
        /// <summary>
        /// Starts true so a block is not flagged as lacking an elevator before UpdateDependencies
        /// has run.
        /// </summary>
        private bool m_gotElevator = true;

        // Burn!
        [Header("Fire and Death")]
        [SerializeField]
        private bool m_canCatchFire = true;
        [SerializeField]
        private float m_fireBurnTime = 60.0f;
        [SerializeField]
        private GameObject m_customExplodeVFX;
        [SerializeField]
        private bool m_shockwaveOnDestruction;
        [SerializeField]
        private float m_shockwaveRadius = 8.0f;
        [SerializeField]
        private float m_shockwaveMagnitude = 40.0f;

        /// <summary>
        /// Fire burning this block; non-null means IsInFire returns true.
        /// </summary>
        private Fire m_fire;
        /// <summary>
        /// Set by UpdateDependencies: false when a fire station lies within the FireMgr safe
        /// radius, true otherwise.
        /// </summary>
        private bool m_fireHazard = true;

        // Health
        public float m_health = 1.0f;


        // FreePositioning code
        public float m_objectRadius = 0.5f;

        // Extras
        public bool m_isErasable = true;

        // Tower Growing
        private bool m_spawnSmoothlyGrowing = true;

        // Linked list nodes to deregister and achieve O(1)
        private LinkedListNode<BaseBlock> m_registerNode;
        /// <summary>
        /// Nodes handed back by MainLoop so it can remove this block from its lists without
        /// searching; OnDestroy clears them after UnRegisterBlock.
        /// </summary>
        private LinkedListNode<BaseBlock> m_blockTypeListNode;

        // Alerts
        private AlertType m_alertType;
        /// <summary>
        /// Alert object created for m_alertType and parented to this block; null while the alert is
        /// None.
        /// </summary>
        private GameObject m_alertObject;

        /// <summary>
        /// Dummy blocks return early from Start and OnDestroy, so they get no ID, registration,
        /// dependencies or growth.
        /// </summary>
        public bool m_isDummy;
        /// <summary>
        /// Reference count of smooth-update requests. MainLoop registration happens on the step
        /// from 0 to 1 and removal on the step from 1 to 0.
        /// </summary>
        private int m_registerSmoothUpdate;

        public Vector3 DesiredScale
        {
            get
            {
                return m_desiredScale;
            }
        }

        public Vector3 ScaleGrowSpeed
        {
            get
            {
                return m_scaleGrowSpeed;
            }
        }
    
        // Exposed functions
        public int BlockLevel
        {
            get
            {
                return m_blockLevel;
            }
        }
        public int BlockID
        {
            get
            {
                return m_blockID;
            }
        }
        public bool CanMerge()
        {
            return m_canMerge;
        }
        /// <summary>
        /// Fetched lazily because Awake does not cache it; Unity's boolean test also fetches it
        /// again if the cached component was destroyed.
        /// </summary>
        public Collider2D GetCollider()
        {
            if(!m_collider)
            {
                m_collider = GetComponent<Collider2D>();
            }
            return m_collider;
        }
        public Rigidbody2D GetRigidBody()
        {
            if (!m_rigidBody)
            {
                m_rigidBody = GetComponent<Rigidbody2D>();
            }
            return m_rigidBody;
        }
        /// <summary>
        /// Moving means squared speed above 0.1, that is, speed above about 0.316 units per second.
        /// </summary>
        public bool IsMoving()
        {
            return GetVelocity().sqrMagnitude > 0.1f;
        }
        public Vector3 GetVelocity()
        {
            return GetRigidBody().velocity;
        }
        public float GetSpeed()
        {
            return GetVelocity().magnitude;
        }
        public bool IsMoreRotatedThan(float thresholdAngle)
        {
            float curAngle = m_transform.rotation.eulerAngles.z;
            // Unity's eulerAngles.z lies in 0..360, so values above 180 are shifted down; for
            // example, 350 becomes -10, which is inside a threshold of 15.
            if (curAngle > 180.0f)
            {
                curAngle -= 360.0f;  // now value between -180 --> 180
            }
            else if(curAngle < -180.0f)
            {
                curAngle += 360.0f;  // now value between -180 --> 180
            }

            // The test is symmetric and strict: with a threshold of 15, angles of -20 or 20 count
            // as too rotated, while exactly 15 does not.
            if (curAngle < -thresholdAngle || curAngle > thresholdAngle)
            {
                // Too rotated
                return true;
            }
            return false;
        }

        public Vector3 GetLocalPivot()
        {
            // m_transform is set in Awake, so this needs Awake to have run.
            if(m_localPivotDone == false)
            {
                m_localPivotDone = true;
                m_localPivot = m_transform.InverseTransformPoint(
                        GetCollider().bounds.center);
            }
            return m_localPivot;
        }
        /// <summary>
        /// Uses the cached local offset, so the result follows later moves and rotations of the
        /// block.
        /// </summary>
        public Vector3 GetWorldPivot()
        {
            return m_transform.TransformPoint(GetLocalPivot());
        }
        public float GetAngle()
        {
            return m_transform.eulerAngles.z;
        }
        public Bounds GetBounds()
        {
            return GetCollider().bounds;
        }

        // MonoBehaviour
        protected void Awake()
        {
            // Cached in Awake because Awake runs before Start and before any other method that
            // reads m_transform.
            m_transform = transform;
            m_spriteRenderer = GetComponent<SpriteRenderer>();
        }
        public void Init(int blockID)
        {
            // Update id, will NOT update the mainloop since this function is called
            // from RegisterBlock() to prevent spinning back!!
            m_blockID = blockID;
        }

        // Unity API
        protected void Start()
        {
            if(m_isDummy)
            {
                return;
            }
            // Growth restarts from m_spawnScale only while enabled; DontSpawnSmoothlyGrowing has
            // to be called before Start to skip it.
            if(m_spawnSmoothlyGrowing)
            {
                RegisterSmoothUpdate();
                m_transform.localScale = m_spawnScale;
            }
            // CreateBlock already calls Init and RegisterBlock, so this branch only covers blocks
            // that reach Start without an ID.
            if (BlockID == -1)
            {
                Init(MonoSingleton<MainLoop>.Instance.GetNewBlockID());

                // Register block to allocate new ID and register block in mainloop
                MonoSingleton<MainLoop>.Instance.RegisterBlock(this);
            }
            // Build buttons are refreshed after a block appears; OnDestroy does the same after
            // removal.
            MonoSingleton<HudBuildButtons>.Instance.CheckButtonsToEnable();

            UpdateDependencies();
        }

        /// <summary>
        /// Returns -1 when no provider is assigned, the same value an unassigned BlockID has.
        /// </summary>
        public int GetEnergyBlockID()
        {
            return m_energyBlock == null ? -1 : m_energyBlock.BlockID;
        }
        public int GetOfficeBlockID()
        {
            return m_officeBlock == null ? -1 : m_officeBlock.BlockID;
        }

        public EnergyBlock EnergyBlock
        {
            get
            {
                return m_energyBlock;
            }
            // Moves this block's consumption from the old provider to the new one. With a
            // consumption of 3, the old provider's usage drops by 3 and the new one's rises by 3.
            // Assigning the same provider again releases and then re-requests, so its count ends
            // unchanged; assigning null only releases.
            set
            {
                if (m_energyBlock != null)
                {
                    // Release power from old Block
                    m_energyBlock.UnRegisterBlock(m_powerConsumption);
                }
                m_energyBlock = value;
                if (m_energyBlock != null)
                {
                    // Request power from new Block
                    m_energyBlock.RegisterBlock(m_powerConsumption);
                }
            }
        }

        public Office OfficeBlock
        {
            get
            {
                return m_officeBlock;
            }
            // Same release-then-request pattern as EnergyBlock, using m_workConsumption.
            set
            {
                if (m_officeBlock != null)
                {
                    // Release work from old Block
                    m_officeBlock.UnRegisterBlock(m_workConsumption);
                }
                m_officeBlock = value;
                if (m_officeBlock != null)
                {
                    // Request work from new Block
                    m_officeBlock.RegisterBlock(m_workConsumption);
                }
            }
        }

        public bool GotElevator
        {
            get
            {
                return m_gotElevator;
            }
        }


        public float FireBurnTime
        {
            get
            {
                return m_fireBurnTime;
            }
        }
        /// <summary>
        /// True only if the block may burn, no fire station covers it and it is not already
        /// burning.
        /// </summary>
        public bool IsInFireHazard()
        {
            return m_canCatchFire && m_fireHazard && !IsInFire();
        }

        public void SetInFire(Fire fire)
        {
            m_fire = fire;
        }

        public bool IsInFire()
        {
            return m_fire != null;
        }

        protected void OnDestroy()
        {
            if(m_isDummy)
            {
                return;
            }
            // Releases the consumption directly rather than through the setter, then clears the
            // field so it cannot be released twice. Unity's boolean test skips a provider whose
            // object was already destroyed.
            if(m_energyBlock)
            {
                // Must exist. If not => Code major error
                m_energyBlock.UnRegisterBlock(m_powerConsumption);
                m_energyBlock = null;
            }
            if (m_officeBlock)
            {
                // Must exist. If not => Code major error
                m_officeBlock.UnRegisterBlock(m_workConsumption);
                m_officeBlock = null;
            }
            if (m_fire != null)
            {
                // The fire component is destroyed together with the block.
                Destroy(m_fire);
                m_fire = null;
            }
            // In case Balancity.MainLoop is destroyed first
            if(MonoSingleton<MainLoop>.HasInstance())
            {
                // Drops every outstanding smooth-update request; the last decrement removes the
                // block from MainLoop's smooth list.
                while(m_registerSmoothUpdate > 0)
                {
                    UnregisterSmoothUpdate();
                }
                MonoSingleton<MainLoop>.Instance.UnRegisterBlock(this);
                m_registerNode = null;
                m_blockTypeListNode = null;
                // In case we destroyed at game exit, HudBuildButtons might be already destroyed
                if (MonoSingleton<HudBuildButtons>.HasInstance() && MonoSingleton<LevelConfig>.HasInstance())
                {
                    MonoSingleton<HudBuildButtons>.Instance.CheckButtonsToEnable();
                }
            }
        }

        // Mainloop Registering Linked list node so we can deregister in O(1)
        public void SetBasicBlockListNode(LinkedListNode<BaseBlock> node)
        {
            m_registerNode = node;
        }
        public void SetBlockTypeListNode(LinkedListNode<BaseBlock> node)
        {
            m_blockTypeListNode = node;
        }
        public LinkedListNode<BaseBlock> GetBasicBlockListNode()
        {
            return m_registerNode;
        }
        public LinkedListNode<BaseBlock> GetBlockTypeListNode()
        {
            return m_blockTypeListNode;
        }

        /// <summary>
        /// Subclasses override this to report their own type; plain blocks report Basic.
        /// </summary>
        public virtual BlockType GetBlockType()
        {
            return BlockType.Basic;
        }

        public void ValidateDependencies()
        {
            // Check if things requiring power or work, have them.
            if (m_powerConsumption > 0.0f || m_workConsumption > 0.0f)
            {
                if (m_energyBlock != null)
                {
                    Vector3 pos = m_transform.position;
                    if (!m_energyBlock.CanApplyEnergyTo(pos.x, pos.y, m_objectRadius))
                    {
                        // We lost power for some reason.
                        // Unregister from the Powerplant
                        m_energyBlock.UnRegisterBlock(m_powerConsumption);
                        m_energyBlock = null;
                        // Alert of no-energy was already spawned
                    }
                }
                if(m_officeBlock != null)
                {
                    Vector3 pos = m_transform.position;
                    if (!m_officeBlock.CanApplyWorkTo(pos.x, pos.y, m_objectRadius))
                    {
                        // We lost work for some reason.
                        // Unregister from the Office
                        m_officeBlock.UnRegisterBlock(m_workConsumption);
                        m_officeBlock = null;
                    }
                }
            }
        }
        public void UpdateDependencies()
        {
            // Providers are assigned to the fields directly and bypass the setters, so no
            // RegisterBlock call is made here for a provider that is found.
            Vector3 pos = m_transform.position;

            if (m_powerConsumption > 0.0f)
            {
                // The search runs only when nothing is assigned; a provider already assigned is
                // kept even if it is out of range, until ValidateDependencies drops it.
                if (m_energyBlock == null)
                {
                    m_energyBlock = MonoSingleton<MainLoop>.Instance.FindAEnergyBlock(pos.x, pos.y,
                                        m_objectRadius, m_powerConsumption);
                }
            }

            if (m_workConsumption > 0.0f)
            {
                if (m_officeBlock == null)
                {
                    m_officeBlock = MonoSingleton<MainLoop>.Instance.FindAOffice(pos.x, pos.y,
                        m_objectRadius, m_workConsumption);
                }
            }

            {
                // Any fire station within the FireMgr safe radius removes the fire hazard; finding
                // none leaves the block able to catch fire.
                BaseBlock basicStation = MonoSingleton<MainLoop>.Instance.FindFirstBlockByType(BlockType.FireStation,
                    pos.x, pos.y, MonoSingleton<FireMgr>.Instance.m_fireStationSafeRadius, true);

                m_fireHazard = basicStation == null;
            }

            // A non-positive distance means no elevator is needed; the default of -1 keeps
            // m_gotElevator true.
            if (m_needsElevatorDistance > 0.0f)
            {
                BaseBlock elevator = MonoSingleton<MainLoop>.Instance.FindFirstBlockByType(BlockType.Elevator,
                    pos.x, pos.y, m_needsElevatorDistance, true);
                m_gotElevator = elevator != null;
            }
            else
            {
                m_gotElevator = true;
            }
        }

        private void UpdateGrowingScale()
        {
            // Tower grouth time is dt but if we are in bulldozer mode / config we use dt unscaled since pause does not really
            // mean a pause but a slowdown
            float deltaTime = Time.deltaTime;
            // During a slowdown that is not a pause, unscaled time keeps growth at full speed.
            if (PwrpSlowdown.sUsingSlowDown && !MonoSingleton<MainLoop>.Instance.IsPaused())
            {
                deltaTime = Time.unscaledDeltaTime;
            }

            // Only x is compared, so all axes grow together and stop when x reaches the target.
            // For example, scale 0.9 plus 4 * 0.05 gives 1.1, which snaps to 1 and ends the smooth
            // update.
            if (m_transform.localScale.x < m_desiredScale.x)
            {
                Vector3 newSmallScale = m_transform.localScale + m_scaleGrowSpeed * deltaTime;
                if (newSmallScale.x > m_desiredScale.x)
                {
                    m_transform.localScale = m_desiredScale;
                    UnregisterSmoothUpdate();
                }
                else
                {
                    m_transform.localScale = newSmallScale;
                }
            }
        }

        /// <summary>
        /// When called before Start, Start sets the scale to startScale and registers for smooth
        /// updates, so growth continues from that point.
        /// </summary>
        public void ResumeSmoothlyGrowing(Vector3 startScale, Vector3 desiredScale, Vector3 scaleVelocity)
        {
            m_spawnSmoothlyGrowing = true;
            m_spawnScale = startScale;
            m_desiredScale = desiredScale;
            m_scaleGrowSpeed = scaleVelocity;
        }

        public void DontSpawnSmoothlyGrowing()
        {
            m_spawnSmoothlyGrowing = false;
        }
        public void SmoothUpdate()
        {
            UpdateGrowingScale();
        }
        public void UpdateBlockSprite(Sprite newSprite)
        {
            if (m_lastSprite != newSprite)
            {
                m_spriteRenderer.sprite = newSprite;
                m_lastSprite = newSprite;
            }
        }

        protected void UpdateAlert()
        {
            // Energy is judged only by whether a provider is assigned.
            bool gotEnergy = m_energyBlock != null;
            AlertType alert = GetAlertType(gotEnergy);
            // The alert object is recreated only when the alert type changes, so repeated calls
            // with the same state do nothing.
            if(alert != m_alertType)
            {
                if(m_alertObject != null)
                {
                    // Remove previous alert and its related sprite
                    Destroy(m_alertObject);
                    m_alertObject = null;
                }


                // No center, children are on world position
                Vector3 pos = GetWorldPivot();

                // Instantiate alert prefab (depends ->type<- of alert)
                switch (alert)
                {
                    // With None the old object has already been destroyed and m_alertObject stays
                    // null.
                    case AlertType.None:
                        break;
                    case AlertType.Energy:
                        // The alert spawns at the collider centre with the block's rotation and is
                        // then parented so it follows the block.
                        m_alertObject = Instantiate(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetUIReferences().m_alertNoPower, pos, m_transform.rotation);
                        m_alertObject.transform.parent = m_transform;
                        break;
                    case AlertType.Work:
                        m_alertObject = Instantiate(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetUIReferences().m_alertNoWork, pos, m_transform.rotation);
                        m_alertObject.transform.parent = m_transform;
                        break;
                    case AlertType.Elevator:
                        m_alertObject = Instantiate(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetUIReferences().m_alertNoElevator, pos, m_transform.rotation);
                        m_alertObject.transform.parent = m_transform;
                        break;
                }
                m_alertType = alert;
            }
        }

        protected AlertType GetAlertType(bool withEnergy)
        {
            // Go one by one on how to go pink.
            if (withEnergy || m_powerConsumption <= 0.0f)
            {
                if (m_workConsumption > 0.0f && m_officeBlock == null)
                {
                    return AlertType.Work;
                }
                if (m_gotElevator == false)
                {
                    return AlertType.Elevator;
                }
                return AlertType.None;
            }

            return AlertType.Energy;
        }

        public void RemoveFromToBeDestroyedEnergyBlock(EnergyBlock eb)
        {
            // Only a block linked to this exact provider releases and clears it; any other block
            // is left as it is.
            if (m_energyBlock == eb)
            {
                m_energyBlock.UnRegisterBlock(m_powerConsumption);
                m_energyBlock = null;
            }
        }

        public void RemoveFromToBeDestroyedOffice(Office office)
        {
            if (m_officeBlock == office)
            {
                m_officeBlock.UnRegisterBlock(m_workConsumption);
                m_officeBlock = null;
            }
        }
        public static void RegisterCreateBlockCallBack(ICreateBlockCallBack cbc)
        {
            // Listeners stay in the list until unregistered; CreateBlock calls them in the order
            // they were registered.
            s_createBlockCallback.AddLast(cbc);
        }
        public static void UnregisterCreateBlockCallBack(ICreateBlockCallBack cbc)
        {
            s_createBlockCallback.Remove(cbc);
        }

        public static string GetBlockName(BlockType blockType, int blockLevel, bool plural)
        {
            // The term is built from type and level; for example, type Basic at level 2 gives
            // block_Basic_2, or block_Basic_2_p for the plural. When the translation is empty, the
            // term itself is returned.
            string termName = "block_" + blockType.ToString() + '_' + blockLevel;
            if (plural)
            {
                termName += "_p";
            }

            string txt = LocalizationManager.GetTermTranslation(termName);
            return string.IsNullOrEmpty(txt) ? termName : txt;
        }

        public static string GetBlockDescription(BlockType blockType, int blockLevel)
        {
            // For example, type Basic at level 2 gives block_Basic_Description_2, with the same
            // fallback to the term.
            string termName = "block_" + blockType.ToString() + "_Description_" + blockLevel;
            string txt = LocalizationManager.GetTermTranslation(termName);
            return string.IsNullOrEmpty(txt) ? termName : txt;
        }

        public static BaseBlock CreateBlock(BlockType blockType, Vector3 worldPosition, Quaternion rotation, int blockLevel, int blockID, bool playSpawnSound)
        {
            // An override prefab for the type and level takes precedence over the regular one;
            // with neither, nothing is created and null is returned.
            GameObject prefabUsed = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().GetOverridedBlock(blockType, blockLevel);
            if(prefabUsed == null)
            {
                prefabUsed = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().GetBlockPrefab(blockType, blockLevel);
                if (prefabUsed == null)
                {
                    return null;
                }
            }

            GameObject go = Instantiate(prefabUsed, worldPosition, rotation);

            BaseBlock bb = go.GetComponent<BaseBlock>();
            // Returns null when the instantiated prefab has no BaseBlock component.
            if (!bb)
            {
                return null;
            }
            // Init and RegisterBlock here give the block its ID before its Start runs, so Start
            // skips its own registration.
            bb.Init(blockID);
            MonoSingleton<MainLoop>.Instance.RegisterBlock(bb);
            bb.enabled = true;

            if (playSpawnSound)
            {
                MonoSingleton<AudioManager>.Instance.PlayClip2d(bb.m_spawnAudioClip);
            }

            // Callbacks. Blocks wanting to register as a success can implement this interface
            // Ex:  Tutorial
            if(s_createBlockCallback.Count > 0)
            {
                // Callbacks receive the new block before its Start has run.
                foreach (ICreateBlockCallBack cbc in s_createBlockCallback)
                {
                    cbc.OnBlockCreated(blockType, blockLevel, bb);
                }
            }
            return bb;
        }

        // Use this method to destroy a building so it will do the graphical effect
        public void DestroyBlock(bool useShockwave)
        {
            GameObject go;
            if(m_customExplodeVFX)
            {
                go = Instantiate(m_customExplodeVFX, this.GetWorldPivot(), Quaternion.identity);
            }
            else
            {
                // Explode particles
                go = Instantiate(MonoSingleton<ScenarioBasics>.Instance.GetBlockExplosionFX(),
                                                                                                     this.GetWorldPivot(),
                                                                                                     Quaternion.identity);

                // Tint particle according to block sprite
                ParticleSystemRenderer psr = go.GetComponent<ParticleSystemRenderer>();
                // Points the particle material at the sprite's region inside its texture. A 64x32
                // sprite at (128, 0) in a 256x256 texture gives an offset of (0.5, 0) and a scale
                // of (0.25, 0.125).
                Texture2D mainTex = m_spriteRenderer.sprite.texture;
                Rect texRect = m_spriteRenderer.sprite.textureRect;
                psr.material.mainTexture = mainTex;
                psr.material.mainTextureOffset = new Vector2(texRect.min.x / mainTex.width, texRect.min.y / mainTex.height);
                psr.material.mainTextureScale = new Vector2(texRect.width / mainTex.width, texRect.height / mainTex.height);

                // Expand particles according to collider bounds
                Bounds b = this.GetCollider().bounds;
                // Extents are half sizes, so a 2 by 4 collider scales the effect to (1, 2, 1); z
                // is kept at 1.
                Vector3 scale = b.extents;
                scale.z = 1.0f;
                go.transform.localScale = scale;
            }

            // The effect object is removed after two seconds.
            Destroy(go, 2.0f);

            // A block with a shockwave gets the shockwave shake instead of the destroy shake, and
            // its destroy sound is not played.
            if(m_shockwaveOnDestruction && useShockwave)
            {
                Shockwave(GetWorldPivot(), m_shockwaveRadius, m_shockwaveMagnitude);
            }
            else
            {
                MonoSingleton<CameraController>.Instance.DestroyBlockShake();
                MonoSingleton<AudioManager>.Instance.PlayClip2d(m_destroyAudioClip);
            }

            Destroy(this.gameObject);
        }
        public static void Shockwave(Vector3 center, float radius, float impulseMagnitude)
        {
            MonoSingleton<CameraController>.Instance.ShockwaveShake();
            Collider2D[] collidersAround = Physics2D.OverlapCircleAll(center, radius);
            foreach (Collider2D collideObj in collidersAround)
            {
                BaseBlock bb = collideObj.GetComponent<BaseBlock>();
                // Only colliders that carry both a BaseBlock and a Rigidbody2D are pushed.
                if (bb == null)
                {
                    // Just objects
                    continue;
                }
                Rigidbody2D rb = collideObj.GetComponent<Rigidbody2D>();
                if (rb == null)
                {
                    // Just objects
                    continue;
                }
                Vector3 blockPivot = bb.GetWorldPivot();

                // go from pivot to block
                Vector3 force = blockPivot - center;
                force.Normalize();
                force *= impulseMagnitude;
                rb.AddForceAtPosition(force, blockPivot, ForceMode2D.Impulse);
            }
        }

        // Update basic flow
        protected void RegisterSmoothUpdate()
        {
            m_registerSmoothUpdate++;
            if(m_registerSmoothUpdate == 1)
            {
                MonoSingleton<MainLoop>.Instance.RegisterBlockSmoothUpdate(this);
            }
        }
        protected void UnregisterSmoothUpdate()
        {
            m_registerSmoothUpdate--;
            if(m_registerSmoothUpdate == 0)
            {
                MonoSingleton<MainLoop>.Instance.UnregisterBlockSmoothUpdate(this);
            }
        }
        public bool IsRegisteredInSmoothUpdate
        {
            get
            {
                return m_registerSmoothUpdate > 0;
            }
        }
        public void RestoreColor()
        {
            m_spriteRenderer.color = Color.white;
        }
        public void SetColor(Color color)
        {
            m_spriteRenderer.color = color;
        }

        /// <summary>
        /// Null input gives null; otherwise the result is the BaseBlock on the same object, if
        /// there is one.
        /// </summary>
        public static BaseBlock GetBlockFromRigidBody2D(Rigidbody2D rb2d)
        {
            if(rb2d != null && rb2d.gameObject != null)
            {
                return rb2d.gameObject.GetComponent<BaseBlock>();
            }
            return null;
        }

        public static BaseBlock GetBlockFromCollider2D(Collider2D c2d)
        {
            if (c2d != null && c2d.gameObject != null)
            {
                return c2d.gameObject.GetComponent<BaseBlock>();
            }
            return null;
        }

        /// <summary>
        /// Perfect means the last UpdateAlert found no missing requirement.
        /// </summary>
        public bool IsInPerfectState()
        {
            return m_alertType == AlertType.None;
        }

        /// <summary>
        /// Implemented by listeners added through RegisterCreateBlockCallBack.
        /// </summary>
        public interface ICreateBlockCallBack
        {
            void OnBlockCreated(BlockType type, int blockLevel, BaseBlock blockCreated);
        }
    }
}
