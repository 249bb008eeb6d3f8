/*
 * Residential block whose population follows its supplies and local pollution. CalculatePopulation
 * sets the population and a PopulationState. Without an energy block, office block or elevator,
 * the population is zero and the state is Abandoned. Otherwise the default population is scaled by
 * the happiness factor from PolutionManager. Mergeability is refreshed from that result together
 * with an upgrade flag cached at Start. UpdateVisualState picks the sprite from the stored state,
 * so it reflects the last CalculatePopulation call.
 */
using System;
using UnityEngine;

namespace Balancity
{
    public class Residential : BaseBlock
    {
        public enum PopulationState
        {
            Abandoned,
            Polluted,
            Normal,
            Happy
        }

        [HeaderAttribute( "Residential" )]
        [SerializeField]
        int m_defaultPopulation = 10;

        [SerializeField]
        int m_happyPopulation = 12;

        /// <summary>
        /// Keeps its last computed value while the block is abandoned, because only the supplied
        /// branch of CalculatePopulation updates it.
        /// </summary>
        float m_happinessFactor = 1.0f;

        int m_population;
        PopulationState m_populationState = PopulationState.Abandoned;

        bool m_canUpgrade = false;

        [SerializeField]
        Sprite m_spriteNormal;

        [SerializeField]
        Sprite m_spritePolluted;

        [SerializeField]
        Sprite m_spriteHappy;

        [SerializeField]
        Sprite m_spriteAbandoned;

        [SerializeField]
        Sprite m_spriteNoEnergy;

        public int GetDefaultPopulation(){ return m_defaultPopulation; }

        public override BlockType GetBlockType()
        {
            return BlockType.Residential;
        }

        public int GetPopulation()
        {
            return m_population;
        }

        public float GetHappinessFactor()
        {
            return m_happinessFactor;
        }

        /// <summary>
        /// Checks only the office and the elevator; energy is ignored here, unlike in
        /// CalculatePopulation.
        /// </summary>
        public bool Abandoned()
        {
            return m_officeBlock == null || !GotElevator;
        }
        
        protected void Start()
        {
            if( m_isDummy )
            {
                return;
            }
            base.Start();

            UpdateVisualState();
            
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

            // About half of the instances are mirrored at random.
            if( UnityEngine.Random.value > 0.5f )
            {
                spriteRenderer.flipX = true;
            }

            // Evaluated once at Start and reused by every UpdateCanMerge call.
            m_canUpgrade = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().CanUpgrade( GetBlockType(), m_blockLevel );
        }

        public void UpdateCanMerge()
        {
            // A block can merge only when it is at or above its default population and a higher
            // level exists.
            m_canMerge = ( m_population >= m_defaultPopulation && m_canUpgrade );
        }

        public int CalculatePopulation()
        {
            if( m_energyBlock == null || m_officeBlock == null || !GotElevator )
            {
                m_population = 0;
				m_populationState = PopulationState.Abandoned;
            }
            else
            {
                Vector3 pos = transform.position;

                m_happinessFactor = PolutionManager.CalculateHappinessFactorAt( pos );

                // Floored, so with default 10 and happy 12: a factor of 0.95 gives 9 (Polluted),
                // 1.0 gives 10 (Normal), 1.15 gives 11 (Normal) and 1.25 gives 12 (Happy).
                m_population = (int)System.Math.Floor( m_defaultPopulation * m_happinessFactor );
                if( m_population < m_defaultPopulation )
                {
                    m_populationState = PopulationState.Polluted;
                }
                else if( m_population >= m_happyPopulation )
                {
                    m_populationState = PopulationState.Happy;
                }
                else
                {
                    m_populationState = PopulationState.Normal;
                }
            }
            
            // Runs in both branches, so an abandoned block also loses its ability to merge.
            UpdateCanMerge();

            return m_population;
        }

        public void UpdateVisualState()
        {
            UpdateAlert();
            UpdateBlockSprite( GetSpriteForResidentialState() );
        }

        private Sprite GetSpriteForResidentialState()
        {
            // Missing energy or elevator takes precedence over every population state. The
            // Abandoned sprite therefore shows only when energy and elevator exist but the office
            // block is missing.
            if( m_energyBlock == null || !GotElevator )
            {
                return m_spriteNoEnergy;
            }

            if( m_populationState == PopulationState.Abandoned )
            {
                return m_spriteAbandoned;
            }

            if( m_populationState == PopulationState.Polluted )
            {
                return m_spritePolluted;
            }
            
            if( m_populationState == PopulationState.Happy )
            {
                return m_spriteHappy;
            }

            return m_spriteNormal;
        }
    }
}
