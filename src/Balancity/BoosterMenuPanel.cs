using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Welsarex;

//-----------------------------------

namespace Balancity
{
	/// <summary>
	/// Booster panel: equipped slots on one grid, unequipped boosters on a scrolling collection
	/// grid, and an exchange holder used while moving a booster into a slot.
	/// </summary>
	public class BoosterMenuPanel : BaseMenuPanel
	{
		public enum EState
		{
			browsing,
			selecting
		}
		public EState State { get { return m_state; } }

		//--- Constants
		static int CollectionSize = 21;

		//--- Components
		[Header("Catalogue Components")]		
		public GridLayoutGroup m_catalogueGrid;
		public ScrollRect m_catalogueScrollRect;
		public GameObject m_boostWidgetTemplate;
		public GameObject m_catalogueContent;

		[Header("Selection Components")]
		public GridLayoutGroup m_selectionGrid;
		public GameObject m_selectionWidgetTemplate;

		[Header("Other Components")]
		public GameObject m_instruction;
		public GameObject m_exchange;

		[Header("Default Items")]
		public Sprite m_lockedItemSprite;
		
		//--- Vars
		EState m_state = EState.browsing;
		/// <summary>
		/// Row height used to size the collection content; three items per row.
		/// </summary>
		public float m_catalogueItemSize = 125f;

		//--- References
		private BoosterButton m_selectedSlotButton;
		private BoosterButton m_selectedCollectionButton;
		private BoosterButton m_exchangeSlotButton;
		private BoosterButton m_exchangeCollectionButton;
		private BoosterButton m_selectedSlotButtonForExchange;

		MoveGameObject m_moveExchangeCollectionButton = new MoveGameObject();
		MoveGameObject m_moveExchangeSlotButton = new MoveGameObject();
		ExchangeMoveCallback m_exchangeMoveCallback = new ExchangeMoveCallback();


		//----------------------------------

		#region public Methods: Monobehaviour
		public override void OnEnterPanel()
		{
			base.OnEnterPanel();

			//- Slot buttons (8 EMPTY dummy buttons instances)
			for (int i = 0; i < 8; i++)
			{
				GameObject.Instantiate(m_selectionWidgetTemplate, m_selectionGrid.gameObject.transform);
			}

			//- Slot buttons (Set each slot button what booster logic reference it has)
			List<BoosterBase> selectedBoosters = PlayerProfile.GetSelectedBoostersList();
			BoosterButton[] bbarr = m_selectionGrid.GetComponentsInChildren<BoosterButton>();
			int slotIndex = 0;
			foreach (BoosterButton button in bbarr)
			{
				// Slots beyond the equipped list, or all slots when the list is null, are set as
				// empty.
				if (selectedBoosters != null && slotIndex < selectedBoosters.Count)
				{
					button.SetAsSlotButton(selectedBoosters[slotIndex]);
				}
				else
				{
					button.SetAsSlotButton(null);
				}
				slotIndex++;
			}

			//- Collection buttons (filled with booster logics buttons)
			RefreshCollection();
		}

