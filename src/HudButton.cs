using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Balancity;

#pragma warning disable

/// <summary>
/// Both components are fetched in Awake and used unchecked by SetButtonEnabled, so they must be
/// present.
/// </summary>
[RequireComponent(typeof(Button))]
[RequireComponent (typeof (Image))]
public abstract class HudButton : MonoBehaviour
{
	private static Color m_enabledColor = new Color(1f, 1f, 1f, 1f);
	private static Color m_disabledColor = new Color(0.6f, 0.6f, 0.6f, 0.85f);
	
	protected Image m_uiImage = null;
	protected Button m_uiButton = null;
	
	private bool m_holdingDown;
	private bool m_longTapProccesed;
	private float m_holdTime;
	
	/// <summary>
	/// Awake
	/// </summary>
	void Awake ()
	{
		// Components are cached before OnAwake so subclasses can rely on m_uiButton and m_uiImage
		// there.
		WarmupComponents();
		
		OnAwake();
	}
	
	/// <summary>
	/// Gets local components
	/// </summary>
	protected void WarmupComponents()
	{
		m_uiButton = GetComponent<Button>();
		m_uiImage = GetComponent<Image>();
	}
	
	/// <summary>
	/// Called by the button
	/// </summary>
	public void PointerDownButton()
	{
		m_holdingDown = true;
		m_holdTime = 0f;
		
		OnPointerDown();
	}

	/// <summary>
	/// Called by the button
	/// </summary>
	public void PointerUpButton()
	{
		m_holdingDown = false;
		m_longTapProccesed = false;
		
		OnPointerUp();
	}
	
	/// <summary>
	/// Called by the button
	/// </summary>
	public void PointerExitButton()
	{
		// Leaving the button cancels a hold, so sliding off and back on restarts the long-tap
		// timer from zero.
		m_holdingDown = false;
		m_longTapProccesed = false;
		
		OnPointerExit();
	}
	
	public void PointerEnterButton()
	{
		OnPointerEnter();
	}
	
	protected virtual void OnAwake()
	{
		 
	}
	
	protected virtual void OnUpdate()
	{
	}
	
	protected virtual void OnPointerUp()
	{
	}
	
	protected virtual void OnPointerDown()
	{
	}
	
	protected virtual void OnLongTapHold()
	{
	}
	
	protected virtual void OnLongTap()
	{
	}
	
	protected virtual void OnPointerExit()
	{
	}
	
	protected virtual void OnPointerEnter()
	{
	}
	
	/// <summary>
	/// Update
	/// </summary>
	void Update ()
	{
		if (m_holdingDown)
		{
			m_holdTime += Time.deltaTime;
			
			// The threshold is shared through HudBuildButtons.Instance, which must exist while any
			// button is held.
			if (m_holdTime >= HudBuildButtons.Instance.TooltipAppearTime)
			{
				// OnLongTap fires once per press; every later frame of the same hold calls
				// OnLongTapHold instead.
				if (m_longTapProccesed)
				{
					OnLongTapHold();
				}
				else					
				{
					m_longTapProccesed = true;
					
					OnLongTap();
				}
			}
		}
		
		OnUpdate();
	}
	
	/// <summary>
	/// Set whether the button is enabled or not
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	public void SetButtonEnabled (bool enabled)
	{
		// The colour, interactable and enabled flags change together so a dimmed button never
		// reacts to clicks.
		m_uiImage.color = enabled ? m_enabledColor : m_disabledColor;
		m_uiButton.interactable = enabled;
		// Disabling the Button component as well stops its own transitions and events, not only
		// interaction.
		m_uiButton.enabled = enabled;
	}
}
