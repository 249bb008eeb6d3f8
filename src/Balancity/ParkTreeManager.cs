/*
 * Animates the removal of park trees handed over after an overlap. Each tree added through
 * AddOverlappingTree fades out over half a second while sliding toward a target transform, and is
 * then destroyed. RemoveOverlappingTrees must be called every frame to advance the animations and
 * drop finished ones. The nested ParkTreeOverlap record here is private and separate from the
 * MonoBehaviour of the same name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
	public class ParkTreeManager : MonoSingleton<ParkTreeManager>
    {
        class ParkTreeOverlap
        {
            const float fadeTime = 0.5f;
            float m_time;

            GameObject m_parkTree;
            SpriteRenderer m_sprite;
            Transform m_moveTarget;
            Transform m_transform;

            Vector3 m_startPos;

            public ParkTreeOverlap( GameObject parkTree, Transform moveTarget )
            {
                m_parkTree = parkTree;
                m_moveTarget = moveTarget;
                m_sprite = parkTree.GetComponent<SpriteRenderer>();
                m_transform = parkTree.transform;

                // The start position is captured once, so the slide interpolates from a fixed
                // point rather than from the moving current position.
                m_startPos = m_transform.position;

                m_time = fadeTime;
            }

            /// <summary>
            /// Returns true when the record is finished, either because the fade time ran out (the
            /// tree is then destroyed) or because the tree was already destroyed elsewhere.
            /// </summary>
            public bool Update()
            {
                m_time -= Time.deltaTime;
                if( m_time <= 0.0f )
                {
                    GameObject.Destroy( m_parkTree );
                    return true;
                }

                if( m_parkTree == null )
                {
                    return true;
                }

                // Alpha falls linearly from 1 to 0, and the Lerp below uses it reversed. E.g.
                // after 0.25 s alpha is 0.5 and the tree sits halfway between its start and the
                // target.
                float colAlpha = m_time / fadeTime;

                m_sprite.material.color = new Color( 1.0f, 1.0f, 1.0f, colAlpha );

                // If the target is gone, the tree keeps fading in place.
                if( m_moveTarget != null )
                {
                    m_transform.position = Vector3.Lerp( m_moveTarget.position, m_startPos, colAlpha );
                }

                return false;
            }
        }


        List<ParkTreeOverlap> m_parkTreeOverlaps = new List<ParkTreeOverlap>();

        List<ParkTreeOverlap> m_parkTreeOverlapsToDelete = new List<ParkTreeOverlap>();


        public void AddOverlappingTree( GameObject parkTree, Transform moveTarget )
        {
            m_parkTreeOverlaps.Add( new ParkTreeOverlap( parkTree, moveTarget ) );
        }

        public void RemoveOverlappingTrees()
        {
            foreach( ParkTreeOverlap treeOverlap in m_parkTreeOverlaps )
            {
                if( treeOverlap.Update() )
                {
                    m_parkTreeOverlapsToDelete.Add( treeOverlap );
                }
            }

            // Removal is deferred because the list cannot change during enumeration.
            foreach( ParkTreeOverlap treeOverlap in m_parkTreeOverlapsToDelete )
            {
                m_parkTreeOverlaps.Remove( treeOverlap );
            }
            m_parkTreeOverlapsToDelete.Clear();
        }
    }
}