		private void RefreshCollection()
		{
			//--- First, CLEAR the previous spawned buttons, the faded-out inactive ones too
			BoosterButton[] bbarr = m_catalogueContent.GetComponentsInChildren<BoosterButton>(true);
			foreach(BoosterButton toDestroyButton in bbarr)
			{
				GameObject.Destroy(toDestroyButton.gameObject);
			}

			// Destroy only takes effect at the end of the frame, so the old buttons may still be
			// found in the hierarchy during this frame. A fill still running is replaced.
			StopAllCoroutines();
			StartCoroutine(RefreshCollectionRoutine());
		}
		public IEnumerator RefreshCollectionRoutine()
		{
			// - Adjust container SIZE to the size of the collection
			RectTransform rt = m_catalogueContent.GetComponent<RectTransform>();
			if (rt != null)
			{
				// With CollectionSize 21 this is 7 rows, so at the default item size the height is
				// 7 * 125 = 875.
				int lineCount = CollectionSize / 3;
				float f_size = lineCount * m_catalogueItemSize;
				Vector2 newSize = rt.sizeDelta;
				newSize.y = f_size;
				rt.sizeDelta = newSize;
			}

			//--- Afterwards, REFILL the collection adding only boosters that the player doesnt have
			int count = 0;
			int selected = 0;
			string selectedBoosters = PlayerProfile.SelectedBoosters;

			foreach (BoosterBase booster in BoosterVault.Instance.m_boosts)
			{
				if (booster != null)
				{
					// Equipped boosters are matched by substring on the stored id string, not by
					// exact id.
					if (selectedBoosters.Contains(booster.m_boosterId) == false)
					{
						GameObject go = GameObject.Instantiate(m_selectionWidgetTemplate, m_catalogueGrid.gameObject.transform);
						BoosterButton bb = go.GetComponent<BoosterButton>();
						bb.SetAsCollectionButton(booster);
						bb.ActivateIn(0.25f);
						count++;

						// Only the first 11 items are staggered; later ones appear together so
						// long lists do not take long to fill.
						if (count < 12)
						{
							yield return new WaitForSeconds(0.05f);
						}
					}
					else
					{
						selected++;
					}
				}
				
				// Every equipped booster takes one cell off the total, keeping collection plus
				// equipped at CollectionSize cells.
				if (count >= CollectionSize - selected){ break;	}
			}

			// - Lastly, fill the left space of the UI grid collection
			while (count < CollectionSize - selected)
			{
				GameObject go = GameObject.Instantiate(m_selectionWidgetTemplate, m_catalogueGrid.gameObject.transform);
				BoosterButton bb = go.GetComponent<BoosterButton>();
				bb.SetAsCollectionButton(null);
				bb.ActivateIn(0.25f);
				count++;

				if (count < 12)
				{
					yield return new WaitForSeconds(0.025f);
				}
			}
		}

		public override void OnExitPanel()
		{
			// Running moves are cancelled first so their finish callbacks cannot fire into a panel
			// that is being torn down.
			m_state = EState.browsing;
			m_moveExchangeCollectionButton.Cancel();
			m_moveExchangeSlotButton.Cancel();
			m_instruction.SetActive(false);

			//- First, deactivate any highlighted slot button and clear it
			if (m_selectedSlotButton != null) { m_selectedSlotButton.ResetButton(); m_selectedSlotButton = null; }
			
			//- Second, destroy other UI reference game objects
			BoosterButton[] bbarr = m_selectionGrid.GetComponentsInChildren<BoosterButton>();
			foreach (BoosterButton button in bbarr)
			{
				if (button.gameObject != m_selectionWidgetTemplate)
				{
					GameObject.Destroy(button.gameObject);
				}
			}

			bbarr = m_catalogueContent.GetComponentsInChildren<BoosterButton>(true);
			foreach (BoosterButton button in bbarr)
			{
				GameObject.Destroy(button.gameObject);
			}

			if (m_selectedCollectionButton != null) { GameObject.Destroy(m_selectedCollectionButton.gameObject); m_selectedCollectionButton = null; }
			if (m_exchangeSlotButton != null) { GameObject.Destroy(m_exchangeSlotButton.gameObject); m_exchangeSlotButton = null; }
			if (m_exchangeCollectionButton != null) { GameObject.Destroy(m_exchangeCollectionButton.gameObject); m_exchangeCollectionButton = null; }
			
			//- Third, clean up
			base.OnExitPanel();
		}

		private void Update()
		{
			m_moveExchangeCollectionButton.Update(Time.deltaTime);
			m_moveExchangeSlotButton.Update(Time.deltaTime);
		}
		#endregion


		//-----------------------------------

		#region Public Methods: Interaction
		public void ChangeSelectedSlotButton(BoosterButton newButton)
		{
			// Only one button is selected across both grids; choosing a slot clears any collection
			// selection.
			if (m_selectedSlotButton != newButton)
			{
				if (m_selectedSlotButton != null)
				{
					ReleaseSelectedSlotButton(m_selectedSlotButton);
				}

				m_selectedSlotButton = newButton;
				m_selectedSlotButton.Select();

				if (m_selectedCollectionButton != null)
				{
					ReleaseSelectedCollectionButton(m_selectedCollectionButton);
				}
			}
		}

		public void ReleaseSelectedSlotButton(BoosterButton oldButton)
		{
			if (m_selectedSlotButton == oldButton)
			{
				if (m_selectedSlotButton != null)
				{
					m_selectedSlotButton.Deselect();
					m_selectedSlotButton = null;
				}
			}
		}

