/*
 * Lets the player grab a block with a claw cursor and drag it. OnStartPowerup shows the cursor and
 * enters WaitingForSelect. In OnUpdatePowerup, holding the first touch on the same block for
 * m_selectionTime makes the block kinematic, closes the claw and enters SelectingChopper.
 * TouchChopper and UntouchChopper, called from outside, then switch between MovingPiece, where the
 * block follows the cursor at a fixed offset, and DroppingBlock, which fades the block's color and
 * returns false after m_selectionTime. OnEndPowerup releases the block and sends the cursor off
 * screen in HideChopper. UpdateDeactivated finishes that move and fades out the chopper sound.
 */
using System;
using UnityEngine;

namespace Balancity
{
    public class PwrpMove : Powerup
    {
        [Header("Pwrp Move Options")]
        public GameObject m_cursor;
        public Vector3 m_cursorRelPos;
        public Vector3 m_cursorStartViewportPos; // Position in viewport units
        public RectTransform m_cursorArt;
        public GameObject m_cursorClawRef;
        public AudioSource m_soundChopperRef;
        public AudioSource m_soundMovingRef;
        public AudioSource m_soundOpenHook;

        /// <summary>
        /// Order matters: IsBlockSelected treats every value from SelectingChopper onward as
        /// holding a block.
        /// </summary>
        private enum EState
        {
            NotActive,
            WaitingForSelect,
            SelectingPiece,
            SelectingChopper,
            MovingPiece,
            DroppingBlock,
            HideChopper
        }

        // Tweakables

        public float m_selectionTime = 0.5f;
        public float m_chopperSpeed = 20.0f;
        public Color m_selectingColor = Color.green;

        // Privates:

        EState m_state = EState.NotActive;
        GameInput m_input;

        Vector3 m_adjustedCursorRelPos;
        Vector3 m_cursorCurrentPos;
        Vector3 m_cursorDesiredPos;

        BaseBlock m_selectedBlock = null;
        float m_selectedTimer = 0.0f;

        Vector3 m_relPos;

        float m_blockInputTimer = 0.0f;

        float m_soundFadeOut = 1.0f;
        /// <summary>
        /// Fixed buffer for OverlapPointNonAlloc. It holds up to 5 hits, and only the first hit is
        /// used.
        /// </summary>
        Collider2D[] m_colliderResults = new Collider2D[5];

        public bool IsBlockSelected()
        {
            return m_state >= EState.SelectingChopper;
        }

        public override bool IsPowerupActive()
        {
            return m_state != EState.NotActive && m_state != EState.HideChopper;
        }

        protected override bool IsEnabled()
        {
            // The power-up can only start when at least one block exists.
            return MonoSingleton<MainLoop>.Instance.BlocksCount > 0;
        }

        protected override void OnStartPowerup()
        {
            m_input = MonoSingleton<GameInput>.Instance;

            MonoSingleton<HudBuildButtons>.Instance.BlockTools = true;

            m_selectedBlock = null;
            m_selectedTimer = 0.0f;

            // Touches during the first 0.25 s after starting are ignored.
            m_blockInputTimer = 0.25f;

            m_soundChopperRef.volume = 1.0f;

            // Make sure it acts the same regardless of device resolution: adjust the position of the claw.
            float dpi = Screen.dpi;
            // Screen.dpi returns 0 when the device does not report it, so 240 is assumed. At 480
            // dpi the factor is 2 and the claw offset doubles.
            if (dpi <= 0)
                dpi = 240;
            float difScalingFactor = dpi / 240;
            m_adjustedCursorRelPos = m_cursorRelPos * difScalingFactor;

            MonoSingleton<MainLoop>.Instance.LockStateSave();

            if (m_state != EState.HideChopper)
            {
                // Places the cursor above the power-up: 100 px for every 600 px of screen height,
                // e.g. 200 px on a 1200 px screen. It is skipped while still hiding, so a restart
                // continues from the cursor's current spot.
                m_cursorCurrentPos = transform.position + new Vector3(0, 100f * Screen.height / 600f, 0);
            }

            m_cursorDesiredPos = Camera.main.ViewportToScreenPoint(m_cursorStartViewportPos);

            m_cursor.SetActive(true);
            m_cursor.transform.position = m_cursorCurrentPos;

            SetClawState("Open");

            m_state = EState.WaitingForSelect;
        }

