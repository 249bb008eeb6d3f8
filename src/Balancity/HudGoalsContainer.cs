/*
 * Drives a HUD panel of three goal rows and a sliding title tab whose horizontal position is
 * animated between three stops: fully hidden, partly hidden and fully shown. Start clones the row
 * template three times, stacked downward and inactive, and SetupGoal binds each slot to a goal and
 * tracker. ShowGoalsAtTheStart later activates the bound rows and opens the tab. A private state
 * machine pairs each MoveTo with the state to enter once the interpolator reports arrival, so
 * Update chains steps such as open, stay open, then retract. Each frame Update also sorts rows
 * into active and inactive lists by their activeSelf flag and slides the active ones into a
 * compact stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Welsarex;
namespace Balancity
{
    public class HudGoalsContainer : MonoBehaviour
    {
        [Header("Goal Hud Components")]
        public HudGoalDescription m_goalDescriptionTemplate;
        /// <summary>
        /// Faded toward zero while in TransitionToGameOver and set to zero when GameOver is
        /// entered.
        /// </summary>
        public CanvasGroup m_canvasGroup;

        [Header("Goal Title Components")]
        public GameObject m_title;
        public GameObject m_openButton;
        public Image m_openButtonImage;

        [Header("Parameters")]
        public float m_distanceBetweenGoals = 40;
        public float m_timeBetweenShowingGoalsAtStart = 0.5f;

        [Header("Goal Title Times")]
        public float m_timeFromTotallyToPartiallyHidden = 0.25f;
        public float m_timeToOpen = 0.5f;
        public float m_timeToClose = 0.5f;
        /// <summary>
        /// How long TotalDisplay holds the title open before the state machine retracts it to the
        /// partly hidden stop.
        /// </summary>
        public float m_timeKeptOpen = 5.0f;

        [Header("Goal Title Positions")]
        public float m_totalHidden;
        public float m_hidden;
        public float m_totalDisplay;
        public Transform m_goalContainer = null;

        [Header("Goal Title Aniamtions")]
        public AnimationCurve m_curveBounceOpen;

        /// <summary>
        /// Fixed slots indexed 0 to 2 by goal index, created by Start and bound by SetupGoal.
        /// </summary>
        public HudGoalDescription[] m_hudGoalDescriptions = null;
        /// <summary>
        /// Tracker per slot; a slot whose tracker is still null is not activated by the start
        /// coroutine.
        /// </summary>
        GoalBase.GoalTracker[] m_goalTrackers = null;

        /// <summary>
        /// Rows currently shown, in display order: Update stacks them top to bottom in this order,
        /// so a newly shown row goes to the bottom.
        /// </summary>
        public LinkedList<HudGoalDescription> m_activeGoalDescriptions = new LinkedList<HudGoalDescription>();
        /// <summary>
        /// Rows not shown; rows leaving the active list are parked off-screen at y 100000 before
        /// landing here.
        /// </summary>
        public LinkedList<HudGoalDescription> m_unactiveGoalDescriptions = new LinkedList<HudGoalDescription>();

        /// <summary>
        /// m_state is the current phase; m_nextState is the phase ChangeState enters when the
        /// current title move completes.
        /// </summary>
        private EState m_state = EState.TotalHidden;
        private EState m_nextState = EState.TotalHidden;
        CurveInterpolator m_titlePosition = new CurveInterpolator();

        /// <summary>
        /// Each Transition state is a slide in progress toward its stable counterpart, which
        /// ChangeState enters when the slide finishes.
        /// </summary>
        private enum EState
        {
            TransitionToTotalHidden,
            TotalHidden,
            TransitionToHidden,
            Hidden,
            TransitionToTotalDisplay,
            TotalDisplay,
            TransitionToGameOver,
            GameOver
        }

        public void Init()
        {
        }

        /// <summary>
        /// Must run before SetupGoal or any index-based call, since the slot arrays and rows are
        /// created here.
        /// </summary>
        void Start()
        {
            // The title starts at the fully hidden stop, matching the initial TotalHidden state.
            m_titlePosition.Set(m_totalHidden);

            m_goalTrackers = new GoalBase.GoalTracker[3];
            m_hudGoalDescriptions = new HudGoalDescription[3];
            for (int i = 0; i < 3; ++i)
            {
                m_hudGoalDescriptions[i] = null;
                m_goalTrackers[i] = null;

                // Passing false keeps the template's local layout under the container, so each
                // clone starts at the template's anchored position.
                GameObject hudGoalDescriptionGameObject = GameObject.Instantiate(m_goalDescriptionTemplate.gameObject,
                                                                                  m_goalContainer,
                                                                                  false);
                m_hudGoalDescriptions[i] = hudGoalDescriptionGameObject.GetComponent<HudGoalDescription>();

                m_unactiveGoalDescriptions.AddLast(m_hudGoalDescriptions[i]);
                
                RectTransform transform = hudGoalDescriptionGameObject.GetComponent<RectTransform>();
                Vector2 position = transform.anchoredPosition;
                // Example: with spacing 40, slots 0, 1 and 2 sit at template y, y - 40 and y - 80.
                position.y -= m_distanceBetweenGoals * i;
                transform.anchoredPosition = position;
                // Rows start inactive; once the start coroutine activates them, Update moves them
                // into the active list.
                hudGoalDescriptionGameObject.SetActive(false);
            }
            // The template itself is hidden, but its anchored y still marks the top of the stack
            // in Update.
            m_goalDescriptionTemplate.gameObject.SetActive(false);
        }

        public void UpdateDescriptions()
        {
            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud != null)
                {
                    hud.UpdateDescription();
                }
            }
        }

        /// <summary>
        /// Stores the tracker so the start coroutine treats the slot as bound, and hands this
        /// container to the row; idx must be 0 to 2 and Start must have run.
        /// </summary>
        public void SetupGoal(int idx, GoalBase gb, GoalBase.GoalTracker gt)
        {
            m_goalTrackers[idx] = gt;
            m_hudGoalDescriptions[idx].Setup(gb, gt, this);
        }

        public void ShowGoalsAtTheStart()
        {
            // Runs as a coroutine on this component, so deactivating the GameObject stops it.
            StartCoroutine(this.ShowGoalsAtTheStartCoroutine());
        }

        /// <summary>
        /// Tells the row to show its description and, if it is in the active list, parks it
        /// off-screen and moves it to the inactive list at once rather than waiting for Update.
        /// </summary>
        public void ShowStartGoal(int idx)
        {
            if (m_hudGoalDescriptions[idx] != null)
            { 
                m_hudGoalDescriptions[idx].ShowGoalDescription();
                for (LinkedListNode<HudGoalDescription> node = m_activeGoalDescriptions.First; node != null; node = node.Next)
                {
                    if (node.Value == m_hudGoalDescriptions[idx])
                    {
                        RectTransform transform = null;
                        transform = node.Value.GetComponent<RectTransform>();
                        Vector2 position = transform.anchoredPosition;
                        // Parking at y 100000 puts the row far out of view; when it becomes active
                        // again the gap exceeds 1.5 spacings, so Update snaps it to its slot
                        // instead of sliding.
                        position.y = 100000.0f;
                        transform.anchoredPosition = position;

                        m_unactiveGoalDescriptions.AddLast(node.Value);
                        m_activeGoalDescriptions.Remove(node);
                        // Stop after the match, since the removed node is no longer linked into
                        // the list.
                        break;
                    }
                }
            }
        }

        public IEnumerator ShowGoalsAtTheStartCoroutine()
        {
            // Waits two seconds of scaled game time before revealing rows.
            yield return new WaitForSeconds(2.0f);
            for (int i = 0; i < 3; ++i)
            {
                // Only slots that SetupGoal bound are activated.
                if (m_hudGoalDescriptions[i] != null && m_goalTrackers[i] != null)
                {
                    m_hudGoalDescriptions[i].gameObject.SetActive(true);
                }
            }
            // From any hidden or hiding phase this opens the tab fully; the rows just activated
            // now count in GetActiveGoalsCount.
            OnTapOpenButton();
        }
        

        public bool HasFinishedGoal(int idx)
        {
            // Unity's object-to-bool conversion makes a missing or destroyed row count as not
            // finished.
            return m_hudGoalDescriptions[idx] && m_hudGoalDescriptions[idx].HasFinished();
        }

        public void ShowProgresForGoal(int idx)
        {
            if (m_hudGoalDescriptions[idx] != null)
            {
                m_hudGoalDescriptions[idx].ShowProgression();
            }
        }

        public void GoalAchievedFor(int idx)
        {
            if (m_hudGoalDescriptions[idx] != null)
            {
                m_hudGoalDescriptions[idx].ShowAchieved();
            }
        }

        void ChangeState(EState newState)
        {
            // Re-entering the current state is ignored, so completed moves that name the current
            // state as follow-up do nothing; calling a public ChangeTo method directly skips this
            // check.
            if (m_state != newState)
            {
                switch (newState)
                {
                    case EState.TransitionToTotalHidden:
                        ChangeToTransitionToTotalHidden();
                        break;
                    case EState.TotalHidden:
                        ChangeToTotalHidden();
                        break;
                    case EState.TransitionToHidden:
                        ChangeToTransitionToHidden();
                        break;
                    case EState.Hidden:
                        ChangeToHidden();
                        break;

                    case EState.TransitionToTotalDisplay:
                        ChangeToTransitionToTotalDisplay();
                        break;
                    case EState.TotalDisplay:
                        ChangeToTotalDisplay();
                        break;
                    case EState.TransitionToGameOver:
                        ChangeToTransitionToGameOver();
                        break;
                    case EState.GameOver:
                        ChangeToGameOver();
                        break;
                }
            }
        }

        /// <summary>
        /// When already TotalHidden no move starts and the state stays, but active rows are still
        /// closed.
        /// </summary>
        public void ChangeToTransitionToTotalHidden()
        {
            switch (m_state)
            {
                case EState.TotalHidden:
                    break;
                default:
                    {
                        // When the slide to the hidden stop ends, Update enters TotalHidden.
                        MoveTo(m_totalHidden, m_timeToClose, EState.TotalHidden);
                        m_state = EState.TransitionToTotalHidden;

                        break;
                    }
            }

            // Every active row closes along with the title.
            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud.gameObject.activeSelf)
                {
                    hud.CloseFromContainer();
                }
            }
        }

        /// <summary>
        /// Starts a move to the stop it already holds with TotalHidden as follow-up; when that move
        /// ends ChangeState sees no change and does nothing.
        /// </summary>
        public void ChangeToTotalHidden()
        {
            MoveTo(m_totalHidden, m_timeFromTotallyToPartiallyHidden, EState.TotalHidden);
            m_state = EState.TotalHidden;
        }

        /// <summary>
        /// From TotalHidden there is nothing to slide, so it goes straight to GameOver; otherwise
        /// the title slides closed while Update fades the canvas group.
        /// </summary>
        public void ChangeToTransitionToGameOver()
        {
            switch (m_state)
            {
                // directly hide
                case EState.TotalHidden:
                    {
                        ChangeState(EState.GameOver);
                        break;
                    }

                // no change 
                case EState.GameOver:
                    {
                        break;
                    }

                // hide
                default:
                    {
                        // GameOver is entered by Update when this slide ends.
                        MoveTo(m_totalHidden, m_timeToClose, EState.GameOver);
                        m_state = EState.TransitionToGameOver;

                        break;
                    }
            }

            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud.gameObject.activeSelf)
                {
                    hud.CloseFromContainer();
                }
            }
        }

        /// <summary>
        /// Hides the whole container: alpha is zeroed and the GameObject deactivated, which stops
        /// its Update and coroutines.
        /// </summary>
        public void ChangeToGameOver()
        {
            MoveTo(m_totalHidden, m_timeFromTotallyToPartiallyHidden, EState.TotalHidden);
            m_state = EState.GameOver;

            m_canvasGroup.alpha = 0.0f;
            this.gameObject.SetActive(false);
        }

        public void ChangeToTransitionToHidden()
        {
            // Leaving a fully hidden phase uses the shorter partial-reveal time; any other source
            // uses the close time.
            float closeTime = m_timeToClose;
            switch (m_state)
            {
                case EState.TransitionToTotalHidden:
                case EState.TotalHidden:
                    {
                        closeTime = m_timeFromTotallyToPartiallyHidden;
                        break;
                    }
            }

            // Rows are left alone when leaving TotalHidden, the appear path taken by Update, or
            // when cutting short TransitionToTotalDisplay; other source states close them.
            if (m_state != EState.TransitionToTotalDisplay && m_state != EState.TotalHidden)
            {
                foreach (HudGoalDescription hud in m_hudGoalDescriptions)
                {
                    if (hud.gameObject.activeSelf)
                    {
                        hud.CloseFromContainer();
                    }
                }
            }

            // Update enters Hidden when this slide ends.
            MoveTo(m_hidden, closeTime, EState.Hidden);
            m_state = EState.TransitionToHidden;
        }

        public void ChangeToHidden()
        {
            m_state = EState.Hidden;
            // A zero-length move pins the title at the partly hidden stop; its follow-up is Hidden
            // itself, which ChangeState then ignores.
            MoveTo(m_hidden, 0.0f, EState.Hidden);
        }

        /// <summary>
        /// Starts the open slide and opens every active row; Update enters TotalDisplay when the
        /// slide ends.
        /// </summary>
        public void ChangeToTransitionToTotalDisplay()
        {
            m_state = EState.TransitionToTotalDisplay;
            MoveTo(m_totalDisplay, m_timeToOpen, EState.TotalDisplay);
            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud.gameObject.activeSelf)
                {
                    hud.OpenFromContainer();
                }
            }
        }

        public void ChangeToTotalDisplay()
        {
            m_state = EState.TotalDisplay;
            // A move to the stop already held, lasting m_timeKeptOpen, acts as a hold timer.
            // Example with defaults: opening takes 0.5 s, the hold 5 s, so retraction starts 5.5 s
            // after the tap.
            MoveTo(m_totalDisplay, m_timeKeptOpen, EState.TransitionToHidden);
        }
        
        /// <summary>
        /// Every transition sets target and follow-up here together, so the interpolator and
        /// m_nextState never disagree; the bounce curve shapes opening and closing alike.
        /// </summary>
        void MoveTo(float position, float time, EState nextState)
        {
            m_titlePosition.MoveTo(position, time, m_curveBounceOpen);
            m_nextState = nextState;
        }

        // Update is called once per frame
        void Update()
        {
            // Each frame: advance the title slide and chain into the pending state, run the appear
            // and hide checks while playing, then rebuild the active list and slide rows into
            // place.
            RectTransform transform = null;

            if (m_titlePosition.Valid)
            {
                // Interpolation
                if (m_titlePosition.Update(Time.deltaTime))
                {
                    // A finished slide enters the state MoveTo queued; that state's ChangeTo
                    // method usually queues the next slide.
                    ChangeState(m_nextState);
                }

                transform = m_title.GetComponent<RectTransform>();
                if (transform != null)
                {
                    Vector2 position = transform.anchoredPosition;
                    // Only x is animated; the title's y stays as laid out.
                    position.x = m_titlePosition.Value;
                    transform.anchoredPosition = position;
                }
            }

            // Fsm
            if (MonoSingleton<MainLoop>.Instance.State == MainLoop.MainLoopState.Playing)
            {
                // Counts rows by activeSelf, before this frame's list rebuild.
                int activeCount = GetActiveGoalsCount();
                switch (m_state)
                {
                    case EState.TotalHidden:

                        // appear
                        if (activeCount > 0)
                        {
                            // Rows appeared while fully hidden, so the tab peeks out to the partly
                            // hidden stop.
                            ChangeState(EState.TransitionToHidden);
                        }
                        break;

                    case EState.Hidden:
                        // hide test
                        if (activeCount <= 0)
                        {
                            // The last visible row is gone, so the tab retracts completely; other
                            // states ignore the count.
                            ChangeState(EState.TransitionToTotalHidden);
                        }
                        break;
                    default:
                        break;
                }
            }

            float visualIndex = 0.0f;

            float height = 0.0f;
            // The template's anchored y is the top slot; without a RectTransform the stack starts
            // at 0.
            transform = m_goalDescriptionTemplate.GetComponent<RectTransform>();
            if (transform != null)
            {
               height = transform.anchoredPosition.y;
            }
            for (LinkedListNode<HudGoalDescription> node = m_unactiveGoalDescriptions.First; node != null;)
            {
                // Reading Next before any Remove keeps the walk valid while nodes move between
                // lists.
                LinkedListNode<HudGoalDescription> next = node.Next;
                if (node.Value.gameObject.activeSelf)
                {
                    // Newly shown rows join at the end, so they take the lowest slot.
                    m_activeGoalDescriptions.AddLast(node.Value);
                    m_unactiveGoalDescriptions.Remove(node);
                }
                node = next;
            }

            for(LinkedListNode<HudGoalDescription> node = m_activeGoalDescriptions.First; node != null;)
            {
                LinkedListNode<HudGoalDescription> next = node.Next;
                if(!node.Value.gameObject.activeSelf)
                {
                    transform = node.Value.GetComponent<RectTransform>();
                    Vector2 position = transform.anchoredPosition;
                    // Parked far away so a later reactivation snaps rather than slides.
                    position.y = 100000.0f;
                    transform.anchoredPosition = position;

                    m_unactiveGoalDescriptions.AddLast(node.Value);
                    m_activeGoalDescriptions.Remove(node);
                }
                node = next;
            }

            foreach (HudGoalDescription hud in m_activeGoalDescriptions)
            {
                transform = hud.GetComponent<RectTransform>();

                // Example: template y 0, spacing 40, third active row gives dest = 0 - 2 * 40 =
                // -80.
                float dest = height - visualIndex * m_distanceBetweenGoals;
                float current = transform.anchoredPosition.y;
                float diff = dest - current;

                // Rows slide at 100 units per second of scaled time.
                float step = Time.deltaTime * 100;
                if (diff > 0)
                {
                    current += step;
                }
                else if (diff < 0)
                {
                    current -= step;
                }

                // Snap when within one step, so the row never overshoots, or when 1.5 spacings or
                // more away, such as a row coming from y 100000. With spacing 40, a gap of 60
                // jumps while a gap of 40 slides.
                if (System.Math.Abs(diff) <= step || System.Math.Abs(diff) >= 1.5f * m_distanceBetweenGoals)
                {
                    current = dest;
                }

                Vector2 position = transform.anchoredPosition;
                position.y = current;
                transform.anchoredPosition = position;

                visualIndex++;
            }

            if (m_state == EState.TransitionToGameOver)
            {
                // Fades at 2 per second of unscaled time, so it runs even with a time scale of
                // zero; from full alpha it takes 0.5 s.
                m_canvasGroup.alpha -= Time.unscaledDeltaTime * 2.0f;
                // Clamped so alpha does not drop below zero.
                m_canvasGroup.alpha = System.Math.Max(m_canvasGroup.alpha, 0.0f);
            }
        }

        /// <summary>
        /// Uses each row's own active flag, regardless of its parents, and reads all three slots.
        /// </summary>
        int GetActiveGoalsCount()
        {
            int activeCount = 0;
            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud.gameObject.activeSelf)
                {
                    activeCount++;
                }
            }

            return activeCount;
        }

        /// <summary>
        /// Toggles the tab: hidden phases open fully; open phases close to the partly hidden stop
        /// if any row is showing, otherwise fully. Game-over phases ignore the tap.
        /// </summary>
        public void OnTapOpenButton()
        {
            switch (m_state)
            {
                case EState.TransitionToTotalHidden:
                case EState.TotalHidden:
                    ChangeState(EState.TransitionToTotalDisplay);
                    break;
                case EState.TransitionToTotalDisplay:
                case EState.TotalDisplay:
                    // Close tool bar if there's at least one goal
                    if (GetActiveGoalsCount() > 0)
                    {
                        ChangeState(EState.TransitionToHidden);
                    }
                    else
                    {
                        ChangeState(EState.TransitionToTotalHidden);
                    }
                    break;
                case EState.TransitionToHidden:
                case EState.Hidden:
                    ChangeState(EState.TransitionToTotalDisplay);
                    break;
            }
        }

        public void EndOfGameSession()
        {
            // Rows get their end-of-session call before the container starts its game-over
            // transition.
            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud != null)
                {
                    hud.EndOfGameSession();
                }
            }

            ChangeState(EState.TransitionToGameOver);
        }

        public bool HasAllGoalsDeliveredRewards()
        {
            // Empty slots are skipped, so if every slot is null the result is true.
            foreach (HudGoalDescription hud in m_hudGoalDescriptions)
            {
                if (hud != null && !hud.HasDeliveredReward())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