		public void ChangeSelectedCollectionButton(BoosterButton newButton)
		{
			if (m_selectedCollectionButton != newButton)
			{
				// Tapping the original of the current dummy keeps the existing selection instead
				// of making a second copy.
				if (m_selectedCollectionButton == null || m_selectedCollectionButton.DummyParent != newButton.gameObject)
				{
					if (m_selectedCollectionButton != null)
					{
						ReleaseSelectedCollectionButton(m_selectedCollectionButton);
					}

					// A collection original is never selected directly: a copy is made at the same
					// world position and selected, leaving the grid layout untouched.
					if (newButton.DummyParent == null)
					{
						GameObject go = GameObject.Instantiate(newButton.gameObject, m_catalogueContent.transform, true);
						go.name = "DummyButton";
						m_selectedCollectionButton = go.GetComponent<BoosterButton>();
						m_selectedCollectionButton.DummyParent = newButton.gameObject;
						m_selectedCollectionButton.SetAsCollectionButton(newButton.BoosterRef);
					}
					else
					{
						m_selectedCollectionButton = newButton;
					}

					m_selectedCollectionButton.Select();

					if (m_selectedSlotButton != null)
					{
						ReleaseSelectedSlotButton(m_selectedSlotButton);
					}
				}
			}
		}

		/// <summary>
		/// Only dummies are released; the copy pops out and is destroyed half a second later.
		/// </summary>
		public void ReleaseSelectedCollectionButton(BoosterButton oldButton)
		{
			if (m_selectedCollectionButton == oldButton)
			{
				if (m_selectedCollectionButton != null && oldButton.DummyParent != null)
				{
					m_selectedCollectionButton.Deselect();
					m_selectedCollectionButton.StartKillTimer(0.5f);
					m_selectedCollectionButton = null;
				}
			}
		}

		public void OnPlayerSelectedToRemoveFromSlots(BoosterButton bb)
		{
			// The profile is updated first; the rebuilt collection then includes the removed
			// booster again.
			PlayerProfile.RemoveSelectedBoosterId(bb.BoosterRef.m_boosterId);
			bb.SetAsSlotButton(null);
			ReleaseSelectedSlotButton(bb);

			RefreshCollection();
		}

		/// <summary>
		/// Requires a selected collection dummy; it is copied into the exchange holder and then
		/// destroyed.
		/// </summary>
		public void OnPlayerSelectedToUseBoosterFromCollection()
		{
			m_state = EState.selecting;

			m_instruction.SetActive(true);

			//COLLECTION Gray out non-selected booster buttons
			BoosterButton[] bbarr = m_catalogueContent.GetComponentsInChildren<BoosterButton>();
			foreach (BoosterButton button in bbarr)
			{
				if (button != m_selectedCollectionButton)
				{
					button.DeactivateIn(0.25f);
				}
			}

			//SELECTION hide the buttons of the slot buttons
			bbarr = m_selectionGrid.GetComponentsInChildren<BoosterButton>();
			foreach (BoosterButton button in bbarr)
			{
				button.m_buttons.SetActive(false);
			}

			//EXCHANGE Spawn new dummy to exchange existing ones
			GameObject go = GameObject.Instantiate(m_selectedCollectionButton.gameObject, m_exchange.transform, true);
			go.name = "ExchangeCollection";
			m_exchangeCollectionButton = go.GetComponent<BoosterButton>();
			m_exchangeCollectionButton.SetAsCollectionButton(m_selectedCollectionButton.BoosterRef);

			//Move the exchanging button to exchange holder
			m_exchangeMoveCallback.m_case = ExchangeMoveCallback.ECase.PlayerSelectedFromCollection;
			m_exchangeMoveCallback.m_panel = this;
			m_moveExchangeCollectionButton.Start(go.transform.position, m_exchange.transform.position, 0.25f, go, m_exchangeMoveCallback);

			//Remove the original from collection
			GameObject.Destroy(m_selectedCollectionButton.gameObject);
			m_selectedCollectionButton = null;
		}

