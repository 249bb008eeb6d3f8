/*
 * Turns power plant pollution into a happiness factor and into drifting pollution clouds.
 * CalculateHappinessFactorAt combines nearby plant pollution with bonuses from trees, train
 * stations, highways and plane tunnels. RecalculatePolution rebuilds a set of grid-cell foci: each
 * plant spreads its pollution onto nearby cells through AddPolutionSink, then each focus stores
 * the happiness factor at its cell centre. Every frame in play, each focus keeps a number of
 * clouds that matches that factor, taking them from and returning them to a shared pool of
 * inactive cloud objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class PolutionManager : MonoSingleton<PolutionManager>
    {
        /// <summary>
        /// Sums m_polutionFactor of power plants within PowerPlantNearbyDistance of m_pos,
        /// comparing squared distances. The cast to PowerPlant depends on this being passed only to
        /// ProcessBlocksByType for power plants.
        /// </summary>
        private class CalculateNearbyPolution : MainLoop.CustomBlockProcess
        {
            public float m_amount;
            public Vector3 m_pos = Vector3.zero;

            public override bool ProcessBlock(BaseBlock b)
            {
                float nearbyDistance = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PowerPlantNearbyDistance;
                float maxDistance2 = nearbyDistance * nearbyDistance;
                Vector3 blockPos = b.transform.position;

                if(Welsarex.Math.GetIsInDistance2(blockPos.x, blockPos.y, m_pos.x, m_pos.y, maxDistance2))
                {
                    PowerPlant plant = (PowerPlant)(b);
                    m_amount += plant.m_polutionFactor;
                }

                return true;
            }
        }

        /// <summary>
        /// One shared instance; CalculateHappinessFactorAt resets its amount and position before
        /// each pass.
        /// </summary>
        private static CalculateNearbyPolution s_CNPCallback = new CalculateNearbyPolution();

        /// <summary>
        /// A negative pollutionAmount, the default, makes the method sum nearby plants itself; foci
        /// pass their already accumulated amount instead. Each term is capped by its config
        /// maximum, and the product is clamped to the configured happiness range.
        /// </summary>
        public static float CalculateHappinessFactorAt(Vector3 pos, float pollutionAmount = -1.0f)
        {
            GlobalConfig cfg = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();

            if (pollutionAmount < 0)
            {

                s_CNPCallback.m_amount = 0;
                s_CNPCallback.m_pos = pos;

                MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.PowerPlant, s_CNPCallback);
                pollutionAmount = s_CNPCallback.m_amount;
            }

            float polutionFactor = MonoSingleton<MainLoop>.Instance.CurrentPerks.PolutionFactor;

            // The perk factor scales the raw penalty before the cap, so the penalty never exceeds
            // PowerPlantsMaxPenalty.
            float powerResult = pollutionAmount * cfg.PowerPlantBasePenalty * polutionFactor;
            powerResult = Mathf.Min(cfg.PowerPlantsMaxPenalty, powerResult);

            int nearbyTrees = MonoSingleton<MainLoop>.Instance.GetCountOfNearbyBlocksByType(BlockType.Tree, pos.x, pos.y, cfg.TreeNearbyDistance, false);

            float treeResult = nearbyTrees * cfg.TreeBaseBonus;
            treeResult = Mathf.Min(cfg.TreesMaxBonus, treeResult);

            int publicTransportsResult = MonoSingleton<MainLoop>.Instance.GetCountOfNearbyBlocksByType(BlockType.TrainStation, pos.x, pos.y, cfg.TrainNearbyDistance, false);

            float transportBonus = publicTransportsResult * cfg.TrainBaseBonus;
            transportBonus = Mathf.Min(cfg.TrainsMaxBonus, transportBonus);

            int highwayResult = MonoSingleton<MainLoop>.Instance.GetCountOfNearbyBlocksByType(BlockType.Highway, pos.x, pos.y, cfg.HighwayNearbyDistance, false);

            float highwayBonus = highwayResult * cfg.HighwayBaseBonus;
            highwayBonus = Mathf.Min(cfg.HighwaysMaxBonus, highwayBonus);

            int planeTunnelResult = MonoSingleton<MainLoop>.Instance.GetCountOfNearbyBlocksByType(BlockType.PlaneTunnel, pos.x, pos.y, cfg.PlaneTunnelsNearbyDistance, false);

            float planeTunnelBonus = planeTunnelResult * cfg.PlaneTunnelBaseBonus;
            planeTunnelBonus = Mathf.Min(cfg.PlaneTunnelsMaxBonus, planeTunnelBonus);

            // For example, a pollution penalty of 0.3, a tree bonus of 0.1 and a transport bonus
            // of 0.2, with no highways or tunnels, give (1 - 0.3 + 0.1) * 1.2 = 0.96 before
            // clamping.
            float result = (1 - powerResult + treeResult) * (1 + transportBonus) * (1 + highwayBonus) * (1 + planeTunnelBonus);

            result = Mathf.Clamp(result, cfg.MinHappinessFactor, cfg.MaxHappinessFactor);

            return result;
        }

        /// <summary>
        /// Read by UpdateClouds: while this is set, visible clouds fade out instead of in.
        /// </summary>
        private bool m_startedGameOver;

        public bool StartedGameOver
        {
            get
            {
                return m_startedGameOver;
            }
        }

        public void StartGameOver()
        {
            m_startedGameOver = true;
        }

        /// <summary>
        /// One pooled cloud object with its drift speed in world units per second.
        /// </summary>
        class PolutionCloud
        {
            public GameObject m_cloud;

            public Vector2 m_speed = new Vector2(0, 0);
            public float m_targetAlpha = 1;
        };

        /// <summary>
        /// One grid cell of pollution. m_amount is the summed plant pollution landing in the cell,
        /// and m_polutionFactor is the happiness factor at its centre. m_clouds holds visible
        /// clouds, and m_cloudsToKill holds those fading out before they go back to the pool.
        /// </summary>
        class PolutionFocus
        {
            public float m_amount;
            public float m_polutionFactor;
            public Vector3 m_pos = Vector3.zero;

            private LinkedList<PolutionCloud> m_clouds = new LinkedList<PolutionCloud>();

            private LinkedList<PolutionCloud> m_cloudsToKill = new LinkedList<PolutionCloud>();

            public PolutionFocus()
            {
            }

            public bool ShouldDestroy()
            {
                // A focus is kept while any of its clouds are still alive, even at zero pollution,
                // so its clouds finish fading before RecalculatePolution drops it.
                return m_amount < 0.1f && m_clouds.Count == 0 && m_cloudsToKill.Count == 0;
            }

            public void CalculatePolutionFactor()
            {
                m_polutionFactor = PolutionManager.CalculateHappinessFactorAt(m_pos, m_amount);
            }

            public void AddSinkToPolutionFocus(float polutionAmount)
            {
                m_amount += polutionAmount;
            }

            public void UpdateClouds(PolutionManager pm, float dt)
            {
                // Without prefabs no new cloud can be created, so the focus does nothing.
                if (pm.m_cloudsPrefabs.Length < 1)
                {
                    return;
                }

                int numClouds = 0;

                // Lower happiness means more clouds: below 0.3 gives 3, below 0.5 gives 2, below
                // 0.9 gives 1, and 0.9 or more gives none. For example, a factor of 0.4 keeps 2
                // clouds.
                if (m_polutionFactor < 0.3f)
                {
                    numClouds = 3;
                }
                else if (m_polutionFactor < 0.5f)
                {
                    numClouds = 2;
                }
                else if (m_polutionFactor < 0.9f)
                {
                    numClouds = 1;
                }

                float cellWidth = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PolutionPlantCellWidth;

                float maxDistance = cellWidth * 0.5f;

                if (m_clouds.Count < numClouds)
                {
                    while (m_clouds.Count < numClouds)
                    {
                        // Normalizing the random offset places each new cloud on the circle of
                        // radius half a cell around the cell centre.
                        Vector3 offset = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), 0);

                        offset.Normalize();

                        offset = offset * maxDistance;

                        Vector3 pos = m_pos + offset;

                        GameObject newCloud = pm.GetNewCloud(pos);

                        PolutionCloud pc = new PolutionCloud();

                        pc.m_cloud = newCloud;

                        // Drift is mostly sideways: up to 0.1 units per second in x and 0.01 in y.
                        pc.m_speed.x = Random.Range(-0.1f, 0.1f);
                        pc.m_speed.y = Random.Range(-0.01f, 0.01f);

                        m_clouds.AddLast(pc);
                    }
                }
                else if (m_clouds.Count > numClouds)
                {
                    while (m_clouds.Count > numClouds)
                    {
                        // Surplus clouds are taken from the tail and fade out through
                        // m_cloudsToKill rather than vanishing at once.
                        LinkedListNode<PolutionCloud> node = m_clouds.Last;

                        m_cloudsToKill.AddLast(node.Value);

                        m_clouds.RemoveLast();
                    }
                }

                {
                    LinkedListNode<PolutionCloud> node = m_cloudsToKill.First;

                    while (node != null)
                    {
                        SpriteRenderer rend = node.Value.m_cloud.GetComponent<SpriteRenderer>();

                        if (rend != null)
                        {
                            Color c = rend.color;

                            // Alpha drops by dt each frame, so a fully opaque cloud fades out in
                            // about one second before it goes back to the pool.
                            c.a -= dt;

                            if (c.a < 0)
                            {
                                c.a = 0;
                                rend.color = c;

                                pm.ReleaseCloud(node.Value.m_cloud);

                                LinkedListNode<PolutionCloud> nodeToRemove = node;
                                // The next node is taken before removal, because a removed
                                // LinkedListNode no longer links into the list.
                                node = node.Next;
                                m_cloudsToKill.Remove(nodeToRemove);
                                continue;
                            }

                            rend.color = c;
                        }

                        Vector3 vpos = node.Value.m_cloud.transform.position;

                        vpos.x += node.Value.m_speed.x * dt;
                        vpos.y += node.Value.m_speed.y * dt;

                        node.Value.m_cloud.transform.position = vpos;
                        node = node.Next;
                    }
                }

                LinkedListNode<PolutionCloud> itn = m_clouds.First;

                while (itn != null)
                {
                    PolutionCloud cloud = itn.Value;

                    SpriteRenderer rend = cloud.m_cloud.GetComponent<SpriteRenderer>();

                    if (rend != null)
                    {
                        // At game over, visible clouds fade toward zero. Otherwise they fade in to
                        // full opacity over about a second, starting from the zero alpha that
                        // GetNewCloud gives them.
                        if (pm.StartedGameOver)
                        {
                            Color c = rend.color;

                            c.a -= dt;
                            c.a = Mathf.Max(0, c.a);
                            rend.color = c;
                        }
                        else
                        {
                            Color c = rend.color;

                            c.a += dt;
                            c.a = Mathf.Min(1, c.a);
                            rend.color = c;
                        }
                    }

                    Vector3 vpos = cloud.m_cloud.transform.position;

                    vpos.x += cloud.m_speed.x * dt;
                    vpos.y += cloud.m_speed.y * dt;

                    cloud.m_cloud.transform.position = vpos;

                    // A cloud that drifts farther than about 1.1 times half a cell (a squared
                    // limit of 1.2 times) is moved to the kill list. The count then falls below
                    // the target, and a fresh cloud is spawned on the next update. For example,
                    // with a cell width of 2, a cloud is retired beyond about 1.095 units from the
                    // centre.
                    if ((m_pos - vpos).sqrMagnitude > maxDistance * maxDistance * 1.2f)
                    {
                        LinkedListNode<PolutionCloud> nodeToRemove = itn;
                        itn = itn.Next;
                        m_cloudsToKill.AddLast(nodeToRemove.Value);
                        m_clouds.Remove(nodeToRemove);
                        continue;
                    }

                    itn = itn.Next;
                }
            }

            /// <summary>
            /// Returns all the focus's clouds to the pool, for when the focus is dropped.
            /// </summary>
            public void ReleaseClouds(PolutionManager pm)
            {
                foreach (PolutionCloud cloud in m_clouds)
                {
                    pm.ReleaseCloud(cloud.m_cloud);
                }
                foreach (PolutionCloud cloud in m_cloudsToKill)
                {
                    pm.ReleaseCloud(cloud.m_cloud);
                }
            }
        };

        /// <summary>
        /// All current foci. The list persists across RecalculatePolution, so foci keep their
        /// clouds while amounts are rebuilt.
        /// </summary>
        private LinkedList<PolutionFocus> m_polutionList = new LinkedList<PolutionFocus>();

        /// <summary>
        /// Spreads one plant's m_polutionFactor onto a grid of probe points spaced one cell width
        /// apart over the square around its pivot, adding it at each probe strictly inside
        /// PowerPlantNearbyDistance. For example, a distance of 3 and a cell width of 2 give probes
        /// at offsets -3, -1, 1 and 3 on each axis; only the four at (±1, ±1), about 1.41 away, are
        /// inside. The loops end only if the cell width is positive.
        /// </summary>
        private class ReviewPlants : MainLoop.CustomBlockProcess
        {
            public override bool ProcessBlock(BaseBlock b)
            {
                PowerPlant plant = (PowerPlant)(b);
                Vector3 pos = plant.GetWorldPivot();

                float cellWidth = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PolutionPlantCellWidth;
                float nearbyDistance = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PowerPlantNearbyDistance; ;
                float maxDistance2 = nearbyDistance * nearbyDistance;

                Vector3 probePos = new Vector3(0, 0, pos.z);

                float polutionAmount = plant.m_polutionFactor;

                for (probePos.x = pos.x - nearbyDistance; probePos.x <= pos.x + nearbyDistance; probePos.x += cellWidth)
                {
                    for (probePos.y = pos.y - nearbyDistance; probePos.y <= pos.y + nearbyDistance; probePos.y += cellWidth)
                    {
                        Vector3 d = pos - probePos;
                        float dis2 = d.sqrMagnitude;

                        if (dis2 < maxDistance2)
                        {
                            MonoSingleton<PolutionManager>.Instance.AddPolutionSink(probePos, polutionAmount);
                        }
                    }
                }

                return true;
            }
        };

        public GameObject[] m_cloudsPrefabs;

        private LinkedList<GameObject> m_cloudsBufferFree = new LinkedList<GameObject>();

        /// <summary>
        /// Zeroes every focus's amount and destroys all pooled inactive clouds, emptying the pool;
        /// clouds held by foci are left to Update. Because Update calls this on every game-over
        /// frame, a cloud released to the pool then is destroyed a frame later.
        /// </summary>
        public void FreeClouds()
        {
            {
                LinkedListNode<PolutionFocus> node = m_polutionList.First;

                while (node != null)
                {
                    node.Value.m_amount = 0;
                    node = node.Next;
                }
            }

            {
                LinkedListNode<GameObject> node = m_cloudsBufferFree.First;

                while (node != null)
                {
                    Object.Destroy(node.Value);
                    node = node.Next;
                }

                m_cloudsBufferFree.Clear();
            }
        }

        /// <summary>
        /// Rebuilds pollution from scratch. It zeroes every focus, lets each power plant add its
        /// share through ReviewPlants and AddPolutionSink, computes each focus's happiness factor,
        /// then drops the foci that ShouldDestroy accepts. Foci are never dropped while they hold
        /// clouds, so no cloud object is lost along with its focus.
        /// </summary>
        public void RecalculatePolution()
        {
            {
                LinkedListNode<PolutionFocus> node = m_polutionList.First;

                while (node != null)
                {
                    node.Value.m_amount = 0;
                    node = node.Next;
                }
            }

            ReviewPlants p = new ReviewPlants();

            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.PowerPlant, p);

            {
                LinkedListNode<PolutionFocus> node = m_polutionList.First;

                while (node != null)
                {
                    node.Value.CalculatePolutionFactor();
                    node = node.Next;
                }

                node = m_polutionList.First;

                while (node != null)
                {
                    if (node.Value.ShouldDestroy())
                    {
                        LinkedListNode<PolutionFocus> nodeToErase = node;
                        node = node.Next;
                        m_polutionList.Remove(nodeToErase);
                        continue;
                    }

                    node = node.Next;
                }
            }
        }

        /// <summary>
        /// Searches the list for the focus whose cell contains the sink, within half a cell of its
        /// centre on both axes. If none is found, it makes a new focus at the snapped cell centre.
        /// Several probes of one plant, or probes of different plants, can land in the same focus,
        /// and each one adds its amount.
        /// </summary>
        public void AddPolutionSink(Vector3 sinkPos, float polutionAmount)
        {
            float cellWidth = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PolutionPlantCellWidth;

            float maxDistance = cellWidth * 0.5f;

            LinkedListNode<PolutionFocus> node = m_polutionList.First;

            while (node != null)
            {
                Vector3 d = node.Value.m_pos - sinkPos;

                if (System.Math.Abs(d.x) < maxDistance && System.Math.Abs(d.y) < maxDistance)
                {
                    node.Value.AddSinkToPolutionFocus(polutionAmount);
                    return;
                }

                node = node.Next;
            }

            PolutionFocus p = new PolutionFocus();

            p.m_pos = GetPolutionCellCenter(sinkPos);

            p.AddSinkToPolutionFocus(polutionAmount);

            m_polutionList.AddLast(p);
        }

        /// <summary>
        /// Snaps a point to its cell centre, with cells mirrored about zero so that no cell
        /// straddles an axis; z is always 0. For example, with a cell width of 2, (2.7, -0.4) gives
        /// (3, -1). A coordinate of exactly 0 counts as negative and maps to minus half a cell.
        /// </summary>
        Vector3 GetPolutionCellCenter(Vector3 probe)
        {
            float cellWidth = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PolutionPlantCellWidth;

            Vector3 centeredProbe = Vector3.zero;

            float sign = probe.x > 0 ? 1.0f : -1.0f;

            int ix = (int)(sign * probe.x / cellWidth);

            centeredProbe.x = (ix + 0.5f) * cellWidth * sign;

            sign = probe.y > 0 ? 1.0f : -1.0f;

            int iy = (int)(sign * probe.y / cellWidth);

            centeredProbe.y = (iy + 0.5f) * cellWidth * sign;

            return centeredProbe;
        }

        GameObject GetNewCloud(Vector3 pos)
        {
            GameObject cloud = null;

            // The pool is used last in, first out. Reused clouds keep the scale and shade they
            // were given when first instantiated.
            if (m_cloudsBufferFree.Count > 0)
            {
                cloud = m_cloudsBufferFree.Last.Value;
                m_cloudsBufferFree.RemoveLast();
            }
            else
            {
                int random = Random.Range(0, m_cloudsPrefabs.Length);

                cloud = GameObject.Instantiate(m_cloudsPrefabs[random]);

                // A scale between 0.6 and 1.4 and an RGB multiplier between 0.6 and 1.0 are
                // applied only at creation, to vary each cloud's look.
                float randomScale = Random.Range(0.6f, 1.4f);

                cloud.transform.localScale *= randomScale;

                SpriteRenderer rend = cloud.GetComponent<SpriteRenderer>();

                if (rend != null)
                {
                    Color c = rend.color;

                    float randomShade = Random.Range(0.6f, 1.0f);

                    c.r *= randomShade;
                    c.g *= randomShade;
                    c.b *= randomShade;

                    rend.color = c;
                }
            }

            // The rotation is reset; alpha is set to zero so every handed-out cloud fades in.
            cloud.transform.rotation = Quaternion.identity;
            cloud.transform.position = pos;
            cloud.SetActive(true);

            SpriteRenderer fadeInRend = cloud.GetComponent<SpriteRenderer>();

            if (fadeInRend != null)
            {
                Color c = fadeInRend.color;

                c.a = 0;
                fadeInRend.color = c;
            }

            return cloud;
        }

        void ReleaseCloud(GameObject cloud)
        {
            // Deactivated rather than destroyed, so GetNewCloud can hand it out again.
            cloud.SetActive(false);
            m_cloudsBufferFree.AddLast(cloud);
        }


        void Start()
        {
            // Replaces whatever prefabs were set in the inspector with the list from the global
            // config.
            m_cloudsPrefabs = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().PolutionPrefabs;
        }

        protected override void SingletonAwake()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Scaled delta time, so cloud fades and drift follow the game's time scale.
            float dt = Time.deltaTime;

            // On game over clouds keep updating so they fade; in any other non-playing state foci
            // are dropped and their clouds go back to the pool, to be handed out again in play.
            if (MonoSingleton<MainLoop>.Instance.State == MainLoop.MainLoopState.GameOver)
            {
                FreeClouds();
            }
            else if (MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.Playing)
            {
                foreach (PolutionFocus focus in m_polutionList)
                {
                    focus.ReleaseClouds(this);
                }
                // Foci are recreated by the next RecalculatePolution.
                m_polutionList.Clear();
                return;
            }

            {
                LinkedListNode<PolutionFocus> node = m_polutionList.First;

                while (node != null)
                {
                    node.Value.UpdateClouds(this, dt);
                    node = node.Next;
                }
            }
        }
    }
}
