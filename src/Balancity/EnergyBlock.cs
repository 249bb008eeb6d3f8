/*
 * Power provider block with an output budget. It tracks how much the consuming blocks have taken
 * and reaches blocks whose radius overlaps its coverage circle. Start adds it to MainLoop's energy
 * list; OnDestroy removes it and zeroes the output before the base cleanup runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Balancity
{
    public class EnergyBlock : BaseBlock
    {
        public float m_coverageRadius = 5.0f;

        public int m_powerOutput;
        /// <summary>
        /// Sum of registered consumptions: both RegisterBlock overloads add to it and
        /// UnRegisterBlock subtracts from it.
        /// </summary>
        private int m_powerUsed;
        private LinkedListNode<EnergyBlock> m_ppNode;

        protected new void Start()
        {
            if(m_isDummy)
            {
                return;
            }
            base.Start();
            m_ppNode = MonoSingleton<MainLoop>.Instance.RegisterEnergyBlock(this);
        }

        // Public
        protected void DestroyPowerOutput()
        {
            if(MonoSingleton<MainLoop>.HasInstance())
            {
                if (m_ppNode != null)
                {
                    MonoSingleton<MainLoop>.Instance.RemoveEnergyBlock(m_ppNode);
                    m_ppNode = null;
                }
            }
            // With zero output, CanApplyEnergyTo fails for every block.
            m_powerOutput = 0;
        }
        protected new void OnDestroy()
        {
            if(m_isDummy)
            {
                return;
            }
            // EnergyBlock specifics first
            DestroyPowerOutput();
            // Then general blocks
            base.OnDestroy();
        }

        public void UnRegisterBlock(int energyToRelease)
        {
            m_powerUsed -= energyToRelease;
        }

        public bool RegisterBlock(float xPos, float yPos, float objectRadius, int powerConsumtion)
        {
            // Accepts only when the demand fits the budget and the block is in range; for example,
            // with output 10 and 7 used, a demand of 3 fits and a demand of 4 is refused.
            if(m_powerUsed + powerConsumtion <= m_powerOutput)
            {
                if(CanApplyEnergyTo(xPos, yPos, objectRadius))
                {
                    m_powerUsed += powerConsumtion;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        public void RegisterBlock(int powerConsumtion)
        {
            m_powerUsed += powerConsumtion;
        }

        public bool CanApplyEnergyTo(float blockX, float blockY, float objectRadius)
        {
            if(m_powerOutput == 0)
            {
                return false;
            }
            // We just calculate the distance to the pivot
            Vector3 pos = transform.position;
            // takes in account circle overlap and not just center distance
            float maxDelta = objectRadius + m_coverageRadius;
            maxDelta *= maxDelta;
            return Welsarex.Math.GetIsInDistance2(pos.x, pos.y, blockX, blockY, maxDelta);
        }
        public bool HasAvailableEnergy()
        {
            // Strictly greater, so a fully used budget reports no energy.
            return m_powerOutput > m_powerUsed;
        }
    }
}