		public void OnPlayerSelectedSlotForBooster(BoosterButton selection)
		{
			m_selectedSlotButtonForExchange = selection;

			//Move current exchange collection button to this slot
            m_exchangeMoveCallback.m_case = ExchangeMoveCallback.ECase.PlayerSelectedSlot;
            m_exchangeMoveCallback.m_panel = this;
			m_moveExchangeCollectionButton.Start(m_exchangeCollectionButton.transform.position, selection.gameObject.transform.position, 0.25f, m_exchangeCollectionButton.gameObject, m_exchangeMoveCallback);

			//Create exchanging dummy to replace slot button, dropping the copy of a slot tapped before
			if (m_exchangeSlotButton != null) { GameObject.Destroy(m_exchangeSlotButton.gameObject); }
			GameObject go = GameObject.Instantiate(selection.gameObject, m_exchange.transform, true);
			go.name = "DummySlotButton";
			m_exchangeSlotButton = go.GetComponent<BoosterButton>();
			m_exchangeSlotButton.DummyParent = selection.gameObject;
			// Set as a collection button so the copy leaving the slot does not use the slot remove
			// text.
			m_exchangeSlotButton.SetAsCollectionButton(selection.BoosterRef);

			//Move dummy away to exchange holder
			m_moveExchangeSlotButton.Start(go.transform.position, m_exchange.transform.position, 0.5f, go, null);
		}

		/// <summary>
		/// Runs after the move to the slot finishes; expects both exchange buttons to exist.
		/// </summary>
		public void OnFinishExchange()
		{
			//First, in current list, replace the booster in selected player slot
			PlayerProfile.AddSelectedBoosterId(m_exchangeCollectionButton.BoosterRef.m_boosterId);
			// An empty target slot has no booster to remove.
			if (m_exchangeSlotButton.BoosterRef != null)
			{
				PlayerProfile.RemoveSelectedBoosterId(m_exchangeSlotButton.BoosterRef.m_boosterId);
			}

			m_instruction.SetActive(false);

			//Destroy exchange dummy button
			GameObject.Destroy(m_exchangeSlotButton.gameObject);


			//Stop move of exchange dummy button
			m_moveExchangeSlotButton.Cancel();

			//Replace booster in selected player slot
			m_selectedSlotButtonForExchange.SetAsSlotButton(m_exchangeCollectionButton.BoosterRef);

			//Destroy exchange booster
			GameObject.Destroy(m_exchangeCollectionButton.gameObject);
			m_exchangeCollectionButton = null;

			//Refresh content of COLLECTION grid
			RefreshCollection();

			//SELECTION show the buttons of the slot buttons again, as CancelSelection does
			foreach (BoosterButton button in m_selectionGrid.GetComponentsInChildren<BoosterButton>())
			{
				button.m_buttons.SetActive(true);
			}

			//Restore the state of the menu
			m_state = EState.browsing;
		}

		public void CancelSelection()
		{
			m_instruction.SetActive(false);

			//COLLECTION Graybuttons, faded out and inactive, fade back in
			BoosterButton[] bbarr = m_catalogueContent.GetComponentsInChildren<BoosterButton>(true);
			foreach (BoosterButton button in bbarr)
			{
				if (button != m_selectedCollectionButton)
				{
					button.ActivateIn(0.25f);
				}
			}

			//SELECTION
			bbarr = m_selectionGrid.GetComponentsInChildren<BoosterButton>();
			foreach (BoosterButton button in bbarr)
			{
				button.m_buttons.SetActive(true);
			}

			//EXCHANGE Destroy the booster waiting for a slot
			m_moveExchangeCollectionButton.Cancel();
			if (m_exchangeCollectionButton != null) { GameObject.Destroy(m_exchangeCollectionButton.gameObject); m_exchangeCollectionButton = null; }

			//Restore the state of the menu
			m_state = EState.browsing;
		}
		#endregion




		#region ExchangeMoveCallback Class
		/// <summary>
		/// Runs when a move ends; only the move to a slot does anything.
		/// </summary>
		class ExchangeMoveCallback : MoveGameObject.OnFinishCallback {
			public enum ECase
			{
				PlayerSelectedFromCollection,
				PlayerSelectedSlot
			}
			public ECase m_case;
			public BoosterMenuPanel m_panel;
			public override void Call()
			{
				switch (m_case)
				{
				case ECase.PlayerSelectedFromCollection:
					//Do nothing
					break;
				case ECase.PlayerSelectedSlot:
					//Finish exchange process
					m_panel.OnFinishExchange();
						break;
				}
			}
		}
		#endregion
	}
}
