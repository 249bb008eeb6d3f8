/*
 * Aggregates all residential blocks on each update. It recomputes each block's population, sums
 * the city population and derives an average happiness factor. It also raises the tracked maximum
 * building height and spawns falling citizens from fast, rotated blocks. A population change
 * restarts a one-second animated counter shown through TotalPopulationVisual and asks the build
 * buttons to re-check availability. A block set through SetPUSelectedBlock is left out of the
 * height check for two seconds after selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
	public class ResidentialManager : MonoSingleton<ResidentialManager>
    {
        private int m_totalPopulation;
        private float m_averageHappinessFactor;

        private BaseBlock m_puSelectedBlock;
        /// <summary>
        /// Time of the last selection; GetPUSelectedBlock measures the two-second window from it.
        /// </summary>
        public float m_puSelectedBlockTime;

        /// <summary>
        /// Animates the displayed population from the old total to the new one.
        /// </summary>
        TimedCounter m_totalPopulationCounter = new TimedCounter();

        public int TotalPopulationVisual
        {
            get{ return m_totalPopulationCounter.GetRound( Time.time ); }
        }
        public int TotalPopulationReal
        {
            get{ return m_totalPopulation; }
        }

        public float AverageHappinessFactor
        {
            get { return m_averageHappinessFactor; }
        }

        // Use this for initialization
        void Start () 
        {
			BlocksSetup setup = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();
			int maxResLevel = setup.GetBlockTypeSetup(BlockType.Residential).m_levels.Length;
		}

        public void UpdateResidentialState( LinkedList<BaseBlock> blockList )
        {
            int prevPopulation = m_totalPopulation;

            m_totalPopulation = 0;

            // Seeded from the stored maximum, so this method can only raise the recorded height,
            // never lower it.
            float maxHeight = MonoSingleton<MainLoop>.Instance.MaxHeight;
            FallenCitizenManager fallenCitizenManager = MonoSingleton<FallenCitizenManager>.Instance;

            // Sum of default populations over every block, including abandoned ones.
            int defaultPopulation = 0;

            foreach( BaseBlock bb in blockList )
            {
                Residential resBlock = (Residential)bb;
                int blockPopulation = resBlock.CalculatePopulation();

                defaultPopulation += resBlock.GetDefaultPopulation();

                if ( blockPopulation > 0 )
                {
                    m_totalPopulation += blockPopulation;

                    float blockHeight = 0.0f;
                    // Height is the top edge of the sprite bounds when a sprite exists, otherwise
                    // the block's pivot y.
                    SpriteRenderer sprite = resBlock.GetComponent<SpriteRenderer>();
                    if( sprite != null )
                    {
                        blockHeight = sprite.bounds.max.y;
                    }
                    else
                    {
                        blockHeight = resBlock.transform.position.y;
                    }

            		// A block selected within the last two seconds does not count toward the
            		// maximum height.
            		if (GetPUSelectedBlock() != bb)
                    {
            			float blockGameHeight = MainLoop.WorldPosToGameHeight(blockHeight);
                        if ( blockGameHeight > maxHeight)
        				{
                            maxHeight = blockGameHeight;
                        }
                    }

                    //check for falling people
                    float speed = resBlock.GetSpeed();

                    // Citizens spawn only when the block is faster than the speed threshold and
                    // also passes IsMoreRotatedThan with the angle threshold; they start with half
                    // the block's velocity.
                    if( speed > fallenCitizenManager.m_blockSpeedThresholdToSpawn )
                    {

                        if( resBlock.IsMoreRotatedThan( fallenCitizenManager.m_blockAngleThresholdToSpawn ) )
						{
							// spawn
							fallenCitizenManager.SpawnCitizenAtPos(resBlock.transform.position, resBlock.GetVelocity() * 0.5f);
                        }
                    }
                }
            }

            // With no blocks, or only zero-default blocks, the factor is a neutral 1 instead of a
            // division by zero.
            if( defaultPopulation == 0 )
            {
                m_averageHappinessFactor = 1.0f;
            }
            else
            {
                // Abandoned blocks still count in the denominator; e.g. two blocks of default 10,
                // one at 12 and one abandoned, give 12 / 20 = 0.6.
                m_averageHappinessFactor = (float)m_totalPopulation / defaultPopulation;
            }

            // The stored maximum is truncated to an int.
            MonoSingleton<MainLoop>.Instance.MaxHeight = (int)maxHeight;
            if( MonoSingleton<LevelConfig>.Instance.m_useMaxHeight )
            {
                MonoSingleton<ScenarioBasics>.Instance.CheckHeightAchievements( (int)maxHeight );
            }

            if( prevPopulation != m_totalPopulation )
            {
                // The counter runs from the old total to the new one over one second, starting
                // now.
                m_totalPopulationCounter.Set( prevPopulation, m_totalPopulation, 1.0f, Time.time );

                //  reevaluate available buildings
                MonoSingleton<HudBuildButtons>.Instance.CheckButtonsToEnable();
            }

        }

        public void UpdateVisualState( LinkedList<BaseBlock> blockList )
        {
            foreach( BaseBlock bb in blockList )
            {
                Residential resBlock = (Residential)bb;
                resBlock.UpdateVisualState();
            }
        }

		public void SetPUSelectedBlock(BaseBlock bb)
		{
			m_puSelectedBlock = bb;
            m_puSelectedBlockTime = Time.time;
		}

		/// <summary>
		/// Returns the selected block only within two seconds of SetPUSelectedBlock and null
		/// afterwards; the stored reference itself is not cleared.
		/// </summary>
		public BaseBlock GetPUSelectedBlock()
		{
            const float releaseTime = 2.0f;

            float time = Time.time - m_puSelectedBlockTime;
            if ( time < releaseTime )
            {
                return m_puSelectedBlock;
            }

            return null;
        }
	}
}
