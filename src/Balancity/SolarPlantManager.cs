/*
 * Tracks blocks that are heated by solar plants and sets them on fire. Each registered block is
 * wrapped in an OverHeatBlock state machine. The block starts in Burning and switches to Heating
 * once it is not in fire. After its heating time it shows smoke and yellowing, then asks FireMgr
 * to ignite it and returns to Burning. UpdateBurningBlocks must be called externally each frame.
 * Entries whose block has been destroyed are dropped there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class SolarPlantManager : MonoSingleton<SolarPlantManager>
    {
        // A list of all the blocks because overheat fire damage
        private LinkedList<OverHeatBlock> m_burningBlocks = new LinkedList<OverHeatBlock>();

        /// <summary>
        /// Removal happens after the loop because a LinkedList cannot be modified while it is
        /// enumerated. At most one invalid entry is removed per call.
        /// </summary>
        public void UpdateBurningBlocks()
        {
            OverHeatBlock toRemove = null;
            foreach (OverHeatBlock block in m_burningBlocks)
            {
                if (block.Update() == false)
                {
                    toRemove = block;
                    continue;
                }
            }

            if (toRemove != null)
            {
                UnregisterBurningBlock(toRemove);
            }
        }

        public void RegisterBurningBlock (BaseBlock block, float heatingTime)
        {
            m_burningBlocks.AddLast(new OverHeatBlock(block, heatingTime));
        }

        /// <summary>
        /// Restores the block's color and destroys any smoke before removing the entry.
        /// </summary>
        void UnregisterBurningBlock (OverHeatBlock block)
        {
            block.StopHeating();
            m_burningBlocks.Remove(block);
        }

        public void UnregisterBurningBlock(BaseBlock block)
        {
            // Searches for the wrapper of the given block. If several match, the last one found is
            // removed.
            OverHeatBlock toRemove = null;
            foreach (OverHeatBlock b in m_burningBlocks)
            {
                if (b.GetBlock() == block)
                {
                    toRemove = b;
                    continue;
                }
            }

            if (toRemove != null)
            {
                UnregisterBurningBlock(toRemove);
            }
        }

        class OverHeatBlock
        {
            enum State { Heating, Burning };

            public OverHeatBlock (BaseBlock block, float heatingTime)
            {
                m_block = block;
                m_heatStartTime = Time.time;
                m_heatingTime = heatingTime;
                // New entries start as Burning, so the first Update moves them to Heating, with a
                // fresh start time, unless the block is already in fire.
                m_state = State.Burning;
            }

            public BaseBlock GetBlock ()
            {
                return m_block;
            }

            // Returns false if the object is no longer valid.
            public bool Update ()
            {
                // A destroyed block compares equal to null under Unity's object equality, which
                // marks the entry for removal.
                if (m_block == null)
                    return false;

                switch (m_state)
                {
                    case State.Heating: UpdateHeating(); break;
                    case State.Burning: UpdateBurning(); break;
                }

                return true;
            }

            private void UpdateBurning ()
            {
                // While the block burns, nothing happens. The heating clock restarts only once the
                // fire is out.
                if (m_block.IsInFire() == false)
                {
                    m_heatStartTime = Time.time;
                    m_state = State.Heating;
                }
            }

            private void UpdateHeating ()
            {
                // This is the fraction of the heating time elapsed. For example, with a 3 s
                // heating time and 1.5 s passed, it is 0.5, so the color is halfway between white
                // and yellow.
                float elapsed = (Time.time - m_heatStartTime) / m_heatingTime;
                if (elapsed >= 1.0f)
                {
                    // Smoke and color are cleared before ignition. State returns to Burning so
                    // heating waits until the fire ends.
                    StopHeating();
                    m_state = State.Burning;
                    MonoSingleton<FireMgr>.Instance.StartFireAtBlock(m_block);
                }
                else
                {
                    if (m_smokeParticle == null)
                    {
                        // The smoke effect is created lazily, once per heating phase, from the
                        // global config's UI references.
                        m_smokeParticle = GameObject.Instantiate(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetUIReferences().m_solarPlantHeatingFx);
                    }

                    m_smokeParticle.transform.position = m_block.GetWorldPivot();

                    m_block.SetColor( Color.Lerp(Color.white, Color.yellow, elapsed));
                }
            }

            public void StopHeating ()
            {
                // The null checks let this run for destroyed blocks and when no smoke exists.
                if (m_block != null)
                    m_block.RestoreColor();

                if (m_smokeParticle != null)
                {
                    GameObject.Destroy(m_smokeParticle);
                    m_smokeParticle = null;
                }
            }

            private BaseBlock m_block;
            private float m_heatStartTime;
            private float m_heatingTime;
            private State m_state;
            private GameObject m_smokeParticle;
        }
    }
}
