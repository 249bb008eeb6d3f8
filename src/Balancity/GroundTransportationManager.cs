/*
 * Moves registered vehicle sprites around closed waypoint loops that are attached to platforms.
 * RegisterVehicle wraps each vehicle in a VehicleInPlatform record.
 * UpdateGroundTransportationState must be called every frame: it advances each record and drops
 * those whose vehicle has been destroyed. Each record stores its waypoints in the platform's local
 * space and maps the interpolated point through the platform transform, so vehicles ride along as
 * the platform moves, rotates or scales. Movement pauses while the platform is tilted past the
 * record's angle limit, but the vehicle still follows the platform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class GroundTransportationManager : MonoSingleton<GroundTransportationManager>
    {
        /// <summary>
        /// Per-vehicle movement record: it interpolates linearly between consecutive waypoints with
        /// a normalized parameter and copies the platform's pose onto the vehicle on each update.
        /// </summary>
        private class VehicleInPlatform
        {
            private Transform m_platformTransform;
            private Transform m_vehicleTransform;
            private SpriteRenderer m_vehicleSprite;
            private float m_vehicleSpeed;
            /// <summary>
            /// Points in platform local space, followed as a closed loop: after the last point the
            /// vehicle heads back to index 0.
            /// </summary>
            private Vector2[] m_movementWaypoints;

            private Vector2 m_movementVector;
            private Vector2 m_currentWaypointPos;
            private float m_currentLerpPos;
            /// <summary>
            /// Fraction of the current segment gained per second, derived from speed over segment
            /// length; e.g. speed 2 on a segment of length 4 gives 0.5, so the segment takes 2
            /// seconds.
            /// </summary>
            private float m_lerpSpeed;

            private int m_currentWaypoint;
            private int m_targetWaypoint;

            private float m_maxPlatformAngle;

            /// <summary>
            /// Advances to the next segment. The old target becomes the start and the target index
            /// wraps after the last waypoint. The segment vector, sprite facing and per-second step
            /// are then recomputed for the new segment.
            /// </summary>
            private void SetNextTargetWaypoint()
            {
                m_currentWaypoint = m_targetWaypoint;

                m_targetWaypoint++;

                if( m_targetWaypoint == m_movementWaypoints.Length )
                {
                    m_targetWaypoint = 0;
                }

                m_currentWaypointPos = m_movementWaypoints[m_currentWaypoint];
                Vector2 targetWaypointPos = m_movementWaypoints[m_targetWaypoint];

                m_movementVector = targetWaypointPos - m_currentWaypointPos;

                // The sprite is flipped exactly when the segment heads toward negative x; a purely
                // vertical segment leaves flipX false.
                bool flipX = m_movementVector.x < 0.0f;
                if( m_vehicleSprite.flipX != flipX )
                {
                    m_vehicleSprite.flipX = flipX;
                }

                float distance = m_movementVector.magnitude;
                m_lerpSpeed = m_vehicleSpeed / distance;

                // Restarts at the segment start; any overshoot past 1 from the last frame is
                // dropped, not carried over.
                m_currentLerpPos = 0.0f;
            }

            public VehicleInPlatform( Transform trans, SpriteRenderer sprite, float speed, Vector2[] movementWaypoints, Transform platformTransform, float startLerpPos, float maxPlatformAngle )
            {
                m_vehicleTransform = trans;
                m_vehicleSprite = sprite;
                m_vehicleSpeed = speed;
                m_platformTransform = platformTransform;
                m_movementWaypoints = movementWaypoints;

                m_targetWaypoint = 0;
                m_currentWaypoint = 0;
                m_lerpSpeed = 0.0f;

                m_maxPlatformAngle = maxPlatformAngle;
                
                // With both indices at 0 this sets up the segment from waypoint 0 to waypoint 1.
                // The start fraction is applied afterwards because SetNextTargetWaypoint resets it
                // to 0.
                SetNextTargetWaypoint();
                m_currentLerpPos = startLerpPos;
            }

            public void UpdateMovement()
            {
                bool updateMovement = true;

                // A limit of 0 or less disables the tilt check.
                if( m_maxPlatformAngle > 0.0f )
                {
                    float eulerAnglesZ = m_platformTransform.rotation.eulerAngles.z;
                    // Euler z comes in the 0 to 360 range, so it is folded to -180..180 first;
                    // e.g. 350 becomes -10, which passes a 45 degree limit.
                    if( eulerAnglesZ > 180.0f )
                    {
                        eulerAnglesZ -= 360.0f;
                    }
                    if( Mathf.Abs( eulerAnglesZ ) > m_maxPlatformAngle )
                    {
                        updateMovement = false;
                    }
                }
                

                if( updateMovement )
                {
                    m_currentLerpPos += m_lerpSpeed * Time.deltaTime;
                    if( m_currentLerpPos >= 1.0f )
                    {
                        SetNextTargetWaypoint();
                    }
                }

                // Placement runs even when movement is paused, so a stopped vehicle still follows
                // the platform.
                Vector2 pos = m_currentWaypointPos + m_movementVector * m_currentLerpPos;
                m_vehicleTransform.position = m_platformTransform.TransformPoint( pos );

                // Rotation and scale are copied rather than combined with the vehicle's own, so
                // the vehicle mirrors the platform exactly.
                m_vehicleTransform.rotation = m_platformTransform.rotation;
                m_vehicleTransform.localScale = m_platformTransform.localScale;

            }

            public bool IsVehicle( Transform trans )
            {
                return m_vehicleTransform == trans;
            }

        }

        private List<VehicleInPlatform> m_vehicles = new List<VehicleInPlatform>();
        private List<VehicleInPlatform> m_vehiclesToRemove = new List<VehicleInPlatform>();

        public void RegisterVehicle( GameObject vehicle, float speed, Vector2[] movementWaypoints, Transform platformTransform, float startLerpPos, float maxPlatformAngle )
        {
            SpriteRenderer sprite = vehicle.GetComponent<SpriteRenderer>();
            // A vehicle without a SpriteRenderer, or with fewer than two waypoints, is ignored
            // without error, since a segment needs two points and the facing logic needs the
            // sprite.
            if( sprite == null || movementWaypoints.Length < 2 )
            {
                return;
            }

            VehicleInPlatform vip = new VehicleInPlatform( vehicle.transform, sprite, speed, movementWaypoints, platformTransform, startLerpPos, maxPlatformAngle );
            m_vehicles.Add( vip );
        }

        public void UnregisterVehicle( GameObject vehicle )
        {
            Transform vehicleTransform = vehicle.transform;
            // Removing inside the foreach works only because the method returns right after; at
            // most the first matching record is removed.
            foreach( VehicleInPlatform vip in m_vehicles )
            {
                if( vip.IsVehicle( vehicleTransform ) )
                {
                    m_vehicles.Remove( vip );
                    return;
                }
            }
        }

        public void UpdateGroundTransportationState()
        {
            foreach( VehicleInPlatform vip in m_vehicles )
            {
                // Unity's overloaded equality makes a destroyed Transform compare equal to null,
                // so this picks out records whose vehicle was destroyed without being
                // unregistered.
                if( vip.IsVehicle( null ) )
                {
                    m_vehiclesToRemove.Add( vip );
                }
                else
                {
                    vip.UpdateMovement();
                }
            }

            // Removal is deferred to a second pass because a List cannot be modified while it is
            // being enumerated.
            foreach( VehicleInPlatform vip in m_vehiclesToRemove )
            {
                m_vehicles.Remove( vip );
            }
            m_vehiclesToRemove.Clear();
        }
    }
}
