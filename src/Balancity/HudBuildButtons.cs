/*
 * Runs the build toolbar and the touch-driven build and demolish tools. Update fades the toolbar
 * in and out each frame, while CheckToolAction handles the single active touch: it passes taps to
 * game actors, runs a timed drill that demolishes the held block, or moves a see-through ghost
 * block that follows the finger, snaps sideways to nearby blocks and becomes a real block on
 * release. Tool-button pointer callbacks record which button a press began on, so dragging off
 * that button selects its tool and spawns a ghost at once. The methods share m_currentToolMode,
 * the ghost objects, m_draggingTime and the cached build position, and every tool change destroys
 * the current ghost first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Balancity
{
    /// <summary>
    /// Singleton component: tool buttons are gathered in SingletonAwake, pruned and configured in
    /// Start, and the ghost objects are removed again in SingletonDestroy.
    /// </summary>
    public class HudBuildButtons : MonoSingleton<HudBuildButtons>
    {
        /// <summary>
        /// Played on a loop while a block is being drilled; the AudioSource returned by PlayClip2d
        /// is kept in m_destroyingSound and destroyed in StopDestroyBlock.
        /// </summary>
        [SerializeField] private AudioClip m_drillingBlockSound;

        /// <summary>
        /// Spawned as a child of each ghost block, scaled by 2; UpdateGhostBlock activates it only
        /// while the ghost's position cannot be built on.
        /// </summary>
        [SerializeField] private GameObject m_buildDeniedPrefab;
        /// <summary>
        /// Spawned only when the block script's m_ghostBlockAreaSize is above zero and scaled
        /// uniformly by that size; it follows the landing shadow rather than the ghost itself.
        /// </summary>
        [SerializeField] private GameObject m_buildAreaPrefab;
        /// <summary>
        /// Its activeSelf decides what ToggleBuildButtons does, and its CanvasRenderer children are
        /// faded in UpdateButtonsState. The y position of its first child marks the line below
        /// which a long drag hides the toolbar.
        /// </summary>
        [SerializeField] private GameObject m_buildButtonsToolbar;
        /// <summary>
        /// Template cloned by SpawnNewButtonHighlight, which reads it through the singleton
        /// Instance.
        /// </summary>
        [SerializeField] private GameObject m_buttonNewHighlight;
        [SerializeField] private GameObject m_buildPanelArrow;

        /// <summary>
        /// Image of the main build toggle; its sprite follows the selected build tool, and its
        /// transform holds the shared "new" highlight.
        /// </summary>
        [SerializeField] private Image m_buildButtonImage;
        [SerializeField] private Button m_buildButton;
        [SerializeField] private HudDisasterControllerButton m_disasterButtons;
        [SerializeField] private Sprite m_buildButtonDefaultSprite;
        /// <summary>
        /// Passed to ChopperManager when a tap is checked for chopper targets.
        /// </summary>
        [SerializeField] private LayerMask m_chopperTargetLayerMask;
        [SerializeField] private LayerMask m_airplaneTargetLayerMask;
        /// <summary>
        /// Limits the overlap queries that pick the block under the touch and that check whether a
        /// snapped position is already occupied.
        /// </summary>
        [SerializeField] private LayerMask m_blocksLayerMask;

        [SerializeField] private HudToolButtonTooltip m_tooltip;

        /// <summary>
        /// Only exposed through TooltipAppearTime; nothing in this class reads it otherwise.
        /// </summary>
        [SerializeField] private float m_tooltipAppearTime;
        /// <summary>
        /// Seconds the touch must stay on the same block for the demolish to finish; it is also the
        /// divisor of the red tint progress in UpdateDestroyBlock.
        /// </summary>
        [SerializeField] private float m_destroyBlockTime = 1.0f;

        /// <summary>
        /// Pick radius, multiplied by CameraController's current zoom value before use; with a zoom
        /// of 5 the circle radius is 0.15 for demolish and 0.05 for build.
        /// </summary>
        [SerializeField] private float m_touchRadiusDestroy = 0.03f;
        [SerializeField] private float m_touchRadiusBuild = 0.01f;
        /// <summary>
        /// Seconds until the toolbar hides itself after a build tool is picked or the toolbar
        /// reaches Showing; zero or below turns the auto-hide off in ScheduleHideButtons.
        /// </summary>
        [SerializeField] private float m_hideButtonsWaitTime = 3.0f;

        /// <summary>
        /// Unscaled seconds the current touch has been held. It is reset on press and release and
        /// grows only on frames that are neither, and it drives the cursor offset, the tap-snap
        /// choice, the drag-hide and the demolish timer.
        /// </summary>
        private float m_draggingTime;
        /// <summary>
        /// When false, CheckButtonsToEnable returns at once, so enabled states set through
        /// EnableAllButtons or EnableBlockButton stay as they are.
        /// </summary>
        private bool m_buttonsAutoMode = true;

        /// <summary>
        /// Toolbar visibility: Appearing and Hidding are timed fades, while Showing and Hidden are
        /// the resting states they settle into.
        /// </summary>
        private enum BBState
        {
            Showing,
            Hidding,
            Hidden,
            Appearing,
        }

        private BBState m_bbState;
        /// <summary>
        /// Counts down from m_bbStateFadeTime during a fade; UpdateButtonsState does nothing while
        /// it is zero or below.
        /// </summary>
        private float m_bbStateTimer;
        private float m_bbStateFadeTime = 0.1f;

        /// <summary>
        /// Last ghost position that passed the placement checks. On release it replaces the raw
        /// touch position, so the block lands where the ghost was drawn.
        /// </summary>
        private Vector3 m_buildWorldPosition = Vector3.zero;
        /// <summary>
        /// Guards m_buildWorldPosition. It is cleared whenever a ghost is spawned from a button
        /// drag, the touch count changes, or no tool is active, so a release builds only after a
        /// validated ghost update.
        /// </summary>
        private bool m_buildWorldPositionValid = false;

        /// <summary>
        /// Absolute Time.time at which Update hides the toolbar; zero means no hide is scheduled.
        /// </summary>
        private float m_hideButtonsTimer;

        public GameObject GetBuildButtonsToolbar()
        {
            return m_buildButtonsToolbar;
        }

        public Button GetBuildButton()
        {
            return m_buildButton;
        }

        public float TooltipAppearTime
        {
            get
            {
                return m_tooltipAppearTime;
            }
        }

        /// <summary>
        /// Inactive children are included so that buttons on a hidden toolbar are found; Start
        /// later nulls out the ones that cannot build.
        /// </summary>
        protected override void SingletonAwake()
        {
            m_toolButtons = GetComponentsInChildren<HudToolButton>(true);
        }

        void Start()
        {
            m_input = MonoSingleton<GameInput>.Instance;
            m_mainLoop = MonoSingleton<MainLoop>.Instance;

            // read block overriding configs, set custom block prefabs
            BlocksSetup blocksSetup = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();

            // For each block type that has a setup, the matching build button takes the prefab of
            // its first level. Buttons of types without a setup keep whatever ToolPrefab they
            // already had.
            for (int blockType = 0; blockType < (int)BlockType.Max; blockType++)
            {
                BlocksSetup.BlockTypeSetup bts = blocksSetup.GetBlockTypeSetup((BlockType)blockType);
                if (bts != null)
                {
                    HudToolButton hudButton = GetToolButton(ToolMode.BuildBlock, bts.m_type);

                    if (hudButton != null)
                    {
                        hudButton.ToolPrefab = bts.m_levels[0].m_prefab;
                    }
                }
            }

            // remove buttons which don't allow building for current block setup
            // SpecialBuilding is an exception, because we use it only to select existing Special Buildings
            for (int i = 0; i < m_toolButtons.Length; ++i)
            {
                // Slots are set to null rather than removed, which is why every loop over
                // m_toolButtons skips nulls.
                HudToolButton hudButton = m_toolButtons[i];
                if (hudButton.GetToolMode() == ToolMode.BuildBlock &&
                    hudButton.GetBlockType() != BlockType.SpecialBuilding &&
                    hudButton.ToolPrefab == null)
                {
                    // Destroy only takes effect at the end of the frame, so the slot is cleared
                    // first to keep GetToolButton from returning the doomed button.
                    m_toolButtons[i] = null;
                    Destroy(hudButton.gameObject);
                }
            }

            // now do what would be done in Hud.Start
            CheckButtonsToEnable();
            // Forced hide goes straight to Hidden without a fade, so the toolbar starts out
            // invisible.
            HideBuildButtons(true);
        }

        void Update()
        {
            // hide buttons earlier, if no tool is selected
            if (m_hideButtonsTimer != 0.0f && m_hideButtonsTimer <= Time.time)
            {
                // Starts a fade-out; the timer is cleared just below so each scheduled hide fires
                // once.
                HideBuildButtons(false);
                m_hideButtonsTimer = 0.0f;
            }

            // Advances any running toolbar fade every frame.
            UpdateButtonsState();
        }

        protected override void SingletonDestroy()
        {
            // Ghost objects are standalone scene objects, so they are removed here explicitly when
            // the singleton goes away.
            DestroyGhostBlock();
            base.SingletonDestroy();
        }

        public enum ToolMode
        {
            None,
            BuildBlock,
            DestroyBlock,
        }

        /// <summary>
        /// UI-space offset, left and up, added to the touch point while a build drag lasts, so the
        /// ghost sits beside the finger; CheckToolAction ramps it in over time and scales it by
        /// screen dpi.
        /// </summary>
        private Vector2 m_draggCursorFix = new Vector2(-50.0f, 50.0f);
        // Components
        private HudToolButton[] m_toolButtons;
        private GameInput m_input;
        private MainLoop m_mainLoop;

        // State
        private ToolMode m_currentToolMode;
        /// <summary>
        /// Type and level handed to CreateGhostBlock and RunToolBuildBlock; they are set only by
        /// SelectTool.
        /// </summary>
        private BlockType m_blockToBuildType;
        private int m_blockToBuildLevel;

        /// <summary>
        /// Any existing ghost is destroyed first, so a ghost never survives a tool switch. Picking
        /// None plays no sound here and clears the button selection. Picking a build tool records
        /// its type and level, and picking demolish starts hiding the toolbar.
        /// </summary>
        public void SelectTool(ToolMode mode, BlockType blockType = BlockType.Basic, int blockLevel = 0)
        {
            DestroyGhostBlock();
            m_currentToolMode = mode;

            // none option play different sound for toggling
            if (mode != ToolMode.None)
            {
                // The None case plays no sound at all, so whatever sound goes with un-toggling is
                // left to the caller.
                MonoSingleton<BaseMenuManager>.Instance.PlayButtonSound(eButtonType.Option);
            }

            switch (mode)
            {
                case ToolMode.None:
                    SetSelectedButton(null);
                    break;

                case ToolMode.BuildBlock:
                    ScheduleHideButtons();
                    m_blockToBuildType = blockType;
                    if (blockType == BlockType.SpecialBuilding)
                    {
                        // SpecialBuilding ignores the blockLevel argument and takes its level from
                        // MainLoop.
                        m_blockToBuildLevel = m_mainLoop.GetSpecialBuildingLevelToBuild();
                    }
                    else
                    {
                        m_blockToBuildLevel = blockLevel;
                        // Block exp text
                        if (!MonoSingleton<ProgressionManager>.Instance.HasShownFTUEBlockText(blockType.ToString())
                            && MonoSingleton<Advisor>.Instance.ShowTutorialBlockText(blockType))
                        {
                            // Recorded only when ShowTutorialBlockText returns true, so a text
                            // that could not be shown is tried again the next time the tool is
                            // picked.
                            MonoSingleton<ProgressionManager>.Instance.AddShownFTUEBlockText(blockType.ToString());
                        }
                    }
                    break;

                case ToolMode.DestroyBlock:
                    // hide upon selecting demolish
                    HideBuildButtons(false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Exactly one button ends up selected, or none when null is passed. Only a BuildBlock
        /// button puts its sprite on the main toggle; anything else brings back the default icon.
        /// </summary>
        public void SetSelectedButton(HudToolButton selected)
        {
            foreach (HudToolButton tb in m_toolButtons)
            {
                if (tb == null)
                    continue;

                tb.SetSelected(tb == selected);
            }

            if (selected != null && selected.GetToolMode() == ToolMode.BuildBlock)
            {
                UpdateBuildButtonIcon(selected.GetSelectedSprite());
            }
            else
            {
                UpdateBuildButtonIcon(m_buildButtonDefaultSprite);
            }
        }

        /// <summary>
        /// The pressed and highlighted states reuse the new sprite so the toggle shows the chosen
        /// tool in every state, while the disabled sprite is copied over from the button's current
        /// state.
        /// </summary>
        private void UpdateBuildButtonIcon(Sprite sprite)
        {
            m_buildButtonImage.sprite = sprite;
            SpriteState buildToggleState = new SpriteState();
            buildToggleState.pressedSprite = sprite;
            buildToggleState.highlightedSprite = sprite;
            buildToggleState.disabledSprite = m_buildButton.spriteState.disabledSprite;
            m_buildButton.spriteState = buildToggleState;
        }

        // Note: bottom button listener callbacks happen before appropriate JustPressed JustReleased
        public void OnPointerEnterBuildToggleButton()
        {
            // BlockType.Max marks "pointer is on the build toggle", as opposed to Basic, which the
            // exit handlers use to mean "on no button".
            m_onBlockButtonJustPressed = false;
            m_onBlockButton = BlockType.Max;
        }

        public void OnPointerExitBuildToggleButton()
        {
            if (m_onBlockButton == BlockType.Max)
            {
                // A ghost is spawned only while the touch is still down, a non-Basic build tool is
                // active, the press began on the toggle and no ghost exists yet, which lets the
                // user drag the current tool out of the toggle.
                if (!m_input.IMIsMainTouchReleased() &&
                    m_currentToolMode == ToolMode.BuildBlock &&
                    m_blockToBuildType != BlockType.Basic &&
                    m_onBlockButtonJustPressed &&
                    m_ghostBlock == null)
                {
                    GameInput.TouchState touchState = m_input.GetTouchState(0);
                    Vector2 touchPos = touchState.WorldPos();
                    Vector3 worldPos = new Vector3(touchPos.x, touchPos.y);
                    CreateGhostBlock(ref worldPos);
                    // Left invalid so that a release cannot build until a drag frame has passed
                    // UpdateGhostBlock.
                    m_buildWorldPositionValid = false;
                }

                // Basic is the idle value; Max is set only while the pointer is on the toggle.
                m_onBlockButton = BlockType.Basic; // resetting or settings
                m_onBlockButtonPressedRef = null;
                m_onBlockButtonJustPressed = false;
            }
        }
        /// <summary>
        /// Which button the pointer is over: Max for the build toggle, Basic for none, otherwise
        /// the block type of the tool button.
        /// </summary>
        private BlockType m_onBlockButton;
        private int m_onBlockButtonLevel;
        private HudToolButton m_onBlockButtonPressedRef;
        /// <summary>
        /// Set by CheckToolAction when a touch presses while over a button and cleared on release
        /// or exit; the exit handlers spawn a ghost only when it is set.
        /// </summary>
        private bool m_onBlockButtonJustPressed;

        /// <summary>
        /// Stores the hovered button's type, level and instance, so that a drag out of it can
        /// select that tool without the button being clicked.
        /// </summary>
        public void OnPointerEnterToolButton(BlockType blockType, int blockLevel, HudToolButton hudToolButton)
        {
            m_onBlockButton = blockType;
            m_onBlockButtonLevel = blockLevel;
            m_onBlockButtonPressedRef = hudToolButton;
            m_onBlockButtonJustPressed = false;
        }

        public void OnPointerExitToolButton(BlockType blockType)
        {
            // Exits from a button other than the last one entered are ignored.
            if (blockType == m_onBlockButton)
            {
                // Dragging off a held button selects its tool, highlights it and spawns a ghost
                // under the finger, but only while the toolbar is fully Showing and no ghost
                // exists yet.
                if (!m_input.IMIsMainTouchReleased() &&
                    m_onBlockButtonJustPressed &&
                    m_ghostBlock == null &&
                    m_bbState == BBState.Showing &&
                    m_onBlockButton != BlockType.Basic)
                {
                    GameInput.TouchState touchState = m_input.GetTouchState(0);
                    Vector3 worldPos = touchState.WorldPos();

                    SelectTool(ToolMode.BuildBlock, m_onBlockButton, m_onBlockButtonLevel);
                    SetSelectedButton(m_onBlockButtonPressedRef);
                    CreateGhostBlock(ref worldPos);
                    m_buildWorldPositionValid = false;
                }

                m_onBlockButton = BlockType.Basic; // resetting or settings
                m_onBlockButtonPressedRef = null;
                m_onBlockButtonJustPressed = false;
            }
        }

        /// <summary>
        /// Decides by the toolbar's active flag. During a Hidding fade the toolbar is still active,
        /// so a toggle asks for Hidding again, which SetStateBuildButtons ignores because the state
        /// is unchanged.
        /// </summary>
        public void ToggleBuildButtons()
        {
            ShowBuildButtons(!m_buildButtonsToolbar.activeSelf, false);
        }

        /// <summary>
        /// forceState true skips the fade and sets Hidden at once.
        /// </summary>
        public void HideBuildButtons(bool forceState)
        {
            ShowBuildButtons(false, forceState);
        }

        /// <summary>
        /// Does nothing until a fade timer is running. The alpha is the remaining fraction of the
        /// fade, inverted for Appearing: with a fade time of 0.1 and 0.025 left, Hidding gives 0.25
        /// and Appearing gives 0.75.
        /// </summary>
        void UpdateButtonsState()
        {
            float deltaTime = Time.deltaTime;
            if (m_bbStateTimer > 0f)
            {
                m_bbStateTimer -= deltaTime;
                float alpha = m_bbStateTimer / m_bbStateFadeTime;
                if (m_bbState == BBState.Appearing)
                {
                    alpha = 1.0f - alpha;
                }

                // clamp
                alpha = Math.Max(alpha, 0.0f);
                alpha = Math.Min(alpha, 1.0f);

                // Renderers are fetched again on every fade frame, so buttons added or removed
                // during a fade are covered.
                CanvasRenderer[] buttons = m_buildButtonsToolbar.GetComponentsInChildren<CanvasRenderer>();

                // yey, unnecessary work each frame
                float posMin = 1e8f;
                // The leftmost and rightmost button x positions give the range used to spread the
                // fade across the toolbar.
                float posMax = -1e8f;
                foreach (CanvasRenderer b in buttons)
                {
                    posMax = Math.Max(b.transform.position.x, posMax);
                    posMin = Math.Min(b.transform.position.x, posMin);
                }

                float posDiff = posMax - posMin;

                foreach (CanvasRenderer b in buttons)
                {
                    float newAlpha = alpha;
                    // Each button's multiplier is 1 + 4 × (1 − t), where t runs from 0 at the
                    // leftmost button to 1 at the rightmost. With alpha 0.3, the leftmost gets
                    // 1.5, clamped to 1, a middle button gets 0.9 and the rightmost 0.3, so the
                    // fade sweeps across horizontally.
                    newAlpha *= 1.0f + 4.0f * (1.0f - ((b.transform.position.x - posMin) / posDiff));
                    newAlpha = Math.Max(newAlpha, 0.0f);
                    newAlpha = Math.Min(newAlpha, 1.0f);
                    b.SetAlpha(newAlpha);
                }

                // When the timer runs out, a fade settles into its resting state: Appearing
                // becomes Showing and Hidding becomes Hidden.
                if (m_bbStateTimer <= 0f)
                {
                    switch (m_bbState)
                    {
                        case BBState.Appearing:
                            SetStateBuildButtons(BBState.Showing);
                            break;
                        case BBState.Hidding:
                            SetStateBuildButtons(BBState.Hidden);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Setting the current state again does nothing. Appearing from Showing and Hidding from
        /// Hidden return early, leaving m_bbState unchanged. Switching from one fade to the other
        /// restarts the timer at the full fade time.
        /// </summary>
        void SetStateBuildButtons(BBState newState)
        {
            if (newState != m_bbState)
            {

                switch (newState)
                {
                    case BBState.Appearing:
                        if (m_bbState != BBState.Showing)
                        {
                            // The toolbar is switched on at the start of the fade so its renderers
                            // exist to be faded in.
                            m_bbStateTimer = m_bbStateFadeTime;
                            m_buildButtonsToolbar.SetActive(true);
                            m_buildPanelArrow.SetActive(true);
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case BBState.Hidden:
                        // Deactivation waits until the fade-out has finished, or happens at once
                        // when Hidden is forced.
                        m_buildButtonsToolbar.SetActive(false);
                        m_buildPanelArrow.SetActive(false);
                        break;
                    case BBState.Hidding:
                        if (m_bbState != BBState.Hidden)
                        {
                            m_bbStateTimer = m_bbStateFadeTime;
                        }
                        else
                        {
                            return;
                        }
                        break;

                    case BBState.Showing:
                        m_buildButtonsToolbar.SetActive(true);
                        m_buildPanelArrow.SetActive(true);
                        // Every arrival at Showing, forced or after a fade, restarts the auto-hide
                        // countdown.
                        ScheduleHideButtons();

                        // switch off build tool
                        if (m_currentToolMode == ToolMode.DestroyBlock)
                        {
                            // Demolish is tied to a hidden toolbar, because selecting it hides the
                            // toolbar, so showing the toolbar again turns the demolish tool off.
                            SelectTool(ToolMode.None);
                        }
                        break;
                    default:
                        break;
                }
                m_bbState = newState;
            }
        }

        /// <summary>
        /// forceState picks a resting state directly; otherwise the matching timed fade is started.
        /// </summary>
        void ShowBuildButtons(bool bShow, bool forceState)
        {
            if (forceState)
            {
                SetStateBuildButtons(bShow ? BBState.Showing : BBState.Hidden);
            }
            else
            {
                SetStateBuildButtons(bShow ? BBState.Appearing : BBState.Hidding);
            }
        }

        void ScheduleHideButtons()
        {
            if (m_hideButtonsWaitTime > 0.0f)
                m_hideButtonsTimer = Time.time + m_hideButtonsWaitTime;
        }

        /// <summary>
        /// The tooltip is anchored at the button's own world position.
        /// </summary>
        public void ShowTooltip(HudToolButton toolButton)
        {
            m_tooltip.ShowTooltip(toolButton, toolButton.transform.position);

        }

        public void ShowTooltip(string title, string description, HudToolButtonTooltip.ETooltipAlignment alignment, Vector3 position)
        {
            m_tooltip.ShowTooltip(title, description, alignment, position);
        }

        public void CloseTooltip()
        {
            m_tooltip.CloseTooltip();
        }

        /// <summary>
        /// Applies the level rules to the buttons. Disasters are off in challenge levels. Special
        /// buildings need MainLoop to report a milestone building of zero or more. Fire, hospital
        /// and police buttons stay on while their block count does not exceed the current
        /// milestone: at milestone 2, two fire stations keep it on and three turn it off. The
        /// control tower needs at least one plane tunnel.
        /// </summary>
        public void CheckButtonsToEnable()
        {
            if (!m_buttonsAutoMode)
                return;

            // Challenge levels turn the disaster buttons off; other levels turn them on.
            m_disasterButtons.SetEnabled(!MonoSingleton<LevelConfig>.Instance.IsChallenge);

            int currentMilestone = MonoSingleton<MainLoop>.Instance.CurrentMilestone;
            int milestoneBuildingRequired = MonoSingleton<MainLoop>.Instance.GetMilestoneBuildingRequired();

            (GetToolButton(ToolMode.DestroyBlock, BlockType.Basic)).SetEnabled(true);

            // special buildings are enabled only for the milestone when they are available
            bool hasSpecialBuildings = milestoneBuildingRequired >= 0;
            // Always true here, so the train station and plane tunnel buttons are always enabled,
            // and the control tower depends only on the plane tunnel count.
            bool currSpecialService = true;

            // Special buildings are on only when MainLoop reports a milestone building of zero or
            // more.
            EnableBlockButton(BlockType.SpecialBuilding, hasSpecialBuildings);

            bool curr = true;
            EnableBlockButton(BlockType.Residential, curr);
            EnableBlockButton(BlockType.Office, curr);
            EnableBlockButton(BlockType.PowerPlant, curr);
            EnableBlockButton(BlockType.Windmill, curr);
            EnableBlockButton(BlockType.Terrace, curr);
            EnableBlockButton(BlockType.Tree, curr);
            EnableBlockButton(BlockType.Highway, curr);
            EnableBlockButton(BlockType.Elevator, curr);
            EnableBlockButton(BlockType.SolarPlant, curr);
            // For example, at milestone 2 with three fire stations built, the count exceeds the
            // milestone and the button is disabled; with two it stays enabled.
            EnableBlockButton(BlockType.FireStation, curr && (MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.FireStation) > currentMilestone ? false : true));
            EnableBlockButton(BlockType.Hospital, curr && (MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.Hospital) > currentMilestone ? false : true));
            EnableBlockButton(BlockType.PoliceStation, curr && (MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.PoliceStation) > currentMilestone ? false : true));
            EnableBlockButton(BlockType.TrainStation, currSpecialService);
            EnableBlockButton(BlockType.PlaneTunnel, currSpecialService);
            // The control tower button unlocks only once at least one plane tunnel exists.
            EnableBlockButton(BlockType.ControlTower, currSpecialService && MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.PlaneTunnel) > 0);
        }

        /// <summary>
        /// Types whose buttons were pruned in Start find no button and are skipped.
        /// </summary>
        public void EnableBlockButton(BlockType blockType, bool enabled, bool forceHighlight = false)
        {
            HudToolButton toolButton = GetToolButton(ToolMode.BuildBlock, blockType);
            if (toolButton != null)
            {
                toolButton.SetEnabled(enabled, forceHighlight);
            }
        }

        /// <summary>
        /// Skips the slots Start set to null.
        /// </summary>
        public void EnableAllButtons(bool enabled, bool forceHighlight = false)
        {
            foreach (HudToolButton tb in m_toolButtons)
            {
                if (tb == null)
                    continue;

                tb.SetEnabled(enabled, forceHighlight);
            }
        }

        /// <summary>
        /// Turning auto mode on reapplies the level rules at once; turning it off leaves the
        /// buttons as they are.
        /// </summary>
        public void SetButtonsAutoMode(bool enabled)
        {
            m_buttonsAutoMode = enabled;
            CheckButtonsToEnable();
        }

        /// <summary>
        /// Linear scan returning the first match. Demolish buttons are looked up with the default
        /// Basic type, and null comes back when nothing matches.
        /// </summary>
        public HudToolButton GetToolButton(ToolMode mode, BlockType block = BlockType.Basic)
        {
            foreach (HudToolButton tb in m_toolButtons)
            {
                if (tb == null)
                    continue;

                if (tb.GetToolMode() == mode && tb.GetBlockType() == block)
                {
                    return tb;
                }
            }
            return null;
        }

        /// <summary>
        /// The clone is parented under the given button and centered on it by zeroing its anchored
        /// position.
        /// </summary>
        private GameObject SpawnNewButtonHighlight(Transform button)
        {
            var highlight = Instantiate(MonoSingleton<HudBuildButtons>.Instance.m_buttonNewHighlight);
            RectTransform trans = highlight.GetComponent<RectTransform>();
            trans.parent = button;
            trans.anchoredPosition = new Vector2(0, 0);
            return highlight;
        }

        // Used for multiple buttons at the same time
        private int m_newButtonHighlightCounter = 0;
        /// <summary>
        /// Exists only while m_newButtonHighlightCounter is above zero.
        /// </summary>
        private GameObject m_buildButtonNewHighlight = null;

        /// <summary>
        /// The first highlight in a series also puts a shared highlight on the build toggle, and
        /// the counter keeps it there while other buttons are still highlighted. The per-button
        /// clone returned here is not destroyed by RemoveNewButtonHighlight.
        /// </summary>
        public GameObject AddNewButtonHighlight(Transform button)
        {
            if (m_newButtonHighlightCounter == 0)
            {
                m_buildButtonNewHighlight = SpawnNewButtonHighlight(m_buildButtonImage.transform);
            }

            m_newButtonHighlightCounter += 1;
            return SpawnNewButtonHighlight(button);
        }

        /// <summary>
        /// Each call must pair with one AddNewButtonHighlight. When the count returns to zero, the
        /// toggle's highlight is destroyed; the per-button clone is left alone.
        /// </summary>
        public void RemoveNewButtonHighlight(Transform button)
        {
            m_newButtonHighlightCounter -= 1;
            if (m_newButtonHighlightCounter == 0)
            {
                Destroy(m_buildButtonNewHighlight);
                m_buildButtonNewHighlight = null;
            }
        }

        /// <summary>
        /// The |= operator does not short-circuit, so both the chopper check and the airplane check
        /// run on every tap, and a true from either one counts as a handled action.
        /// </summary>
        private bool CheckForGameActions(Vector3 worldPos)
        {
            bool actionPerformed = false;
            actionPerformed |= MonoSingleton<ChopperManager>.Instance.CheckForChopperTargetTap(worldPos, m_chopperTargetLayerMask);
            actionPerformed |= MonoSingleton<PlaneManager>.Instance.CheckForAirplaneTap(worldPos, m_airplaneTargetLayerMask);
            return actionPerformed;
        }

        /// <summary>
        /// While set, CheckToolAction returns at once, so no touch reaches the tools.
        /// </summary>
        private bool m_blockTools;

        public bool BlockTools
        {
            get { return m_blockTools; }
            set { m_blockTools = value; }
        }

        /// <summary>
        /// Shared buffer for the NonAlloc queries; only up to five colliders are kept per query.
        /// </summary>
        private Collider2D[] m_results = new Collider2D[5];
        /// <summary>
        /// Set when a second finger touches; all tool input is then ignored until every finger has
        /// lifted.
        /// </summary>
        private bool m_tooManyFingers;
        /// <summary>
        /// Set when a long build drag hides the toolbar, so the release fades it back in.
        /// </summary>
        private bool m_showBuildingToolsAfterDrag;

        /// <summary>
        /// Handles the touch in a fixed order: blocked tools, multi-touch, actor taps, button-press
        /// tracking, drag cursor offset, release position, UI hit test, the no-tool path, block
        /// picking, and finally the press, release or hold handling for the active tool.
        /// </summary>
        public void CheckToolAction()
        {
            if (m_blockTools)
                return;

            // Stays locked out until the touch count falls to zero; only then is the next single
            // touch handled.
            if (m_tooManyFingers)
            {
                if (m_input.TouchCount == 0)
                {
                    m_tooManyFingers = false;
                }
                return;
            }

            // No touch, or more than one, cancels the ghost and any drilling and invalidates the
            // build position.
            if (m_input.TouchCount != 1)
            {
                if (m_input.TouchCount > 1)
                {
                    m_tooManyFingers = true;
                }
                DestroyGhostBlock();
                StopDestroyBlock();
                m_buildWorldPositionValid = false;
                return;
            }

            GameInput.TouchState touchState = m_input.GetTouchState(0);
            Vector2 uiPos = touchState.UIPos;
            Vector2 worldPos = touchState.WorldPos();

            bool calledFromTapActor = false;
            if (touchState.JustPressed)
            {
                // Actor taps are checked only on the press frame; a tap taken by an actor ends
                // this frame's handling.
                calledFromTapActor = TapActor.CheckTap(worldPos.x, worldPos.y);
            }

            if (calledFromTapActor)
            {
                return;
            }

            if (m_ghostBlock == null)
            {
                // Without a ghost, this notes whether the current touch was pressed on a tool
                // button or the toggle, which the pointer-exit handlers need to spawn a ghost by
                // dragging.
                if (m_bbState == BBState.Showing || m_onBlockButton == BlockType.Max)
                {
                    if (m_onBlockButton != BlockType.Basic)
                    {
                        if (touchState.JustPressed)
                        {
                            m_onBlockButtonJustPressed = true;
                        }
                        else if (touchState.JustReleased)
                        {
                            m_onBlockButtonJustPressed = false;
                        }
                    }
                }
            }

            // After 0.1 s of build dragging, the cursor offset ramps in linearly and reaches full
            // size at 0.2 s; at 0.15 s the amount is 0.5.
            if (m_draggingTime > 0.1f && m_currentToolMode == ToolMode.BuildBlock)
            {                
                float cursorFixAmount = m_draggingTime - 0.1f;
                cursorFixAmount /= 0.1f;
                cursorFixAmount = Math.Min(cursorFixAmount, 1.0f);

                // A dpi of zero or below falls back to 240, which makes the ratio 1. At 480 dpi
                // with the full ramp, the ratio is 2 and the offset becomes (−100, 100).
                float dpiRatio = Screen.dpi;
                if (dpiRatio <= 0.0f)
                    dpiRatio = 240f;

                dpiRatio /= 240.0f; // my iphone 5 has 240 dpi
                dpiRatio *= cursorFixAmount;                

                uiPos.x += m_draggCursorFix.x * dpiRatio;
                uiPos.y += m_draggCursorFix.y * dpiRatio;

                // The world position is recomputed from the shifted UI point, so the ghost and the
                // picking both use the offset position.
                worldPos = GameInput.TouchState.UIToWorldPos(uiPos.x, uiPos.y, 0f);

                // After 0.5 s of dragging a ghost, moving the shifted point below the toolbar
                // panel fades the toolbar out so it does not cover the drop zone; the release
                // brings it back.
                if (m_draggingTime > 0.5f && m_ghostBlock != null)
                {
                    GameObject buildToolbarPanel = m_buildButtonsToolbar.transform.GetChild(0).gameObject;

                    if (m_bbState == BBState.Appearing || m_bbState == BBState.Showing)
                    {
                        if (uiPos.y < buildToolbarPanel.transform.position.y)
                        {
                            ShowBuildButtons(false, forceState: false);
                            m_showBuildingToolsAfterDrag = true;
                        }
                    }
                }
            }

            if (touchState.JustReleased)
            {
                if (m_showBuildingToolsAfterDrag)
                {
                    ShowBuildButtons(true, forceState: false);
                    m_showBuildingToolsAfterDrag = false;
                }
            }

            // A release builds at the last validated ghost position instead of the raw touch
            // point.
            if (m_currentToolMode == ToolMode.BuildBlock && m_buildWorldPositionValid && touchState.JustReleased)
            {
                worldPos = m_buildWorldPosition;
            }

            // In test mode, pointers over UI are not counted as UI hits.
            bool isPointerOverUI = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touchState.TouchId)
                                    && !MonoSingleton<GameInput>.Instance.TestModeEnabled;

            // With no tool active, only game-action taps outside the UI are handled, and the drag
            // timer stays at zero.
            if (m_currentToolMode == ToolMode.None)
            {
                m_draggingTime = 0f;

                if (isPointerOverUI)
                {
                    return;
                }

                if (touchState.JustPressed)
                {
                    CheckForGameActions(worldPos);
                }
                m_buildWorldPositionValid = false;
                return;
            }

            BaseBlock tappedBlock = null;
            float minRadius = m_currentToolMode == ToolMode.DestroyBlock ? m_touchRadiusDestroy : m_touchRadiusBuild;
            // The circle radius is the tool's pick radius times the camera zoom value, so picking
            // follows the zoom level.
            int numTargets = Physics2D.OverlapCircleNonAlloc(worldPos, MonoSingleton<CameraController>.Instance.GetCurrentZoom() * minRadius, m_results, m_blocksLayerMask.value);
            if (numTargets > 0)
            {
                // With several hits, a point test at the exact touch position picks the block
                // under the finger. If the point hits nothing, the first circle hit is kept.
                Collider2D tappedCollider = m_results[0];
                if (numTargets > 1)
                {
                    int numTargets2 = Physics2D.OverlapPointNonAlloc(worldPos, m_results, m_blocksLayerMask.value);
                    if (numTargets2 > 0)
                    {
                        tappedCollider = m_results[0];
                    }
                }
                tappedBlock = tappedCollider.GetComponent<BaseBlock>();
            }

            // Enable building outside level boundaries if there are not blocks
            const float kTrashHoldHeight = 0f;
            // Building needs no block inside the build pick radius and a y between 0 and
            // MainLoop.HeightLimit, inclusive.
            bool canBuildAtPos = (numTargets == 0 && worldPos.y >= kTrashHoldHeight && worldPos.y <= m_mainLoop.HeightLimit);

            // The press resets the drag timer; presses over UI are otherwise ignored.
            if (touchState.JustPressed)
            {
                m_draggingTime = 0f;

                if (isPointerOverUI)
                {
                    return;
                }

                bool actionPerformed = CheckForGameActions(worldPos);

                switch (m_currentToolMode)
                {
                    case ToolMode.DestroyBlock:
                        StartDestroyBlock(tappedBlock);
                        break;
                    case ToolMode.BuildBlock:
                        // A ghost is spawned only if no chopper or airplane took the tap and the
                        // spot is free. CreateGhostBlock writes the snapped position back into
                        // newWorldPos, which is cached when it is valid.
                        if (!actionPerformed && canBuildAtPos)
                        {
                            Vector3 newWorldPos = worldPos;
                            if (CreateGhostBlock(ref newWorldPos))
                            {
                                m_buildWorldPositionValid = true;
                                m_buildWorldPosition = newWorldPos;
                            }
                            else
                            {
                                m_buildWorldPositionValid = false;
                            }
                        }
                        else
                        {
                            m_buildWorldPositionValid = false;
                        }
                        break;
                }
            }
            else if (touchState.JustReleased)
            {
                switch (m_currentToolMode)
                {
                    case ToolMode.DestroyBlock:
                        m_draggingTime = 0f;
                        StopDestroyBlock();
                        break;
                    case ToolMode.BuildBlock:
                        if (m_ghostBlock != null)
                        {
                            // Releasing over a blocked or unvalidated spot discards the ghost and
                            // builds nothing.
                            if (!canBuildAtPos || !m_buildWorldPositionValid)
                            {
                                DestroyGhostBlock();
                                return;
                            }

                            // Quick taps under 0.3 s are snapped to real blocks with CheckTapSnap.
                            // Longer drags keep the ghost position, which UpdateGhostBlock has
                            // already snapped.
                            if (m_draggingTime < 0.3f)
                            {
                                worldPos = CheckTapSnap(worldPos);
                            }
                            m_draggingTime = 0f;

                            // The ghost is removed before the real block is created.
                            DestroyGhostBlock();

                            RunToolBuildBlock(worldPos);
                            m_buildWorldPositionValid = false;
                        }
                        break;
                    default:
                        m_draggingTime = 0f;
                        break;
                }
            }
            else
            {
                // Unscaled time keeps drag and demolish timing independent of the game's time
                // scale.
                m_draggingTime += Time.unscaledDeltaTime;

                switch (m_currentToolMode)
                {
                    case ToolMode.DestroyBlock:
                        // Demolish progress needs the finger to stay on the block picked this
                        // frame.
                        UpdateDestroyBlock(tappedBlock);
                        break;
                    case ToolMode.BuildBlock:
                        if (m_ghostBlock != null)
                        {
                            Vector3 newWorldPos = worldPos;
                            // The ghost follows the finger; a failed placement check invalidates
                            // the cached build position.
                            if (UpdateGhostBlock(ref newWorldPos, canBuildAtPos))
                            {
                                m_buildWorldPosition = newWorldPos;
                                m_buildWorldPositionValid = true;
                            }
                            else
                            {
                                m_buildWorldPositionValid = false;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Snaps a quick tap sideways onto real blocks. The search uses the ghost's width times
        /// SnapTapFactor as its reach, a box cast straight down finds the block below, and an
        /// overlap box finds neighbours, skipping any tilted more than 1°. The best edge offset is
        /// applied only when the shifted point is free of blocks; for example, a ghost 2 wide with
        /// a factor of 0.5 gives a reach of 1.
        /// </summary>
        private Vector3 CheckTapSnap(Vector3 worldPos)
        {
            float minSnap = m_ghostBlockSize.x * MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().SnapTapFactor;

            // queries real blocks only!
            int mask = Physics2D.GetLayerCollisionMask(m_ghostBlock.layer);

            // The search box is the ghost size enlarged by minSnap on each axis.
            Vector3 snapBoundMe = m_ghostBlockSize + new Vector3(minSnap, minSnap, minSnap);

            float ioAbsoluteSnapDistance = minSnap;
            float ioSnapDistance = minSnap;

            const float raycastDist = 100000.0f;
            // Cast from the ghost's collider center, worldPos plus pivot, straight down, to find
            // the block it would rest on.
            RaycastHit2D rayResult = Physics2D.BoxCast(worldPos + m_ghostBlockPivot, snapBoundMe, 0f, new Vector2(0f, -1f), raycastDist, mask);

            BaseBlock closest = BaseBlock.GetBlockFromRigidBody2D(rayResult.rigidbody);
            if (closest != null)
            {
                Bounds candidateBounds = closest.GetBounds();

                if (CheckSnapDistanceWith(worldPos, m_ghostBlockSize, candidateBounds, ref ioSnapDistance, ref ioAbsoluteSnapDistance))
                {
                }
            }



            // Query everything in range where we could re-snap
            Collider2D[] cols = Physics2D.OverlapBoxAll(worldPos, snapBoundMe, 0.0f, mask);

            // Each upright neighbour can lower the best distance; tilted blocks are skipped
            // because their bounds would not match their edges.
            if (cols.Length > 0)
            {
                foreach (Collider2D col in cols)
                {
                    BaseBlock block = BaseBlock.GetBlockFromCollider2D(col);
                    if (block != null)
                    {
                        float blockAngle = block.GetAngle();

                        if (Mathf.Abs(Mathf.DeltaAngle(0f, blockAngle)) > 1.0f)
                            continue;

                        Bounds candidateBounds = block.GetBounds();

                        if (CheckSnapDistanceWith(worldPos, m_ghostBlockSize, candidateBounds, ref ioSnapDistance, ref ioAbsoluteSnapDistance))
                        {
                        }
                    }
                }
            }

            // Snapping happens only if some candidate came nearer than minSnap.
            if (ioAbsoluteSnapDistance < minSnap)
            {
                // Subtracting the signed offset puts the ghost's edge on the candidate's edge.
                float snapXLeft = worldPos.x - ioSnapDistance;
                // The snap is dropped if a block already sits at the shifted point.
                int numTargets = Physics2D.OverlapPointNonAlloc(new Vector2(snapXLeft, worldPos.y), m_results, m_blocksLayerMask.value);
                if (numTargets == 0)
                {
                    worldPos.x = snapXLeft;
                }
            }
            return worldPos;
        }

        ///////////////////////////////////////////////////////////////
        // 
        // building ghost
        //
        ///////////////////////////////////////////////////////////////

        private GameObject m_ghostBlock;
        /// <summary>
        /// The ghost and its companions, the denied marker, the optional area marker and the darker
        /// landing shadow, are created together in CreateGhostBlock and destroyed together in
        /// DestroyGhostBlock.
        /// </summary>
        private GameObject m_ghostBlockDenied;
        private GameObject m_ghostBlockArea;
        private GameObject m_ghostBlockTetris;
        /// <summary>
        /// Sprites of the main ghost, tinted each update to show whether the spot can be built on.
        /// </summary>
        private SpriteRenderer[] m_ghostBlockSprites;

        /// <summary>
        /// Offset from the ghost's position to its first collider's center; box casts start from
        /// position plus this offset.
        /// </summary>
        private Vector3 m_ghostBlockPivot;
        /// <summary>
        /// Size of the first collider's bounds, or zero when the prefab has no collider; it sets
        /// the snap box and the landing cast.
        /// </summary>
        private Vector3 m_ghostBlockSize;

        private readonly Color m_ghostColorOk = new Color(1f, 1f, 1f, 0.8f);
        private readonly Color m_ghostColorDenied = new Color(1f, 0.7f, 0.7f, 0.8f);
        /// <summary>
        /// Darker, half-transparent tint for the landing shadow.
        /// </summary>
        private readonly Color m_ghostColorTetris = new Color(0.3f, 0.3f, 0.3f, 0.5f);

        /// <summary>
        /// Drilling starts only for a non-null block that is erasable and, in challenge levels, not
        /// of a type the challenge lists as unerasable.
        /// </summary>
        private void StartDestroyBlock(BaseBlock tappedBlock)
        {
            if (tappedBlock == null)
                return;

            if (!tappedBlock.m_isErasable)
                return;

            if (MonoSingleton<LevelConfig>.Instance.IsChallenge &&
                MonoSingleton<LevelConfig>.Instance.ChallangeInfo.m_unerasableBlocks.Contains(tappedBlock.GetBlockType()))
            {
                return;
            }

            // The tapped block is remembered, so that moving to another block cancels the drill in
            // UpdateDestroyBlock.
            m_destroyingBlock = true;
            MonoSingleton<CameraController>.Instance.DrillBlockShake();
            m_destroyingSound = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_drillingBlockSound, true);
            m_blockToDestroy = tappedBlock;
        }

        /// <summary>
        /// Cancels if the block is gone or the finger has moved onto another block. Otherwise it
        /// tints the block from white toward red and destroys it once the hold time is reached.
        /// </summary>
        private void UpdateDestroyBlock(BaseBlock tappedBlock)
        {
            if (!m_destroyingBlock)
                return;

            if (m_blockToDestroy == null)
            {
                StopDestroyBlock();
                return;
            }

            if (tappedBlock != m_blockToDestroy)
            {
                StopDestroyBlock();
                return;
            }

            // The hold time counts from the press, because m_draggingTime is reset only on press
            // and release.
            if (m_draggingTime >= m_destroyBlockTime)
            {
                // Stopping first restores the colour and ends the sound and shake before the block
                // is destroyed.
                StopDestroyBlock();
                tappedBlock.DestroyBlock(true);
            }
            else
            {
                // Linear tint: after 0.5 s of a 1.0 s drill, the colour is half red plus half
                // white, giving (1, 0.5, 0.5, 1).
                float alpha = m_draggingTime / m_destroyBlockTime;
                m_blockToDestroy.SetColor(Color.red * alpha + Color.white * (1.0f - alpha));
            }
        }

        /// <summary>
        /// Returns early unless a drill is running, so repeated calls do nothing.
        /// </summary>
        public void StopDestroyBlock()
        {
            if (!m_destroyingBlock)
                return;

            m_destroyingBlock = false;
            MonoSingleton<CameraController>.Instance.StopDrillJitter();
            if (m_blockToDestroy != null)
            {
                // The colour is restored only if the block still exists.
                m_blockToDestroy.RestoreColor();
                m_blockToDestroy = null;
            }

            if (m_destroyingSound != null)
            {
                Destroy(m_destroyingSound.gameObject);
                m_destroyingSound = null;
            }
        }

        /// <summary>
        /// Every build asks MainLoop for a new block ID.
        /// </summary>
        private void RunToolBuildBlock(Vector3 worldPosition)
        {
            BaseBlock.CreateBlock(m_blockToBuildType, worldPosition, Quaternion.identity, m_blockToBuildLevel, m_mainLoop.GetNewBlockID(), true);
        }

        /// <summary>
        /// Drill state shared by StartDestroyBlock, UpdateDestroyBlock and StopDestroyBlock.
        /// </summary>
        bool m_destroyingBlock = false;
        BaseBlock m_blockToDestroy = null;
        AudioSource m_destroyingSound = null;

        /// <summary>
        /// Each piece is checked for null and cleared, so a call with no ghost does nothing. The
        /// denied and area markers are children of the ghost but are destroyed explicitly as well.
        /// </summary>
        private void DestroyGhostBlock()
        {
            if (m_ghostBlockDenied != null)
            {
                Destroy(m_ghostBlockDenied);
                m_ghostBlockDenied = null;
            }

            if (m_ghostBlockArea != null)
            {
                Destroy(m_ghostBlockArea);
                m_ghostBlockArea = null;
            }

            if (m_ghostBlock != null)
            {
                Destroy(m_ghostBlock);
                m_ghostBlock = null;
            }

            if (m_ghostBlockTetris != null)
            {
                Destroy(m_ghostBlockTetris);
                m_ghostBlockTetris = null;
            }
        }

        // Much easier to debug than shared function with out params
        // Returns true if current ICandidate implements a better solution
        private static bool CheckSnapDistanceWith(Vector3 myPos, Vector3 mySize, Bounds candidateBounds, ref float ioSnapDistance, ref float ioAbsoluteSnapDistance)
        {
            // RIGHTANGLE DISTANCE (not needed or corresponding to orientation)
            // possibilities are: 1)  |CANDIDATE|__|me|, 2) |me|__|CANDIDATE|
            //     maxX             or    maxX
            //     |CANDIDATE|      MEtminX    MEtmaxX  |CANDIDATE|

            // 0) CANDIDATE > ME X             -> distance = |me.maxX - candidate.minX|
            // 1) ME < CANDIDATE X             -> distance = -|me.maxX - candidate.minX|
            // 2) ME > CANDIDATE X             -> distance = -|me.minX - candidate.maxX|
            // 3) CANDIDATE < ME X             -> distance = |me.minX - candidate.maxX|

            float[] candidateDistances = new float[4];

            // Snap gap: adjacent snaps leave 0.009 units between the facing edges. Of the four
            // offsets, cases 0 and 1 put the ghost beside the candidate, and cases 2 and 3 line up
            // its right or left edge with the candidate's.
            float DeltaNumFix = 0.009f;

            // Example: ghost at x 0 with width 2, candidate centered at 2.5 with extent 1. The
            // offsets are −0.491, −4.509, −2.5 and −2.5, so −0.491 wins, and subtracting it moves
            // the ghost to x 0.491, right edge 1.491.
            candidateDistances[0] = myPos.x + mySize.x * 0.5f - (candidateBounds.center.x - candidateBounds.extents.x - DeltaNumFix);
            candidateDistances[1] = myPos.x - mySize.x * 0.5f - (candidateBounds.center.x + candidateBounds.extents.x + DeltaNumFix);
            candidateDistances[2] = myPos.x + mySize.x * 0.5f - (candidateBounds.center.x + candidateBounds.extents.x);
            candidateDistances[3] = myPos.x - mySize.x * 0.5f - (candidateBounds.center.x - candidateBounds.extents.x);

            bool candidateIsBetter = false;
            // Only a strictly smaller absolute distance replaces the best, so on ties the earlier
            // case and earlier candidate win. It returns true when any offset improved the best.
            foreach (float candidateRightAngleDist in candidateDistances)
            {
                float candidateAbsDist = Math.Abs(candidateRightAngleDist);
                if (candidateAbsDist < ioAbsoluteSnapDistance)
                {
                    ioSnapDistance = candidateRightAngleDist;
                    ioAbsoluteSnapDistance = candidateAbsDist;
                    candidateIsBetter = true;
                }
            }
            return candidateIsBetter;
        }

        /// <summary>
        /// Same four edge offsets as CheckSnapDistanceWith, with a 0.01 gap, but checked in reverse
        /// order. When an edge-alignment case, 3 or 2, improves the local best, it also records the
        /// positive vertical gap between the ghost's bottom and the candidate's top if that gap is
        /// smaller than the best so far.
        /// </summary>
        private static bool CheckSnapDistanceWithAndHeight(Vector3 myPos, Vector3 mySize, Bounds candidateBounds,
                                                        ref float ioSnapDistance, ref float ioAbsoluteSnapDistance,
                                                        ref float ioSnapYDistance, ref float ioAbsoluteSnapYDistance)
        {
            // RIGHTANGLE DISTANCE (not needed or corresponding to orientation)
            // possibilities are: 1)  |CANDIDATE|__|me|, 2) |me|__|CANDIDATE|
            //     maxX             or    maxX
            //     |CANDIDATE|      MEtminX    MEtmaxX  |CANDIDATE|

            // 0) CANDIDATE > ME X             -> distance = |me.maxX - candidate.minX|
            // 1) ME < CANDIDATE X             -> distance = -|me.maxX - candidate.minX|
            // 2) ME > CANDIDATE X             -> distance = -|me.minX - candidate.maxX|
            // 3) CANDIDATE < ME X             -> distance = |me.minX - candidate.maxX|

            float[] candidateDistances = new float[4];
            float DeltaNumFix = 0.01f;

            candidateDistances[0] = myPos.x + mySize.x * 0.5f - (candidateBounds.center.x - candidateBounds.extents.x - DeltaNumFix);
            candidateDistances[1] = myPos.x - mySize.x * 0.5f - (candidateBounds.center.x + candidateBounds.extents.x + DeltaNumFix);
            candidateDistances[2] = myPos.x + mySize.x * 0.5f - (candidateBounds.center.x + candidateBounds.extents.x);
            candidateDistances[3] = myPos.x - mySize.x * 0.5f - (candidateBounds.center.x - candidateBounds.extents.x);

            bool candidateIsBetter = false;

            float assumingCandAbsSnapDistance = ioAbsoluteSnapDistance;
            float assumedCandSnapDistance = ioSnapDistance;

            // The best is tracked locally and written back at the end, so the early break still
            // leaves consistent ref values.
            for (int i = 3; i >= 0; i--)
            {
                float candidateRightAngleDist = candidateDistances[i];
                float candidateAbsDist = Math.Abs(candidateRightAngleDist);

                if (candidateAbsDist < assumingCandAbsSnapDistance)
                {
                    assumedCandSnapDistance = candidateRightAngleDist;
                    assumingCandAbsSnapDistance = candidateAbsDist;
                    candidateIsBetter = true;

                    // account for already better candidate (side candidates iterated first)
                    if (i > 1)
                    {
                        // Check Y distance
                        float candidateHDistance = myPos.y - mySize.y * 0.5f - (candidateBounds.center.y + candidateBounds.extents.y);
                        // A positive gap means the ghost sits above the candidate; gaps of zero or
                        // below are not recorded.
                        float candidateAbsHDistance = Math.Abs(candidateHDistance);

                        if (candidateHDistance > 0f && candidateHDistance < ioAbsoluteSnapYDistance)
                        {
                            ioSnapYDistance = candidateHDistance;
                            ioAbsoluteSnapYDistance = candidateAbsHDistance;
                        }
                    }
                }

                // already have a better hit than current candidate cannot do better vertically with any other candidate
                if (i == 2 && assumingCandAbsSnapDistance < ioAbsoluteSnapDistance)
                {
                    // Once the edge-alignment cases already beat the incoming best, the two
                    // side-by-side cases are not checked.
                    break;
                }
            }

            // set
            ioSnapDistance = assumedCandSnapDistance;
            // Without any improvement the incoming values are written back unchanged.
            ioAbsoluteSnapDistance = assumingCandAbsSnapDistance;
            return candidateIsBetter;
        }

        /// <summary>
        /// Snaps the ghost with the global SnapDistance, using the shadow's collision mask. The
        /// downward cast runs only on buildable spots, while the neighbour overlap always runs. It
        /// then recolours the ghost, shows or hides the denied marker, and drops the landing shadow
        /// straight down. It returns whether the final position can be built on and writes the
        /// snapped position back through worldPos.
        /// </summary>
        private bool UpdateGhostBlock(ref Vector3 worldPos, bool canBuildAtPos)
        {
            float minSnap = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().SnapDistance;

            // queries ghost blocks only!
            // note: actually quering only blocks horizontally and vertically within the range of our block
            int mask =
                Physics2D.GetLayerCollisionMask(m_ghostBlockTetris.layer);

            // As in CheckTapSnap, the search box is the ghost size enlarged by the snap distance
            // on each axis.
            Vector3 snapBoundMe = m_ghostBlockSize + new Vector3(minSnap, minSnap, minSnap);

            float ioAbsoluteSnapDistance = minSnap;
            float ioSnapDistance = minSnap;

            // On a blocked spot only the neighbour overlap below can snap the ghost.
            if (canBuildAtPos)
            {
                // From "highest" to "lowest", ignore our ghost block
                const float raycastDist = 100000.0f;
                RaycastHit2D rayResult = Physics2D.BoxCast(worldPos + m_ghostBlockPivot, snapBoundMe, 0f, new Vector2(0f, -1f), raycastDist, mask);

                BaseBlock closest = BaseBlock.GetBlockFromRigidBody2D(rayResult.rigidbody);
                if (closest != null)
                {
                    Bounds candidateBounds = closest.GetBounds();
                    if (CheckSnapDistanceWith(worldPos, m_ghostBlockSize, candidateBounds, ref ioSnapDistance, ref ioAbsoluteSnapDistance))
                    {
                    }
                }
            }


            // Query everything in range where we could re-snap
            Collider2D[] cols = Physics2D.OverlapBoxAll(worldPos, snapBoundMe, 0.0f, mask);

            if (cols.Length > 0)
            {
                foreach (Collider2D col in cols)
                {
                    BaseBlock block = BaseBlock.GetBlockFromCollider2D(col);
                    if (block != null)
                    {
                        float blockAngle = block.GetAngle();

                        if (Mathf.Abs(Mathf.DeltaAngle(0f, blockAngle)) > 1.0f)
                            continue;

                        Bounds candidateBounds = block.GetBounds();

                        if (CheckSnapDistanceWith(worldPos, m_ghostBlockSize, candidateBounds, ref ioSnapDistance, ref ioAbsoluteSnapDistance))
                        {
                        }
                    }
                }
            }


            // Unlike the tap snap, this moves the ghost even when the target point is occupied,
            // and then marks the spot as not buildable.
            if (ioAbsoluteSnapDistance < minSnap)
            {
                int numTargets = Physics2D.OverlapPointNonAlloc(new Vector2(worldPos.x - ioSnapDistance, worldPos.y), m_results, m_blocksLayerMask.value);

                // Have to cancel everything -> cannot build overlapping
                if (numTargets != 0)
                {
                    canBuildAtPos = false;
                }

                worldPos.x -= ioSnapDistance;

            }


            // The ghost is placed at the snapped position; the shadow goes where a downward cast
            // from it ends.
            m_ghostBlock.transform.position = worldPos;
            m_ghostBlockDenied.SetActive(!canBuildAtPos);
            Color ghostColor = canBuildAtPos ? m_ghostColorOk : m_ghostColorDenied;
            // Alpha is forced to 0.7, overriding the 0.8 stored in both tint colours.
            ghostColor.a = 0.7f;
            foreach (SpriteRenderer sr in m_ghostBlockSprites)
            {
                sr.color = ghostColor;
            }

            if (canBuildAtPos)
            {
                m_ghostBlockTetris.SetActive(true);

                int tetrisMask =
                    Physics2D.GetLayerCollisionMask(m_ghostBlockTetris.layer);
                // The cast uses the exact ghost size, not the enlarged snap box, so the shadow
                // rests where the block would touch down.
                RaycastHit2D tetrisRayResult = Physics2D.BoxCast(worldPos + m_ghostBlockPivot, m_ghostBlockSize, 0f, new Vector2(0f, -1f), 100000f, tetrisMask);

                // The hit centroid is the cast box's center at the point of contact; subtracting
                // the pivot turns it back into a transform position.
                Vector3 newPos = new Vector3(tetrisRayResult.centroid.x, tetrisRayResult.centroid.y, 0f) - m_ghostBlockPivot;
                m_ghostBlockTetris.transform.position = newPos;
                if (m_ghostBlockArea)
                {
                    m_ghostBlockArea.transform.position = newPos;
                    m_ghostBlockArea.SetActive(true);
                }
            }
            else
            {
                m_ghostBlockTetris.SetActive(false);
                if (m_ghostBlockArea)
                {
                    m_ghostBlockArea.SetActive(false);
                }
            }

            return canBuildAtPos;
        }

        /// <summary>
        /// Spawns a copy of a block prefab and queues its script, colliders, joints, rigidbodies
        /// and particle systems for removal. Nothing is destroyed here, so the caller can still
        /// read collider bounds first. The block script is flagged as a dummy.
        /// </summary>
        private GameObject InstantiateGhostBlock(GameObject prefab, Vector3 pos, ArrayList componentsToRemove, out BaseBlock blockScript, out Collider2D[] colliders, out SpriteRenderer[] sprites)
        {
            var ghostBlock = Instantiate(prefab, pos, Quaternion.identity);
            blockScript = ghostBlock.GetComponent<BaseBlock>();
            colliders = ghostBlock.GetComponentsInChildren<Collider2D>();
            sprites = ghostBlock.GetComponentsInChildren<SpriteRenderer>();

            componentsToRemove.Add(blockScript);
            componentsToRemove.AddRange(colliders);
            componentsToRemove.AddRange(ghostBlock.GetComponentsInChildren<Joint2D>());
            componentsToRemove.AddRange(ghostBlock.GetComponentsInChildren<Rigidbody2D>());
            componentsToRemove.AddRange(ghostBlock.GetComponentsInChildren<ParticleSystem>());

            if (blockScript != null)
            {
                blockScript.m_isDummy = true;
            }

            return ghostBlock;
        }

        /// <summary>
        /// Builds the ghost pair for the current type and level. The override prefab is used when
        /// present, otherwise the level prefab. The pivot and size come from the first collider,
        /// then the markers and the darker shadow copy are added, the physics and behaviour
        /// components are stripped, and one snap pass runs whose result is returned.
        /// </summary>
        private bool CreateGhostBlock(ref Vector3 worldPos)
        {
            ArrayList junkedComponentsToDestroy = new ArrayList();

            Collider2D[] colliders;
            BaseBlock blockScript;

            GameObject prefab = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().GetOverridedBlock(m_blockToBuildType, m_blockToBuildLevel);
            if (prefab == null)
            {
                prefab = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().GetBlockPrefab(m_blockToBuildType, m_blockToBuildLevel);
            }

            m_ghostBlock = InstantiateGhostBlock(prefab, worldPos, junkedComponentsToDestroy, out blockScript, out colliders, out m_ghostBlockSprites);

            if (colliders.Length > 0)
            {
                // Only the first collider is measured; other colliders do not affect the snap
                // size.
                Bounds bounds = colliders[0].bounds;
                // Pivot is measured from the spawn position, which is also where the ghost was
                // placed.
                m_ghostBlockPivot = bounds.center - worldPos;
                m_ghostBlockSize = bounds.size;
            }
            else
            {
                m_ghostBlockPivot = Vector3.zero;
                m_ghostBlockSize = Vector3.zero;
            }

            if (blockScript != null)
            {
                float ghostBlockAreaSize = blockScript.m_ghostBlockAreaSize;
                if (ghostBlockAreaSize > 0.0f)
                {
                    // The area marker is placed at the collider center and parented to the ghost,
                    // but UpdateGhostBlock later moves it onto the shadow.
                    m_ghostBlockArea = Instantiate(m_buildAreaPrefab, worldPos + m_ghostBlockPivot, Quaternion.identity);
                    m_ghostBlockArea.transform.parent = m_ghostBlock.transform;
                    m_ghostBlockArea.transform.localScale = new Vector3(ghostBlockAreaSize, ghostBlockAreaSize, ghostBlockAreaSize);
                }
            }

            m_ghostBlockDenied = Instantiate(m_buildDeniedPrefab, worldPos + m_ghostBlockPivot, Quaternion.identity);
            m_ghostBlockDenied.transform.parent = m_ghostBlock.transform;
            m_ghostBlockDenied.transform.localScale = new Vector3(2, 2, 2);

            SpriteRenderer[] sprites;
            // The second copy is the landing shadow; blockScript and colliders are overwritten, so
            // the size measured above comes only from the main ghost.
            m_ghostBlockTetris = InstantiateGhostBlock(prefab, worldPos, junkedComponentsToDestroy, out blockScript, out colliders, out sprites);
            foreach (SpriteRenderer sr in sprites)
            {
                sr.color = m_ghostColorTetris;
                // Lowering each sorting order by one draws the shadow behind sprites that share
                // its order.
                sr.sortingOrder--;
            }

            // Stripping is done after both copies are measured. Destroy takes effect later in the
            // frame, so the colliders read above were still valid.
            foreach (var comp in junkedComponentsToDestroy)
            {
                Destroy(comp as Component);
            }

            // The first snap pass assumes the spot is buildable, and the snapped position is
            // written back to the caller.
            return UpdateGhostBlock(ref worldPos, true);
        }

        public void ActivateCustomButtons()
        {
            // Inactive buttons are included, so every tool button still under the toolbar is
            // turned on, including ones hidden in the scene; buttons destroyed in Start are no
            // longer found.
            HudToolButton[] buttons = m_buildButtonsToolbar.GetComponentsInChildren<HudToolButton>(true);

            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].gameObject.SetActive(true);
            }
        }
    }
}
