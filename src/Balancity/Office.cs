/*
 * Office block that supplies a fixed amount of work to blocks within its coverage radius. Blocks
 * reserve work through RegisterBlock and give it back with UnRegisterBlock, and m_workUsed tracks
 * the reserved total against m_workOutput. The office registers with MainLoop on Start and removes
 * itself on destroy; dummy instances skip both. Its mergeability depends on whether an energy
 * block is assigned, and its sprite depends on that and on the elevator flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Balancity
{
    public class Office : BaseBlock
    {
        public int m_workOutput;
        int m_workUsed = 0;
        /// <summary>
        /// Node returned by MainLoop.RegisterOffice, kept so the same node can be handed back to
        /// RemoveOffice.
        /// </summary>
        LinkedListNode<Office> m_ofNode = null;

        public Sprite m_spriteNormal;
        public Sprite m_spriteNoEnergy;

        public float m_coverageRadius = 10.0f;
        
        public override BlockType GetBlockType()
        {
            return BlockType.Office;
        }

        /// <summary>
        /// Only an office that has an energy block can merge.
        /// </summary>
        public void UpdateCanMerge()
        {
            m_canMerge = m_energyBlock != null;
        }

        protected void Start()
        {
            if( m_isDummy )
            {
                return;
            }
            base.Start();

            UpdateVisualState();

            m_ofNode = MainLoop.Instance.RegisterOffice( this );
        }
        protected void OnDestroy()
        {
            if( m_isDummy )
            {
                return;
            }

            if( MonoSingleton<MainLoop>.HasInstance() && m_ofNode != null )
            {
                MainLoop.Instance.RemoveOffice( m_ofNode );
                m_ofNode = null;
            }
            
            base.OnDestroy();
        }

        /// <summary>
        /// Takes back work reserved earlier. The caller must pass the amount it registered, since
        /// nothing here checks it.
        /// </summary>
        public void UnRegisterBlock( int workToRelease )
        {
            m_workUsed -= workToRelease;
        }

        /// <summary>
        /// Reserves workConsumtion only if it fits in the remaining output and the position is
        /// covered. E.g. with output 10 and 7 used, a request of 3 can succeed, while 4 fails
        /// regardless of distance.
        /// </summary>
        public bool RegisterBlock( float xPos, float yPos, float objectRadius, int workConsumtion )
        {
            if( (m_workUsed + workConsumtion ) <= m_workOutput )
            {
                if( CanApplyWorkTo( xPos, yPos, objectRadius ) )
                {
                    m_workUsed += workConsumtion;
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Adds the amount with no capacity or coverage check.
        /// </summary>
        public void RegisterBlock( int workConsumtion )
        {
            m_workUsed += workConsumtion;
        }

        public bool CanApplyWorkTo( float blockX, float blockY, float objectRadius )
        {
            // An office that draws power covers nothing while it has no energy block.
            if( m_powerConsumption > 0.0f && m_energyBlock == null )
            {
                return false;
            }

            Vector3 pos = transform.position;

            // The reach is the sum of both radii and is passed squared; e.g. radius 2 with
            // coverage 10 gives 144.
            float distance = objectRadius + m_coverageRadius;
            distance *= distance;

            return Welsarex.Math.GetIsInDistance2( pos.x, pos.y, blockX, blockY, distance );
        }
        
        public bool HasAvailableWork()
        {
            return m_workOutput > m_workUsed;
        }

        public void UpdateVisualState()
        {
            UpdateAlert();
            UpdateBlockSprite( GetSpriteForOfficeState() );
        }

        private Sprite GetSpriteForOfficeState()
        {
            if( m_energyBlock == null || !GotElevator )
            {
                return m_spriteNoEnergy;
            }

            return m_spriteNormal;
        }
    }
}
