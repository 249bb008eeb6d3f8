/*
 * Adds extra mass to the platforms visited by MainLoop.ProcessPlatforms for as long as the
 * power-up has life, and hangs chain objects under each platform to show the weight.
 * OnStartPowerup locks state saving and runs PlatformIterator, which adds the mass and puts hidden
 * chains into the shared m_chains list. The ActivateChains coroutine then reveals the chains.
 * OnUpdatePowerup drains the fill bar, and once remaining life drops below m_chainsDeathTime it
 * removes chains in pairs on a timer, taking each chain's share of mass back off its platform.
 * OnEndPowerup stops the coroutine, removes any remaining chains, wakes the platforms, unlocks
 * state saving and stores the remaining life.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class PwrpHeavy : Powerup
    {
        /// <summary>
        /// The Image on m_fill is the life bar. It is green while the power-up runs and white
        /// otherwise.
        /// </summary>
        [Header("Pwrp Heavy Options")]
        public GameObject m_fill;
        public GameObject m_chainsPrefab;

        /// <summary>
        /// Chains are created hidden, revealed by the coroutine (CreatingChains), then removed pair
        /// by pair near the end of life (DestroyingChains).
        /// </summary>
        private enum EStatus
        {
            Inactive,
            CreatingChains,
            FullyActive,
            DestroyingChains
        }

        private EStatus m_status = EStatus.Inactive;
        Image m_fillSprite;

        /// <summary>
        /// One chain instance, the platform it hangs from, and the share of the extra mass to
        /// subtract from that platform when the chain is removed.
        /// </summary>
        struct ChainHolder
        {
            public GameObject m_go;
            public Platform m_platform;
            public bool m_left;
            public float m_weight;
        }

        /// <summary>
        /// Chains are kept in creation order. Removal always takes the head, so chains go in the
        /// order they were made, one platform at a time.
        /// </summary>
        System.Collections.Generic.LinkedList<ChainHolder> m_chains;

        // Tweakables
        public float m_extraWeight = 20000.0f;
        public float m_chainDistance = 3.6f;
        public float m_chainsDeathTime = 2.0f;
        /// <summary>
        /// Seconds between pair removals, computed when removal starts. m_killChainsTimer counts
        /// down to the next removal.
        /// </summary>
        float m_killChainsDT;
        float m_killChainsTimer;
        Coroutine m_createChainsRoutine;

        // Protected:

        protected void Start()
        {
            base.Start();
            m_fillSprite = m_fill.GetComponent<Image>();
            // The bar starts at the stored life ratio, so a partly used power-up shows a partial
            // bar.
            m_fillSprite.fillAmount = RemainingLife / m_totalLife;
            m_fillSprite.color = new Color(0f, 1f, 0f, 1f);
        }

        public override bool IsPowerupActive()
        {
            return m_status != EStatus.Inactive;
        }

        /// <summary>
        /// Runs once per platform when the power-up starts. It adds the extra mass and builds that
        /// platform's chains into the list passed to the constructor.
        /// </summary>
        class PlatformIterator : MainLoop.IPlatformIterator
        {
            public PlatformIterator(float extraWeight, LinkedList<ChainHolder> chains, GameObject chainPrefab, float chainDistance)
            {
                m_extraWeight = extraWeight;
                m_chains = chains;
                m_chainPrefab = chainPrefab;
                m_chainDistance = chainDistance;
            }

            public bool Process(Platform p)
            {
                Rigidbody2D rb = p.GetComponent<Rigidbody2D>();
                if (rb)
                {
                    // With auto mass on, Unity derives mass from collider density, so auto mass is
                    // turned off before the added weight can hold.
                    rb.useAutoMass = (m_extraWeight > 0) ? false : true;
                    rb.mass += m_extraWeight;
                    if (m_extraWeight > 0)
                    {
                        BoxCollider2D boxCollider = p.GetComponent<BoxCollider2D>();
                        if (boxCollider)
                        {
                            Vector3 boundsMin = boxCollider.bounds.min;
                            Vector3 boundsMax = boxCollider.bounds.max;
                            float distance = boundsMax.x - boundsMin.x;
                            // Only 90% of the collider's world width is used, so the outer chains
                            // sit inside the platform's edges.
                            distance *= 0.9f;
                            // Chain count is the usable width over the spacing, rounded, plus one.
                            // For example, a width of 8 gives 7.2 / 3.6 = 2, so 3 chains, each
                            // carrying 20000 / 3 ≈ 6667 mass. Math.Round rounds exact halves to
                            // even, so 2.5 becomes 2.
                            float cuts = distance / m_chainDistance;
                            cuts = (float)System.Math.Round(cuts);
                            ++cuts;
                            float weight = m_extraWeight / cuts;
                            bool left = true;
                            int cutIndex = 0;
                            // Chains alternate from the outer ends inward. Continuing the 3-chain
                            // example: cut 0 is at x = -3.6, cut 1 at 3.6, and cut 2 (cutIndex now
                            // 1) at -3.6 + 3.6 = 0.
                            for (float cut = 0; cut < cuts; cut++)
                            {
                                GameObject go = UnityEngine.Object.Instantiate(m_chainPrefab, p.transform);
                                Vector3 pos = go.transform.localPosition;
                                pos.y = -0.2f;

                                if (left)
                                {
                                    pos.x = -0.5f * distance + m_chainDistance * cutIndex;
                                    left = false;
                                }
                                else
                                {
                                    pos.x = 0.5f * distance - m_chainDistance * cutIndex;
                                    left = true;
                                    ++cutIndex;
                                }
                                go.transform.localPosition = pos;

                                // Created inactive. ActivateChains shows them later in pairs.
                                go.SetActive(false);

                                ChainHolder ch;
                                ch.m_go = go;
                                ch.m_platform = p;
                                // The side comes from the final position, so a chain placed
                                // exactly at x = 0 is counted as not left.
                                ch.m_left = pos.x < 0;
                                ch.m_weight = weight;
                                m_chains.AddLast(ch);
                            }
                        }
                    }
                }

                return false;
            }

            float m_extraWeight;
            LinkedList<ChainHolder> m_chains;
            GameObject m_chainPrefab;
            float m_chainDistance;
        }

        /// <summary>
        /// Wakes each platform's sleeping rigidbody so it reacts to the mass that was just removed.
        /// </summary>
        class ActivatePlatformsPhysics : MainLoop.IPlatformIterator
        {
            public ActivatePlatformsPhysics()
            {
                // nothing
            }

            public bool Process(Platform p)
            {
                Rigidbody2D rb = p.gameObject.GetComponent<Rigidbody2D>();
                if (rb)
                {
                    rb.WakeUp();
                }
                return false;
            }
        };

        /// <summary>
        /// Removes the head of m_chains. With p null it accepts any platform. Otherwise it removes
        /// only if the head belongs to p, and returns null without removing when it does not. It
        /// returns the platform it worked on, or p unchanged when the list is empty.
        /// </summary>
        Platform RemoveLastChain(Platform p)
        {
            if (m_chains.Count > 0)
            {
                ChainHolder ch = m_chains.First.Value;

                if (p == null)
                {
                    p = ch.m_platform;
                }
                else if (ch.m_platform != p)
                {
                    // not the one, switch platform.
                    return null;
                }

                Rigidbody2D rb = ch.m_platform.GetComponent<Rigidbody2D>();
                if (rb)
                {
                    rb.mass -= ch.m_weight;
                }

                PwrpHeavyChain chain = ch.m_go.GetComponent<PwrpHeavyChain>();
                if (chain)
                {
                    // play vfx
                    var vfxObj = chain.m_vfxObject;
                    // Toggling the effect object off and on restarts it even if it was already
                    // active.
                    vfxObj.SetActive(false);
                    vfxObj.SetActive(true);

                    // trigger anim
                    var animObj = chain.m_chainSprite;
                    var anim = animObj.GetComponent<Animator>();
                    anim.Play("Disappear");
                }

                // Destruction is delayed one second so the Disappear animation and the effect can
                // play.
                UnityEngine.Object.Destroy(ch.m_go, 1.0f);
                m_chains.RemoveFirst();
            }

            return p;
        }

        void RemoveChainsPair()
        {
            // The second call only removes the next chain if it hangs from the same platform. On a
            // platform with an odd chain count, its last chain leaves on its own.
            RemoveLastChain(RemoveLastChain(null));
        }

        public override bool OnUpdatePowerup(float dt)
        {
            if (RemainingLife > 0)
            {
                foreach (var ch in m_chains)
                {
                    // Chains are children of the platform, so their world rotation is reset every
                    // frame to keep them upright while the platform tilts.
                    ch.m_go.transform.rotation = Quaternion.Euler(0, 0, 0);
                }

                float fillValue = RemainingLife / m_totalLife;
                m_fillSprite.fillAmount = fillValue;

                if (m_status != EStatus.DestroyingChains)
                {
                    if (RemainingLife < m_chainsDeathTime && m_chains.Count > 0)
                    {
                        m_status = EStatus.DestroyingChains;
                        // Pairs are spread evenly over the death time. For example, 6 chains and 2
                        // s give 2 / 3 ≈ 0.67 s per pair.
                        m_killChainsDT = m_chainsDeathTime / (m_chains.Count * 0.5f);
                        m_killChainsTimer = 0;
                    }
                }

                if (m_status == EStatus.DestroyingChains)
                {
                    // The timer was just set to 0, so the first pair is removed in the same update
                    // that starts the destruction.
                    m_killChainsTimer -= dt;
                    if (m_killChainsTimer < 0)
                    {
                        RemoveChainsPair();
                        m_killChainsTimer = m_killChainsDT;
                    }
                }

                return true;
            }
            else
            {
                // The bar shows full on expiry because OnEndPowerup resets life once it reaches
                // zero.
                m_fillSprite.fillAmount = 1;
                return false;
            }
        }

        protected override void OnStartPowerup()
        {
            // Paired with UnlockStateSave in OnEndPowerup.
            MonoSingleton<MainLoop>.Instance.LockStateSave();

            // The iterator receives this same list, so the chains it creates land in m_chains.
            m_chains = new System.Collections.Generic.LinkedList<ChainHolder>();
            PlatformIterator processor = new PlatformIterator(m_extraWeight, m_chains, m_chainsPrefab, m_chainDistance);
            MonoSingleton<MainLoop>.Instance.ProcessPlatforms(processor);

            m_status = EStatus.CreatingChains;
            m_fillSprite.color = new Color(0f, 1f, 0f, 1f);

            m_createChainsRoutine = StartCoroutine(ActivateChains());
        }

        /// <summary>
        /// After an initial 0.25 s delay, chains are activated two at a time every 0.25 s. doWait
        /// goes 0 → -1 on the first chain of a pair and triggers the wait on the second. It stops
        /// early if the status leaves CreatingChains during a wait.
        /// </summary>
        private IEnumerator ActivateChains()
        {
            float delay = 0.25f;
            yield return new WaitForSeconds(delay);

            int doWait = 0;
            foreach (ChainHolder ch in m_chains)
            {
                ch.m_go.SetActive(true);
                if (doWait < 0)
                {
                    yield return new WaitForSeconds(delay);

                    if (m_status != EStatus.CreatingChains)
                        break;

                    doWait = 0;
                }
                else
                {
                    --doWait;
                }

            }

            if (m_status == EStatus.CreatingChains)
                m_status = EStatus.FullyActive;
        }

        protected override bool OnEndPowerup()
        {
            StopCoroutine(m_createChainsRoutine);
            m_createChainsRoutine = null;

            // Each removal subtracts that chain's weight from its platform. Once every chain is
            // gone, each platform has had the full extra mass taken back.
            while (m_chains.Count > 0)
            {
                RemoveChainsPair();
            }

            ActivatePlatformsPhysics activatePlatformProcessor = new ActivatePlatformsPhysics();
            MonoSingleton<MainLoop>.Instance.ProcessPlatforms(activatePlatformProcessor);

            m_chains.Clear();
            MonoSingleton<MainLoop>.Instance.UnlockStateSave();
            m_status = EStatus.Inactive;

            // True when life is used up. Life is then reset to full for the next use, and the
            // value is stored in the progression data either way.
            bool ret = (RemainingLife <= 0.0f);
            if (ret)
            {
                ResetRemainingLife();
            }

            MonoSingleton<ProgressionManager>.Instance.SetPowerupRemainingLife(GetPowerupType(), RemainingLife);

            m_fillSprite.color = new Color(1f, 1f, 1f, 1f);
            return ret;
        }

        public override EPowerupType GetPowerupType()
        {
            return EPowerupType.Heavy;
        }
    }

}
