/*
 * Trigger helper on a child of a park tree, active only while tree removal is enabled in
 * LevelConfig. When two such triggers overlap, the one created later hands its parent tree to
 * ParkTreeManager to fade toward the other trigger. It then strips the tree's Rigidbody2D,
 * Collider2D and ParkTree components and destroys itself.
 */
using UnityEngine;

namespace Balancity
{
    public class ParkTreeOverlap : MonoBehaviour 
    {
        public float m_creationTime;

        void Start () 
        {
            m_creationTime = Time.time;
        }

        private void OnTriggerEnter2D( Collider2D col )
        {
            if( !MonoSingleton<LevelConfig>.Instance.m_treeRemovalEnabled )
            {
                return;
            }

            ParkTreeOverlap ot = col.GetComponent<ParkTreeOverlap>();
            if( ot == null )
            {
                return;
            }

            // Only the newer of the two triggers reacts, so one overlap removes one tree; with
            // equal creation times neither reacts.
            if( m_creationTime > ot.m_creationTime )
            {
                //  Process me
                GameObject parkTree = transform.parent.gameObject;

                MonoSingleton<ParkTreeManager>.Instance.AddOverlappingTree( parkTree, col.transform );

                GameObject.Destroy( parkTree.GetComponent<Rigidbody2D>() );
                GameObject.Destroy( parkTree.GetComponent<Collider2D>() );
                GameObject.Destroy( parkTree.GetComponent<ParkTree>() );
                GameObject.Destroy( gameObject );   //  Destroy me.
            }
        }

    }
}
