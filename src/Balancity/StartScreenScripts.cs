/*
 * Handles drag-and-drop of booster icons on the start screen between collection slots, each bound
 * to one booster, and selection slots. An idle BoosterIcon snaps to its slot every frame. A drag,
 * allowed only while the collection is open, publishes the icon through a static field that
 * BoosterSlot.OnDrop reads to choose the new slot. Assigning BoosterIcon.Slot links icon and slot;
 * when the target slot is occupied, the displaced icon goes to the mover's old slot or to its own
 * collection slot. MoveTo runs a separate delayed tween of position, scale and opacity.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Balancity;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Welsarex;

namespace Balancity
{
public class BoosterIcon : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    /// <summary>
    /// The EventSystem delivers OnDrop before OnEndDrag, so the drop target still finds the icon
    /// here before OnEndDrag clears it.
    /// </summary>
    static BoosterIcon s_boosterBeingDragged;
    public static BoosterIcon BoosterBeingDragged
    {
        get
        {
            return s_boosterBeingDragged;
        }
    }

    Vector3 m_dragStartPosition;
    BoosterSlot m_currentSlot;

    enum EState
    {
        Idle,
        Dragging,
        Exchanging,
        Moving,
    }

    EState m_state;
    EState State
    {
        get
        {
            return m_state;
        }
        set
        {
            m_state = value;
        }
    }

    BoosterBase m_boosterBase;
    public BoosterBase BoosterBase
    {
        get
        {
            return m_boosterBase;
        }
    }

    StartScreen m_startScreen;

    /// <summary>
    /// Tween state for MoveTo; Update blends from each start value to its target by the
    /// interpolator's value.
    /// </summary>
    Vector3 m_moveStartPos;
    Vector3 m_moveTargetPos;
    CurveInterpolator m_moveInterpolator = new CurveInterpolator();

    Vector3 m_moveStartScale;
    Vector3 m_moveTargetScale;

    float m_moveStartOpacity;
    float m_moveEndOpacity;

    float m_moveDelayTime;

    public void MoveTo(Vector3 pos, float scale, float opacity, float delay, float duration)
    {
        m_moveStartPos = transform.position;
        m_moveTargetPos = pos;
        // Goes from 0 to 1 over duration and serves as the shared blend factor for position, scale
        // and opacity.
        m_moveInterpolator.Set(0f, 1f, duration, null);

        m_moveStartScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        m_moveTargetScale = new Vector3(scale, scale, scale);

        Image img = GetComponent<Image>();
        m_moveStartOpacity = img.color.a;
        m_moveEndOpacity = opacity;

        m_moveDelayTime = delay;

        // Leaving Idle stops the snapping in Update, so the tween alone controls the icon.
        State = EState.Moving;
        SetAsSelected(false);
    }


    public void Setup(StartScreen ss, BoosterSlot slot, BoosterBase bb)
    {
        m_boosterBase = bb;
        m_startScreen = ss;
        // Cleared first so that the Slot setter treats this as a fresh placement and skips the
        // swap for an old slot.
        m_currentSlot = null;
        State = EState.Idle;
        Slot = slot;
        transform.position = slot.transform.position;

        Image img = GetComponent<Image>();
        if (img && m_boosterBase.m_icon!= null)
        {
            img.sprite = m_boosterBase.m_icon;
        }
    }

    public BoosterSlot Slot
    {
        get
        {
            return m_currentSlot;
        }
        set
        {
            // Example: icon A in selection slot S1 is dropped on S2, which holds icon B. S1 loses
            // A and B is detached from S2. Because S1 is a selection slot, B moves to S1, and then
            // S2 takes A. If A had come from a collection slot, B would go to the slot
            // FindCollectionSlotFor returns for its booster. Assigning the same slot again does
            // nothing.
            if (value != m_currentSlot)
            {
                if (m_currentSlot != null)
                {
                    m_currentSlot.Icon = null;
                    if (value != null && value.Icon != null)
                    {
                        BoosterIcon icon = value.Icon;
                        icon.Slot = null;
                        if (m_currentSlot.Type == BoosterSlot.EType.Collection)
                        {
                            icon.Slot = m_startScreen.FindCollectionSlotFor(icon.BoosterBase);
                        }
                        else
                        {
                            icon.Slot = m_currentSlot;
                        }
                    }
                }
                if (value != null)
                {
                    value.Icon = this;
                }
                m_currentSlot = value;
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_startScreen.State == StartScreen.EState.OpenCollection)
        {
            s_boosterBeingDragged = this;
            m_dragStartPosition = transform.position;
            State = EState.Dragging;
            // With raycasts off on the parent group, the pointer reaches the slot underneath so it
            // can receive OnDrop; SetAsLastSibling draws the icon above its siblings.
            transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
            transform.SetAsLastSibling();
            SetAsSelected(true);
            StartScreen.SelectedObject = null;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only an icon whose drag began follows the pointer.
        if (s_boosterBeingDragged != this)
        {
            return;
        }
        GameInput.TouchState state = MonoSingleton<GameInput>.Instance.GetTouchState(0);
        transform.position = state.UIPos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (s_boosterBeingDragged == this)
        {
            s_boosterBeingDragged = null;
        }
        // The icon always returns to its drag start and goes Idle. Update then snaps it to
        // m_currentSlot, which OnDrop may have changed, so a drop outside any slot leaves it in
        // its old slot.
        transform.position = m_dragStartPosition;
        State = EState.Idle;
        transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = true;
        SetAsSelected(false);

    }

    void Update()
    {
        if (State == EState.Idle)
        {
            // While Idle the icon needs a slot, since it follows m_currentSlot every frame.
            transform.position = m_currentSlot.transform.position;
        }
        if (State == EState.Moving && m_moveInterpolator.Valid)
        {
            // The delay and blend use unscaled time, so the tween also runs at a time scale of
            // zero.
            if (m_moveDelayTime > 0)
                m_moveDelayTime -= Time.unscaledDeltaTime;
            else
            {
                m_moveInterpolator.Update(Time.unscaledDeltaTime);
                transform.position = m_moveStartPos + m_moveInterpolator.Value * (m_moveTargetPos - m_moveStartPos);

                transform.localScale = m_moveStartScale + m_moveInterpolator.Value * (m_moveTargetScale - m_moveStartScale);

                var img = GetComponent<Image>();
                var col = img.color;

                col.a = m_moveStartOpacity + m_moveInterpolator.Value * (m_moveEndOpacity - m_moveStartOpacity);
                img.color = col;
            }
        }       
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        StartScreen.SelectedObject = this.gameObject;
        SetAsSelected(true);
    }

    public void UnSelect()
    {
        SetAsSelected(false);
    }

    /// <summary>
    /// Leaves the sprite unchanged when there is no booster or the needed sprite is missing.
    /// </summary>
    void SetAsSelected(bool value)
    {
        if (m_boosterBase != null)
        {
            Image img = GetComponent<Image>();
            if (img)
            {
                if (value)
                {
                    if (m_boosterBase.m_selectedIcon != null)
                    {
                        img.sprite = m_boosterBase.m_selectedIcon;
                    }
                }                
                else
                {
                    if (m_boosterBase.m_icon!= null)
                    {
                        img.sprite = m_boosterBase.m_icon;
                    }
                }
            }
        }
    }
}

/// <summary>
/// Drop target that is either a selection slot or a collection slot bound to one booster;
/// BoosterIcon.Slot does the linking.
/// </summary>
public class BoosterSlot : MonoBehaviour, IDropHandler
{
    public enum EType
    {
        Collection,
        Selection
    }

    BoosterIcon m_icon;
    EType m_type = EType.Selection;
    BoosterBase m_boosterBase;

    [SerializeField]
    GameObject m_slotLockLogo = null;
    [SerializeField]
    GameObject m_boosterLockLogo = null;
    [SerializeField]
    GameObject m_unlockButton = null;



    StartScreen m_startScreen;

    public EType Type
    {
        get
        {
            return m_type;
        }
    }

    public BoosterBase BoosterBase 
    {
        get
        {
            return m_boosterBase;
        }
    }

    /// <summary>
    /// Selection slots carry no booster; isLocked shows both the slot lock logo and the unlock
    /// button.
    /// </summary>
    public void SetupForSelection(StartScreen ss, bool isLocked)
    {
        m_startScreen = ss;
        m_type = EType.Selection;

        m_slotLockLogo.SetActive(isLocked);
        m_boosterLockLogo.SetActive(false);
        m_unlockButton.SetActive(isLocked);
    }   

    public void DisplayUnlockButton(bool value)
    {
        m_slotLockLogo.SetActive(value);
        m_unlockButton.SetActive(value);
    }

    public void SetupForCollection(StartScreen ss, BoosterBase bb, bool isLocked)
    {
        m_startScreen = ss;
        m_boosterBase = bb;
        m_type = EType.Collection;
 
        // With a booster icon, the slot shows that icon at half brightness, plus the booster lock
        // logo when locked. Without one, only the slot lock logo shows.
        if (m_boosterBase != null && m_boosterBase.m_icon != null)
        {
            var image = GetComponent<Image>();
            image.sprite = m_boosterBase.m_icon;
            image.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            if (isLocked)
            {
                m_boosterLockLogo.SetActive(true);
            }
            else
            {
                m_boosterLockLogo.SetActive(false);
            }
        }
        else
        {
            m_slotLockLogo.SetActive(true);
            m_boosterLockLogo.SetActive(false);
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Outside the collection no drag begins, so nothing is dropped.
        if (BoosterIcon.BoosterBeingDragged == null)
        {
            return;
        }
        // A collection slot takes only its own booster and sends any other booster to that
        // booster's collection slot; if none is found, the icon stays where it was. A selection
        // slot takes any booster and swaps out its current one.
        if (m_type == EType.Collection)
        {
            if (m_boosterBase != null && m_boosterBase == BoosterIcon.BoosterBeingDragged.BoosterBase)
            {
                BoosterIcon.BoosterBeingDragged.Slot = this;
            }
            else
            {
                BoosterSlot slot = m_startScreen.FindCollectionSlotFor(BoosterIcon.BoosterBeingDragged.BoosterBase);
                if (slot != null)
                {
                    BoosterIcon.BoosterBeingDragged.Slot = slot;
                }
            }
        }
        else
        {
            BoosterIcon.BoosterBeingDragged.Slot = this;
        }
    }

    public BoosterIcon Icon
    {
        get
        {
            return m_icon;
        }
        // Setting this alone does not change the icon's own Slot; BoosterIcon.Slot updates both
        // sides.
        set
        {
            if (m_icon != value)
            {
                m_icon = value;
            }
        }
    }
}
}
