/*
 * Runs a two-state loop that spawns airplanes from plane tunnels and updates them until none are
 * left. SpawnPlane waits until an accumulated timer reaches the first tunnel's spawn time,
 * instantiates a plane at a random tunnel and switches to WaitPlaneFlight. WaitPlaneFlight updates
 * every listed plane each call and returns to SpawnPlane with a reset timer once the list is
 * empty. A new plane is therefore spawned only after the current ones are gone. UpdatePlanes must
 * be called every frame with the current tunnel and tower lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Balancity
{
    public class PlaneManager : MonoSingleton<PlaneManager>
    {
        public enum PlaneEvent
        {
            EnterLevel,
            ArriveToPlaneTunnel,
            DepartFromPlaneTunnel,
            Crashed,
            Killed,
            ExitLevel
        }

        private enum State
        {
            SpawnPlane,
            WaitPlaneFlight
        }

        /// <summary>
        /// Subscribers receive each plane event that passes NotifyPlaneEvent's checks.
        /// </summary>
        public Action<Airplane, PlaneEvent> OnPlaneEvent;

        private List<Airplane> m_planes = new List<Airplane>();
        private List<Airplane> m_planesToRemove = new List<Airplane>();

        private State m_state;
        /// <summary>
        /// Shared hit buffer for tap checks; at most five colliders are examined per tap.
        /// </summary>
        private Collider2D[] results = new Collider2D[5];
        private float m_timer;

        public void UpdatePlanes( LinkedList<BaseBlock> tunnels, LinkedList<BaseBlock> towers )
        {
            switch ( m_state )
            {
                case State.SpawnPlane:
                    UpdateSpawnPlane( tunnels );
                    break;
                case State.WaitPlaneFlight:
                    UpdateWaitPlaneFlight( tunnels, towers );
                    break;
            }
        }

        private void UpdateSpawnPlane( LinkedList<BaseBlock> tunnels )
        {
            //  has tunnels?
			if (tunnels.Count == 0)
			{
				// Losing all tunnels restarts the countdown from zero.
				m_timer = 0;
                return;
			}
			else
			{
				m_timer += Time.deltaTime;
				// The wait uses the spawn time of the first tunnel in the list, whichever tunnel
				// is then chosen.
				if (m_timer < (tunnels.First.Value as PlaneTunnel).GetAirplaneSpawnTime())
				{
					return;
				}
			}

            //  select tunnel
            int spawnPos = UnityEngine.Random.Range( 0, tunnels.Count );
            // Walks the linked list to the randomly chosen index, since LinkedList has no indexer;
            // e.g. index 2 follows Next twice from First.
            LinkedListNode<BaseBlock> node = tunnels.First;
            while ( spawnPos > 0 )
            {
                node = node.Next;
                spawnPos--;
            }
            PlaneTunnel planeTunnel = node.Value as PlaneTunnel;

            //  position and instance
            Vector3 posSpawn = new Vector3( CameraController.Instance.m_horizontalLimits.x, planeTunnel.transform.position.y, 0.0f );
            // The plane starts at the camera's horizontal limit x, at the chosen tunnel's height.
            GameObject newObject = Instantiate( planeTunnel.GetAirplanePrefab(), posSpawn, Quaternion.identity );
            if( newObject == null )
            {
                // On failure the state stays SpawnPlane with the timer still past the threshold,
                // so spawning is retried on the next call.
                return;
            }

            Airplane newPlane = newObject.GetComponent<Airplane>();
            // Listed first, so the EnterLevel event that StartArrival raises is delivered.
            m_planes.Add( newPlane );
            newPlane.StartArrival( planeTunnel );

            m_state = State.WaitPlaneFlight;
        }

        private void UpdateWaitPlaneFlight( LinkedList<BaseBlock> tunnels, LinkedList<BaseBlock> towers )
        {
            // Planes flagged on the previous call are removed first, so a finished plane stays
            // listed for one extra call.
            foreach( Airplane plane in m_planesToRemove )
            {
                m_planes.Remove( plane );
            }
            m_planesToRemove.Clear();

            if( m_planes.Count == 0 )
            {
                m_state = State.SpawnPlane;
                m_timer = 0.0f;
            }
            else
            {
                foreach( Airplane plane in m_planes )
                {
                    // Unity reports a destroyed plane as null; it is dropped without being
                    // updated.
                    if( plane == null )
                    {
                        m_planesToRemove.Add( plane );
                        continue;
                    }

                    // A false result from UpdatePlaneState marks the plane as finished.
                    if( !plane.UpdatePlaneState( tunnels, towers ) )
                    {
                        m_planesToRemove.Add( plane );
                    }
                }
            }

        }

        public bool CheckForAirplaneTap( Vector3 worldPos, LayerMask mask )
        {
            // Looks for hits within radius 1 of the tap on the given layers; every Airplane among
            // them is killed.
            int hitCount = Physics2D.OverlapCircleNonAlloc( new Vector2( worldPos.x, worldPos.y ), 1.0f, results, mask.value );
            if( hitCount == 0 )
            {
                return false;
            }

            for( int i = 0; i < hitCount; i++ )
            {
                Airplane ap = results[i].GetComponent<Airplane>();
                if( ap == null ){ continue; }
                
                ap.Kill();
            }
                
            return true;
        }

        public void NotifyPlaneEvent( Airplane plane, PlaneManager.PlaneEvent eventType )
        {
            // Events from planes that are not in the list, or raised when there are no
            // subscribers, are dropped.
            if( plane != null && m_planes.Contains( plane ) && OnPlaneEvent != null )
            {
                OnPlaneEvent( plane, eventType );
            }
        }
    }
}
