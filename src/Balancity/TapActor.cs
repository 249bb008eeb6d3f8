/*
 * Base class for objects that react to taps. Each instance adds itself to a static list in Start
 * and removes itself in OnDestroy. CheckTap tests a world point against colliders on the global
 * tap-actor layer mask and calls OnTap on every hit that carries a TapActor. It returns false when
 * no actor is registered or nothing on the mask overlaps. Update keeps each actor inside the
 * central 80% of the main camera's viewport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public abstract class TapActor : MonoBehaviour
    {
        public abstract void OnTap();

        private bool registered = false;

        public static void RegisterTapActor(TapActor tapActor)
        {
            s_tapActorList.AddLast(tapActor);
        }

        public static void UnregisterTapActor(TapActor tapActor)
        {
            s_tapActorList.Remove(tapActor);
        }

        public static bool CheckTap(float worldPosX, float worldPosY)
        {
            // Skips the physics query while no actor is registered.
            if (s_tapActorList.Count < 1)
            {
                return false;
            }

            // The shared buffer holds up to 5 hits. Further overlapping colliders are not
            // reported.
            int colliderCount = Physics2D.OverlapPointNonAlloc(new Vector2(worldPosX, worldPosY), results, MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().m_tapActorsMask);
            if (colliderCount == 0)
            {
                return false;
            }

            for (int i = 0; i < colliderCount; i++)
            {
                Collider2D col = results[i];
                if (col == null)
                    continue;
                GameObject tapObject = col.gameObject;
                TapActor tapActor = tapObject.GetComponent<TapActor>();
                if (tapActor != null)
                {
                    tapActor.OnTap();
                }
            }
            // True whenever something on the mask was hit, even if none of the hits had a
            // TapActor.
            return true;
        }

        void Start()
        {
            // The flag keeps Start from adding the same instance twice.
            if (!registered)
            {
                RegisterTapActor(this);
                registered = true;
            }
        }

        void OnDestroy()
        {
            UnregisterTapActor(this);
            registered = false;
        }

        void Update()
        {
            Camera camera = Camera.main;
            Vector3 thisPos = transform.position;
            Vector3 viewportPos = camera.WorldToViewportPoint(thisPos);
            // Clamps both viewport axes to 0.1–0.9. For example, an actor at viewport x 0.95 is
            // moved back to 0.9 at the same depth.
            if (viewportPos.x < 0.1 || viewportPos.x > 0.9 || viewportPos.y < 0.1f || viewportPos.y > 0.9f)
            {
                viewportPos.x = Math.Min(0.9f, viewportPos.x);
                viewportPos.x = Math.Max(0.1f, viewportPos.x);
                viewportPos.y = Math.Min(0.9f, viewportPos.y);
                viewportPos.y = Math.Max(0.1f, viewportPos.y);
                thisPos = camera.ViewportToWorldPoint(viewportPos);
                transform.position = thisPos;
            }
        }

        static LinkedList<TapActor> s_tapActorList = new LinkedList<TapActor>();
        /// <summary>
        /// Buffer shared by every CheckTap call.
        /// </summary>
        static Collider2D[] results = new Collider2D[5];
    }

}
