/*
 * Drives one booster widget in the booster menu, either as a slot in the player's slot grid or as
 * an entry in the collection grid. OnTap and OnTapChange forward input to BoosterMenuPanel, which
 * decides what is selected and calls Select or Deselect back. ChangeState runs OnSelect or
 * OnDeselect only on a real state change. Taps are blocked while ActivateIn or DeactivateIn fades
 * run. A kill timer counted down in Update lets the panel discard temporary copies.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Welsarex;

//----------------------------------

namespace Balancity
{
	public class BoosterButton : MonoBehaviour
	{
		/// <summary>
		/// Set by the panel on copies it instantiates, pointing at the button that was copied; null
		/// on ordinary buttons.
		/// </summary>
		public GameObject DummyParent{ get{ return m_dummyParent; } set{ m_dummyParent = value; } }
		/// <summary>
		/// A positive time starts the countdown in Update that destroys this object, and zero stops
		/// it.
		/// </summary>
		public void StartKillTimer(float time){ m_killTimer = time; }
		public BoosterBase BoosterRef { get { return m_boosterRef; } }
		private void DisableTaps(){ m_enabledTaps = false; }
		public bool InSlotsGrid { get{ return m_inSlotsGrid; } set{ m_inSlotsGrid = value; } }


		//--- Components
		[Header("Booster Panel")]
		public BoosterMenuPanel m_panel;

		[Header("UI Components")]
		public GameObject m_background;
		public GameObject m_highlight;		
		public GameObject m_infoButton;
		public GameObject m_infoText;
		public GameObject m_changeButton;
		public GameObject m_changeText;
		public GameObject m_buttons;
		public Canvas m_canvas;
		public Image m_boosterImage;

		[Header("Animations")]
		public Animation m_animation;
		public AnimationClip m_popIn;
		public AnimationClip m_popOut;
		public AnimationClip m_fadeIn;
		public AnimationClip m_fadeOut;

		//--- Vars
		private GameObject m_dummyParent;
		/// <summary>
		/// False while a fade coroutine runs; OnTap ignores every tap until it is true again.
		/// </summary>
		private bool m_enabledTaps = true;
		private bool m_inSlotsGrid = true;
		/// <summary>
		/// Zero or below means no pending destruction.
		/// </summary>
		private float m_killTimer;		

		//--- References
		private BoosterBase m_boosterRef;

		//--- Private
		#region Private Enums
		private enum EState
		{
			NotSelected,
			Selected,
		}
		private EState m_state = EState.NotSelected;
		#endregion



		//----------------------------

		#region Monobehaviour Methods
		void Start()
		{
			// The panel sets DummyParent right after Instantiate, before this Start runs, so a
			// selected copy keeps the highlight that Select turned on.
			if (m_dummyParent == null)
			{
				if (m_highlight != null) { m_highlight.SetActive(false); }
				if (m_infoButton != null) { m_infoButton.SetActive(false); }
				if (m_changeButton != null) { m_changeButton.SetActive(false); }
			}
		}

		/// <summary>
		/// Returns the button to NotSelected at once, with no popOut clip, and clears its booster
		/// reference and any kill countdown.
		/// </summary>
		public void ResetButton()
		{
			m_animation.Stop();
			if (m_highlight != null) { m_highlight.SetActive(false); }
			if (m_infoButton != null) { m_infoButton.SetActive(false); }
			if (m_changeButton != null) { m_changeButton.SetActive(false); }
			m_state = EState.NotSelected;
			m_enabledTaps = true;
			m_boosterRef = null;
			m_killTimer = 0f;
		}

		void Update()
		{
			// For example, StartKillTimer(0.5f) at 60 frames per second destroys the object after
			// about 30 frames.
			if (m_killTimer > 0f)
			{
				m_killTimer -= Time.deltaTime;

				if (m_killTimer <= 0f)
				{
					Destroy(gameObject);
				}
			}
		}
		#endregion

		#region Public Methods: Buttons
		/// <summary>
		/// While browsing, a tap toggles selection through the panel; while selecting, only slot
		/// buttons react, as the target slot for the exchange.
		/// </summary>
		public void OnTap()
		{
			if (m_enabledTaps)
			{
				if (m_panel.State == BoosterMenuPanel.EState.browsing)
				{
					//- SLOT BUTTONS
					if (m_state == EState.NotSelected)
					{
						// Tapping a copy that is counting down keeps it alive, so it can become
						// the selection again.
						if (m_dummyParent != null) { m_killTimer = 0f; }
						// Empty buttons cannot be selected while browsing, but empty slots can
						// still be chosen as targets while selecting.
						if (m_boosterRef == null) { return; }
						if (InSlotsGrid)
						{ m_panel.ChangeSelectedSlotButton(this); }
						else
						{ m_panel.ChangeSelectedCollectionButton(this); }
					}
					else
					{
						if (InSlotsGrid)
						{ m_panel.ReleaseSelectedSlotButton(this); }
						else
						{ m_panel.ReleaseSelectedCollectionButton(this); }
					}
				}
				else if (m_panel.State == BoosterMenuPanel.EState.selecting)
				{
					//- SELECTION SLOT BUTTON TAP
					if (m_inSlotsGrid)
					{
						m_panel.OnPlayerSelectedSlotForBooster(this);
					}
				}
			}
		}

		public void Select()
		{
			ChangeState(EState.Selected);
		}

		public void Deselect()
		{
			ChangeState(EState.NotSelected);
		}

		/// <summary>
		/// Returns early on the current state, so a repeated Select does not replay popIn.
		/// </summary>
		private void ChangeState(EState newState)
		{
			if (m_state == newState) { return; }

			switch (newState)
			{
				case EState.Selected:
					if (m_state == EState.NotSelected) { OnSelect(); }
				break;

				case EState.NotSelected:
					if (m_state == EState.Selected) { OnDeselect(); }
				break;
			}

			m_state = newState;
		}

		private void OnSelect()
		{
			if (m_highlight != null) { m_highlight.SetActive(true); }
			if (m_infoButton != null) { m_infoButton.SetActive(true); }
			if (m_changeButton != null) { m_changeButton.SetActive(true); }

			// Only slot buttons raise their canvas to sorting order 8, which draws the selected
			// slot above canvases with a lower order; OnDeselect restores the parent's sorting.
			if (InSlotsGrid && m_canvas != null)
			{
				m_canvas.overrideSorting = true;
				m_canvas.sortingOrder = 8;
			}

			if (m_animation != null)
			{
				m_animation.Play(m_popIn.name);
			}
		}
		/// <summary>
		/// The highlight and button objects stay active here; only the popOut clip plays.
		/// </summary>
		private void OnDeselect()
		{
			if (InSlotsGrid && m_canvas != null)
			{
				m_canvas.overrideSorting = false;
			}

			if (m_animation != null)
			{
				m_animation.Play(m_popOut.name);
			}
		}

		public void OnInfo()
		{}

		/// <summary>
		/// A slot button removes its booster from the player's selection, and a collection button
		/// starts the exchange that puts its booster into a slot.
		/// </summary>
		public void OnTapChange()
		{
			if (m_inSlotsGrid)
			{
				m_panel.OnPlayerSelectedToRemoveFromSlots(this);
			}
			else
			{
				m_panel.OnPlayerSelectedToUseBoosterFromCollection();
			}
		}

		public void SetAsCollectionButton(BoosterBase bb)
		{
			InSlotsGrid = false;
			JALVIRIATools.UIChangeAndTranslateText(m_changeText, "booster_button_set");
			I2.Loc.Localize loc = m_changeText.GetComponent<I2.Loc.Localize>();
			if (loc != null) { Destroy(loc); }
			SetBoosterRef(bb);
		}

		public void SetAsSlotButton(BoosterBase bb)
		{
			InSlotsGrid = true;
			JALVIRIATools.UIChangeAndTranslateText(m_changeText, "booster_button_remove");
			SetBoosterRef(bb);
		}

		/// <summary>
		/// Taps stay off after the object is hidden and come back only through ActivateIn.
		/// </summary>
		public void DeactivateIn(float time)
		{
			m_enabledTaps = false;
			m_animation.Play(m_fadeOut.name);
			StartCoroutine(DeactivateInSubrutine(time));
		}

		public IEnumerator DeactivateInSubrutine(float time)
		{
			yield return new WaitForSeconds(time);
			gameObject.SetActive(false);
		}

		/// <summary>
		/// The object is activated first because a coroutine cannot be started on an inactive
		/// GameObject; taps come back once the fade time has passed.
		/// </summary>
		public void ActivateIn(float time)
		{
			gameObject.SetActive(true);
			m_enabledTaps = false;
			m_animation.Play(m_fadeIn.name);
			StartCoroutine(ActivateInSubrutine(time));
		}

		public IEnumerator ActivateInSubrutine(float time)
		{
			yield return new WaitForSeconds(time);
			m_enabledTaps = true;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// A null booster shows the panel's locked sprite, which marks an empty slot or an empty
		/// collection cell.
		/// </summary>
		void SetBoosterRef(BoosterBase bb)
		{
			m_boosterRef = bb;

			if (bb != null)
			{
				m_boosterImage.sprite = bb.m_icon;
			}
			else
			{
				m_boosterImage.sprite = m_panel.m_lockedItemSprite;
			}
		}
		#endregion
	}
}