        /// <summary>
        /// Moves the cursor in screen space toward m_cursorDesiredPos. The speed rises so that the
        /// cursor can arrive by the time selection completes: with 300 px to go and 0.3 s of
        /// selection left, the speed is max(20, 1000) = 1000 px/s. The cursor snaps to the target
        /// once the remaining distance fits in one frame's step.
        /// </summary>
        void UpdateCursor(float dt)
        {
            if (m_cursor)
            {
                Vector3 delta = m_cursorDesiredPos - m_cursorCurrentPos;
                float dist = delta.magnitude;
                if (dist > dt * m_chopperSpeed)
                {
                    float timeToSelect = m_selectionTime - m_selectedTimer;
                    float speed = timeToSelect > 0 ? Math.Max(m_chopperSpeed, delta.magnitude / timeToSelect) : m_chopperSpeed;
                    m_cursorCurrentPos += delta.normalized * speed * dt;
                }
                else // We've arrived
                {
                    m_cursorCurrentPos = m_cursorDesiredPos;

                    // Check if this was the last step of the cursor going away
                    if (m_state == EState.HideChopper)
                    {
                        m_cursor.SetActive(false);
                        m_state = EState.NotActive;
                    }
                }

                m_cursor.transform.position = m_cursorCurrentPos;
            }
        }

        /// <summary>
        /// The cursor is cleared after Stop, so UpdateCursor does nothing from then on.
        /// </summary>
        public override void EndOfGameSession()
        {
            Stop();
            m_cursor = null;
        }

        protected override bool OnEndPowerup()
        {
            // Ending before any block was grabbed returns false.
            bool useCharge = m_state != EState.WaitingForSelect;

            m_soundMovingRef.Stop();

            // In these states the block was made kinematic, so its normal physics are restored.
            if (m_state == EState.SelectingChopper || m_state == EState.MovingPiece || m_state == EState.DroppingBlock)
            {
                if (m_selectedBlock)
                {
                    Rigidbody2D rb = m_selectedBlock.gameObject.GetComponent<Rigidbody2D>();
                    rb.isKinematic = false;
                }
            }

            if (m_selectedBlock)
            {
                m_selectedBlock.RestoreColor();
            }

            m_selectedBlock = null;

            MonoSingleton<HudBuildButtons>.Instance.BlockTools = false;

            m_state = EState.HideChopper;
            // Sends the cursor 20% higher than the screen's height and shifted right by a fifth of
            // its width.
            m_cursorDesiredPos.y = Screen.height * 1.2f;
            m_cursorDesiredPos.x += Screen.width * 0.2f;

            MonoSingleton<MainLoop>.Instance.UnlockStateSave();

            SetClawState("Open");

            m_soundFadeOut = 1.0f;

            return useCharge;
        }

        protected override void UpdateDeactivated(float dt)
        {
            UpdateCursor(dt);

            // The chopper sound fades linearly to silence over one second.
            m_soundFadeOut -= dt;
            if (m_soundFadeOut < 0.0f)
                m_soundFadeOut = 0.0f;
            if (m_soundChopperRef != null)
                m_soundChopperRef.volume = m_soundFadeOut;
        }

        void SetClawState(string state)
        {
            var anim = m_cursorClawRef.GetComponent<Animator>();
            anim.Play(state);
        }

