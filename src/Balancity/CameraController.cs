/*
 * Drives an orthographic camera: two-finger pan and pinch zoom, animated look-at moves, clamping
 * to world limits, screen shakes and parallax, plus saving and loading its state. m_originalPos is
 * the resting position that input, animation, limits and loading all write. Update applies touch
 * input and the look-at animation and then clamps the result. LateUpdate adds the FLJitter2D shake
 * offset on top of that resting position and refreshes registered ParallaxEffect objects whenever
 * the transform moved. Start reads the start position and zoom from LevelConfig and creates the
 * jitter controller, so LookAt, Load and the shake methods depend on Start having run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
    [RequireComponent(typeof(Camera))]
    public class CameraController : MonoSingleton<CameraController>
    {

        /// <summary>
        /// Starts the animation from the current resting position, keeping its z. A targetZoom of 0
        /// keeps the current size; any other value is clamped, so with zoom limits (3, 10) a target
        /// of 12 becomes 10. An animSpeed of 0 selects m_lookAtAnimDefaultSpeed.
        /// </summary>
        public void LookAt(Vector2 pos, float targetZoom = 0, float animSpeed = 0)
        {
            m_lookAtAnimEnabled = true;

            m_lookAtTargetPos.Set(pos.x, pos.y, m_originalPos.z);
            m_lookAtAnimPos = m_originalPos;

            if (targetZoom == 0)
                m_lookAtTargetZoom = m_camera.orthographicSize;
            else
                m_lookAtTargetZoom = Mathf.Clamp(targetZoom, m_zoomLimits.x, m_zoomLimits.y);

            if (animSpeed == 0)
                m_lookAtAnimSpeed = m_lookAtAnimDefaultSpeed;
            else
                m_lookAtAnimSpeed = animSpeed;

        }

        public float GetCurrentZoom()
        {
            return m_camera.orthographicSize;
        }

        #region monobehaviour

        /// <summary>
        /// Clamps the configured start position at once, so the first frame already respects the
        /// limits.
        /// </summary>
        void Start()
        {
            m_camera = GetComponent<Camera>();
            m_transform = GetComponent<Transform>();
            LevelConfig config = LevelConfig.Instance;

            m_originalPos = new Vector3(config.m_cameraStartPos.x, config.m_cameraStartPos.y, kCameraZ);
            m_camera.orthographicSize = config.m_cameraStartZoom;

            m_JitterController = new FLJitter2D();
            m_JitterController.Start();

            ApplyCameraLimits();
        }

        /// <summary>
        /// Runs after every Update, so the shake offset is added to the resting position that input
        /// and animation produced this frame.
        /// </summary>
        void LateUpdate()
        {
            Vector2 jitterDt = m_JitterController.Update(Time.deltaTime);
            bool posChanged = false;
            if (jitterDt.sqrMagnitude != 0)
            {
                // The transform holds the shaken position, but m_originalPos stays unshaken.
                m_transform.position = m_originalPos + new Vector3(jitterDt.x, jitterDt.y, 0);
                posChanged = true;
            }
            else if (m_lastPos != m_originalPos || m_transform.position != m_originalPos)
            {
                // m_lastPos is only written here, so this branch fires once per change in the
                // resting position, or once when a shake has ended, and puts the camera back at
                // the resting position; parallax is refreshed only then.
                m_lastPos = m_originalPos;
                m_transform.position = m_originalPos;
                posChanged = true;
            }

            if (posChanged)
            {
                UpdateParallaxObjects();
            }
        }

        void Update()
        {

            // The && chain short-circuits, so touches are read only while the main loop is
            // enabled, in the Playing state, and camera movement is enabled for the level.
            if (MonoSingleton<MainLoop>.Instance.enabled &&
                MonoSingleton<MainLoop>.Instance.State == MainLoop.MainLoopState.Playing &&
                LevelConfig.Instance.m_cameraMovementEnabled &&
                CameraPanAndZoom(LevelConfig.Instance.m_limitCameraHorizontally, LevelConfig.Instance.m_limitCameraVertically))
            {
                ApplyCameraLimits();
                // A touch pan or zoom cancels any running look-at animation.
                m_lookAtAnimEnabled = false; 
            }

            if (m_lookAtAnimEnabled)
            {
                UpdateLookAtAnim();
                ApplyCameraLimits();

            }
        }
        #endregion

        #region look at
        /// <summary>
        /// Each frame it covers distance times speed times deltaTime, so the move slows as it nears
        /// the target. Example: 10 units away, speed 3, deltaTime 0.02 gives a step of 0.6. Zoom
        /// eases the same way.
        /// </summary>
        void UpdateLookAtAnim()
        {
            Vector3 distVec = m_lookAtTargetPos - m_lookAtAnimPos;
            float distMagn = distVec.magnitude;
            if (distMagn > 0.1f)
            {
                Vector3 dir = distVec.normalized;
                float delta = distMagn * m_lookAtAnimSpeed;
                m_lookAtAnimPos += dir * delta * Time.deltaTime;
                m_originalPos = m_lookAtAnimPos;
            }

            float distMagnZoom = m_lookAtTargetZoom - m_camera.orthographicSize;
            float distZoom = Mathf.Abs(distMagnZoom);
            if (distZoom > 0.1f)
            {
                float deltaZoom = distMagnZoom * m_lookAtAnimSpeed;
                m_camera.orthographicSize += deltaZoom * Time.deltaTime;
            }

            // The animation ends once position is within 0.5 and zoom within 0.2, which is looser
            // than the 0.1 stepping thresholds above.
            if (distMagn < 0.5f && distZoom < 0.2f)
            {
                m_lookAtAnimEnabled = false;
            }

            // LateUpdate may still add a shake offset to this position.
            m_transform.position = m_originalPos;

        }
        #endregion
        #region limits
        public Vector2 GetVerticalLimits()
        {
            return m_verticalLimits;
        }

        /// <summary>
        /// Only raises the upper limit, never lowers it.
        /// </summary>
        public void ExtendVerticalLimit(float limit)
        {
            m_verticalLimits.y = Mathf.Max(m_verticalLimits.y, limit);
        }

        /// <summary>
        /// The orthographic half-height equals orthographicSize, and the half-width is that times
        /// the aspect ratio. Example: size 5, aspect 2, horizontal limits (-20, 20), camera x -18:
        /// the left edge -28 is past -20, so x becomes -10. The left check runs before the right
        /// one and the top check before the bottom one, so when the view is wider or taller than
        /// the allowed range, the right and bottom limits win.
        /// </summary>
        void ApplyCameraLimits()
        {
            float frustumWidthHalf = m_camera.orthographicSize * m_camera.aspect;
            float frustumHeightHalf = m_camera.orthographicSize;


            float camX = m_originalPos.x;
            float camY = m_originalPos.y;
            bool posChanged = false;

            //x limits
            if (camX - frustumWidthHalf < m_horizontalLimits.x)
            {
                camX = m_horizontalLimits.x + frustumWidthHalf;
                posChanged = true;
            }
            if (camX + frustumWidthHalf > m_horizontalLimits.y)
            {
                camX = m_horizontalLimits.y - frustumWidthHalf;
                posChanged = true;
            }

            if (camY + frustumHeightHalf > m_verticalLimits.y)
            {
                camY = m_verticalLimits.y - frustumHeightHalf;
                posChanged = true;
            }
            if (camY - frustumHeightHalf < m_verticalLimits.x)
            {
                camY = m_verticalLimits.x + frustumHeightHalf;
                posChanged = true;
            }

            // The transform is written only when clamping moved the camera.
            if (posChanged)
            {
                m_originalPos = new Vector3(camX, camY, m_originalPos.z);
                m_transform.position = m_originalPos;
            }
        }
        #endregion
        #region pan and zoom
        /// <summary>
        /// Returns true when this frame's two-finger gesture panned or zoomed. The first frame with
        /// two touches only records the midpoint and distance, so the camera does not jump. Any
        /// other touch count ends the gesture.
        /// </summary>
        bool CameraPanAndZoom(bool limitHorizontally = false, bool limitVertically = false)
        {
            bool posChanged = false;
            if (MonoSingleton<GameInput>.Instance.TouchCount == 2)
            {
                MonoSingleton<HudBuildButtons>.Instance.HideBuildButtons(false);

                GameInput.TouchState t0 = MonoSingleton<GameInput>.Instance.GetTouchState(0);
                GameInput.TouchState t1 = MonoSingleton<GameInput>.Instance.GetTouchState(1);

                Vector2 newTouchPivot = (t0.UIPos + t1.UIPos) * 0.5f;
                float newTouchDistance = (t0.UIPos - t1.UIPos).magnitude;

                if (!m_dragEnabled)
                {
                    m_dragEnabled = true;

                }
                else
                {
                    //pan
                    if (newTouchPivot != m_dragPivot)
                    {
                        // Both points are converted at the same screen depth, so the delta has no
                        // z part. Subtracting it keeps the world point under the fingers' midpoint
                        // in place.
                        Vector3 delta = m_camera.ScreenToWorldPoint(newTouchPivot) - m_camera.ScreenToWorldPoint(m_dragPivot);
                        m_originalPos -= delta;
                        
                        // These flags pin the axis to 0 rather than clamping it.
                        if (limitVertically)
                        {
                            m_originalPos.y = 0;
                        }
                        if(limitHorizontally)
                        {
                            m_originalPos.x = 0;
                        }
                        m_transform.position = m_originalPos;
                        posChanged = true;
                    }

                    //zoom 
                    if (newTouchDistance != m_zoomStartDistance)
                    {
                        // Size scales by the previous finger distance over the new one: spreading
                        // from 200 to 250 turns size 5 into 4, which is a zoom in.
                        float zoomDelta = m_zoomStartDistance / newTouchDistance;
                        float zoom = m_camera.orthographicSize * zoomDelta;
                        zoom = Mathf.Clamp(zoom, m_zoomLimits.x, m_zoomLimits.y);
                        m_camera.orthographicSize = zoom;
                        posChanged = true;
                    }

                }

                // Stored every frame with two touches, so each pan and zoom step is relative to
                // the previous frame.
                m_dragPivot = newTouchPivot;
                m_zoomStartDistance = newTouchDistance;

            }
            else
            {
                m_dragEnabled = false;
            }

            return posChanged;
        }
        #endregion

        #region jitter
        public void GameOverShake()
        {
            m_JitterController.Initialize(m_gameOverJitterParams, Random.insideUnitCircle);
        }

        public void BuildingHitShake(float kineticEnergy)
        {
            // Amplitude is energy over m_kineticForFullAmplitude, capped at 1. Example: with 100
            // for full amplitude, an energy of 50 gives 0.5 and an energy of 250 gives 1.
            float amp = kineticEnergy / m_kineticForFullAmplitude;
            if (amp > 1.0f)
                amp = 1.0f;

            m_JitterController.Initialize(m_collisionJitterParams, new Vector2(0, amp));
        }

        public void DrillBlockShake()
        {
            m_JitterController.Initialize(m_drillBlockJitterParams, Random.insideUnitCircle);
        }

        public void StopDrillJitter()
        {
            // Passes the drill parameters' priority to the jitter controller's Abort.
            m_JitterController.Abort(m_drillBlockJitterParams.m_priority);
        }

        public void DestroyBlockShake()
        {
            m_JitterController.Initialize(m_destroyBlockJitterParams, Random.insideUnitCircle);
        }

        public void ShockwaveShake()
        {
            m_JitterController.Initialize(m_shockwaveJitterParams, Random.insideUnitCircle);
        }

        public void EarthquakeShake(float intensity)
        {
            m_JitterController.Initialize(m_earthquakeJitterParams, new Vector2(intensity, 0));
        }
        #endregion
        #region parallax
        void UpdateParallaxObjects()
        {
            // Uses the transform, so a shake offset also moves parallax layers. Offsets are
            // measured from m_parallaxPivot, not from the start position.
            Vector3 pos = transform.position;
            float deltaX = pos.x - m_parallaxPivot.x;
            float deltaY = pos.y - m_parallaxPivot.y;

            foreach (ParallaxEffect parallaxEffect in m_parallaxObjects)
            {
                parallaxEffect.UpdateParallax(deltaX, deltaY);
            }
        }

        public void RegisterParallaxObject(ParallaxEffect obj)
        {
            // Registering the same object twice adds it twice; Remove drops one occurrence.
            m_parallaxObjects.AddLast(obj);
        }

        public void UnregisterParallaxObject(ParallaxEffect obj)
        {
            m_parallaxObjects.Remove(obj);
        }
        #endregion
        #region save and load

        /// <summary>
        /// Only x and y are stored; on load, z is reset to kCameraZ.
        /// </summary>
        [System.Serializable]
        public class SavingData
        {
            public float m_posX;
            public float m_posY;
            public float m_size;

            public bool m_lookAtAnimEnabled;
            public float m_lookAtAnimSpeed;
            public float m_lookAtTargetPosX;
            public float m_lookAtTargetPosY;
            public float m_lookAtTargetZoom;
            public float m_lookAtAnimPosX;
            public float m_lookAtAnimPosY;
        }

        public SavingData Save()
        {
            // Records the resting position, not the shaken transform position.
            var fsd = new SavingData();

            fsd.m_posX = m_originalPos.x;
            fsd.m_posY = m_originalPos.y;
            fsd.m_size = m_camera.orthographicSize;

            fsd.m_lookAtAnimEnabled = m_lookAtAnimEnabled;
            fsd.m_lookAtAnimSpeed = m_lookAtAnimSpeed;
            fsd.m_lookAtTargetPosX = m_lookAtTargetPos.x;
            fsd.m_lookAtTargetPosY = m_lookAtTargetPos.y;
            fsd.m_lookAtTargetZoom = m_lookAtTargetZoom;
            fsd.m_lookAtAnimPosX = m_lookAtAnimPos.x;
            fsd.m_lookAtAnimPosY = m_lookAtAnimPos.y;

            return fsd;
        }

        public void Load(SavingData fsd)
        {
            m_originalPos = new Vector3(fsd.m_posX, fsd.m_posY, kCameraZ);
            m_transform.position = m_originalPos;
            m_camera.orthographicSize = fsd.m_size;
            // Clamps right after restoring, so a saved position outside the current limits is
            // pulled back in before the look-at state is restored.
            ApplyCameraLimits();

            m_lookAtAnimEnabled = fsd.m_lookAtAnimEnabled;
            m_lookAtAnimSpeed = fsd.m_lookAtAnimSpeed;
            m_lookAtTargetPos = new Vector3(fsd.m_lookAtTargetPosX, fsd.m_lookAtTargetPosY, m_originalPos.z);
            m_lookAtTargetZoom = fsd.m_lookAtTargetZoom;
            // An animation that was running when saved continues from its saved position; the
            // saved target zoom is not clamped again.
            m_lookAtAnimPos = new Vector3(fsd.m_lookAtAnimPosX, fsd.m_lookAtAnimPosY, m_originalPos.z);

        }
        #endregion

        private const float kCameraZ = -10;

        private FLJitter2D m_JitterController;
        /// <summary>
        /// Resting camera position, without any shake offset.
        /// </summary>
        private Vector3 m_originalPos;

        [SerializeField]
        private JitterParams m_gameOverJitterParams;
        [SerializeField]
        private JitterParams m_collisionJitterParams;
        [SerializeField]
        private float m_kineticForFullAmplitude;
        [SerializeField]
        private JitterParams m_drillBlockJitterParams;
        [SerializeField]
        private JitterParams m_destroyBlockJitterParams;
        [SerializeField]
        private JitterParams m_shockwaveJitterParams;
        [SerializeField]
        private JitterParams m_earthquakeJitterParams;
        private float m_initTouchDistanceSqr;

        /// <summary>
        /// x is the minimum and y the maximum world x the view may show.
        /// </summary>
        [SerializeField]
        public Vector2 m_horizontalLimits;
        /// <summary>
        /// x is the bottom and y the top world y the view may show.
        /// </summary>
        [SerializeField]
        public Vector2 m_verticalLimits;
        /// <summary>
        /// Minimum and maximum orthographicSize.
        /// </summary>
        [SerializeField]
        public Vector2 m_zoomLimits;


        LinkedList<ParallaxEffect> m_parallaxObjects = new LinkedList<ParallaxEffect>();
        [SerializeField]
        private Vector2 m_parallaxPivot;

        Transform m_transform;
        Camera m_camera;
        bool m_lookAtAnimEnabled;
        float m_lookAtAnimSpeed;
        [SerializeField]
        private float m_lookAtAnimDefaultSpeed = 3.0f;

        Vector3 m_lookAtTargetPos;
        float m_lookAtTargetZoom;

        Vector3 m_lookAtAnimPos;
        /// <summary>
        /// Resting position last restored by LateUpdate.
        /// </summary>
        Vector3 m_lastPos;

        /// <summary>
        /// Gesture state from the previous frame: whether tracking is on, the finger midpoint and
        /// the finger distance.
        /// </summary>
        bool m_dragEnabled;
        Vector2 m_dragPivot;
        float m_zoomStartDistance;

    }
}