        public override bool OnUpdatePowerup(float dt)
        {
            // Only the first touch is read.
            GameInput.TouchState ts = m_input.GetTouchState(0);
            Vector2 touchPos = ts.UIPos;

            m_blockInputTimer -= dt;

            Vector3 realEventPos = new Vector3(touchPos.x, touchPos.y, 0);
            Vector3 eventPos = Camera.main.ScreenToWorldPoint(realEventPos);

            switch (m_state)
            {
                case EState.WaitingForSelect:

                    if (ts.Pressed && m_blockInputTimer <= 0.0f)
                    {
                        int colliderCount = Physics2D.OverlapPointNonAlloc(new Vector2(eventPos.x, eventPos.y), m_colliderResults);
                        if (colliderCount > 0)
                        {
                            {
                                Collider2D col = m_colliderResults[0];
                                BaseBlock bb = col.GetComponent<BaseBlock>();

                                if (bb != null)
                                {
                                    // Holding on the same block builds up the timer and tints the
                                    // block from white toward m_selectingColor. For example, at 60
                                    // fps with a 0.5 s selection time, 30 frames are needed to
                                    // grab it.
                                    if (bb == m_selectedBlock)
                                    {
                                        m_selectedTimer += dt;
                                        float timerValue = Math.Min(m_selectedTimer, m_selectionTime);
                                        m_selectedBlock.SetColor(Color.Lerp(Color.white, m_selectingColor, timerValue / m_selectionTime));

                                        m_cursorDesiredPos = realEventPos + m_adjustedCursorRelPos;
                                        if (m_selectedTimer >= m_selectionTime)
                                        {
                                            m_state = EState.SelectingChopper;
                                            // The cursor position is in screen units, so it is
                                            // converted to world space to store the block's offset
                                            // from the claw. MovingPiece reapplies this offset so
                                            // the block does not jump.
                                            Vector3 cursorPos = Camera.main.ScreenToWorldPoint(m_cursorCurrentPos);
                                            m_relPos = m_selectedBlock.transform.position - new Vector3(cursorPos.x, cursorPos.y, 0);
                                            m_relPos.z = 0;

                                            // The block is made kinematic so physics stops moving
                                            // it while it is held.
                                            Rigidbody2D rb = col.gameObject.GetComponent<Rigidbody2D>();
                                            rb.isKinematic = true;
                                            rb.angularVelocity = 0;

                                            SetClawState("Close");
                                            m_soundMovingRef.Play();
                                        }
                                    }
                                    else
                                    {
                                        // A new block under the finger restarts the timer from
                                        // zero. The previous block's color is restored.
                                        if (m_selectedBlock)
                                        {
                                            m_selectedBlock.RestoreColor();
                                        }

                                        m_selectedTimer = 0.0f;
                                        m_selectedBlock = bb;
                                        m_soundOpenHook.Play();
                                        SetClawState("Open");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (m_selectedBlock)
                        {
                            // Without a valid press, the timer runs down and the tint fades back.
                            // The selection is dropped at zero. Color.Lerp clamps, so a negative
                            // timer still gives white.
                            m_selectedTimer -= dt;
                            float timerValue = Math.Min(m_selectedTimer, m_selectionTime);
                            m_selectedBlock.SetColor(Color.Lerp(Color.white, m_selectingColor, timerValue / m_selectionTime));
                            if (m_selectedTimer <= 0)
                            {
                                m_selectedBlock = null;
                            }
                        }
                    }
                    UpdateCursor(dt);
                    break;

                case EState.MovingPiece:
                    if (ts.Pressed) {
                        // The target is offset by the gap between the cursor art and the cursor
                        // root, so the art sits under the finger.
                        m_cursorDesiredPos = realEventPos - (m_cursorArt.position - m_cursorCurrentPos);
                        UpdateCursor(dt);

                        MonoSingleton<ResidentialManager>.Instance.SetPUSelectedBlock(m_selectedBlock);

                        Vector3 cursorPos = Camera.main.ScreenToWorldPoint(m_cursorCurrentPos);
                        // The block keeps its own z and stays at the stored offset from the claw.
                        m_selectedBlock.transform.position = new Vector3(cursorPos.x, cursorPos.y, m_selectedBlock.transform.position.z) + m_relPos;
                    }
                    break;

                case EState.DroppingBlock:
                    // m_selectedTimer was reset by UntouchChopper and is reused here to fade the
                    // block back to white. When the fade finishes, false is returned.
                    m_selectedTimer += dt;
                    float timerValueB = Math.Min(m_selectedTimer, m_selectionTime);
                    m_selectedBlock.SetColor(Color.Lerp(m_selectingColor, Color.white, timerValueB / m_selectionTime));
                    if (m_selectedTimer >= m_selectionTime)
                    {
                        m_soundMovingRef.Stop();
                        return false;
                    }
                    break;
            }

            return true;
        }

        public override EPowerupType GetPowerupType()
        {
            return EPowerupType.Move;
        }

        /// <summary>
        /// Called when the chopper is touched. From SelectingChopper, or from DroppingBlock before
        /// the fade ends, it resumes moving.
        /// </summary>
        public void TouchChopper()
        {
            if (m_state == EState.SelectingChopper || m_state == EState.DroppingBlock)
            {
                m_state = EState.MovingPiece;
                m_selectedBlock.SetColor(m_selectingColor);
            }
        }

        public void UntouchChopper()
        {
            if (m_state == EState.MovingPiece)
            {
                // Starts the drop fade that OnUpdatePowerup runs.
                m_state = EState.DroppingBlock;
                m_selectedTimer = 0.0f;
            }
        }
    }
}
