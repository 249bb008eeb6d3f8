/*
 * Runs a pre-level booster selection screen as a small state machine. Open starts ChangeToOpen,
 * OnFinishAnimation moves on to the state stored in m_animNextState, and OnPressStart begins
 * finishing. Setting State calls the Start* method for the new value, and that method records
 * m_state itself. Selection slots are built at Start from the unlocked build-slot count and the
 * profile's selected boosters. The collection grid is built when the collection opens. On
 * finishing, boosters in the selection slots are written back to the profile, their icons fly to
 * the build button, and the screen destroys itself and closes its panel.
 */
namespace Balancity
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class StartScreen : MonoBehaviour
	{
		[Header( "Components" )]
		public GameObject m_background;
		public Image m_backgroundImage;

		[Header( "Goals Components" )]
		public GameObject m_goalsTitle;
		public GameObject[] m_goals;
		public Text[] m_goalTexts;

		[Header( "Booster Components" )]
		public GameObject m_selectedBoostersGroup;
		public GameObject m_collection;
		public GameObject m_collectionGrid;
		public GameObject m_boosterIconTemplate;
		public GameObject m_boosterSlotTemplate;

		[Header( "Booster References" )]
		public Sprite m_emptySlot;
		public Sprite m_lockedSlot;

		[Header( "Play Button" )]
		public GameObject m_playButton;

		[Header( "Animations" )]
		public Animation m_myAnimations;
		public Animator m_myAnimator;
		public AnimationClip m_clipOpen;
		public AnimationClip m_clipCloseAll;
		public AnimationClip m_clipOpenCollection;
		public AnimationClip m_clipCloseFromCollection;

		/// <summary>
		/// Only the Start* methods and ResetMenu assign this; the State setter never does.
		/// </summary>
		private EState m_state = EState.None;
		/// <summary>
		/// Countdown in unscaled seconds; a positive value means a queued state is pending.
		/// </summary>
		private float m_nextStateTimer = 0;
		private EState m_nextState;
		
		/// <summary>
		/// State to enter when the running clip reports it has finished; None makes that callback
		/// do nothing.
		/// </summary>
		private EState m_animNextState = EState.None;

		/// <summary>
		/// Indexed by selection slot position with length MaxSlots; entries past the created slots
		/// stay null.
		/// </summary>
		private BoosterIcon[] m_selectBoostersIcons;
		private BoosterSlot[] m_selectBoosterSlots;

		private BoosterSlot[] m_collectionBoosterSlots;
		private BoosterIcon[] m_collectionBoosterIcons;

		private StartScreenPanel m_ssp;

		private static GameObject s_selectedObject = null;
		public static GameObject SelectedObject
		{
			get { return s_selectedObject; }
			set
			{
				// The previously selected icon is unselected before the new value is stored, even
				// when the same object is assigned again.
				if( s_selectedObject != null )
				{
					var icon = s_selectedObject.GetComponent<BoosterIcon>();
					if( icon && icon.gameObject == s_selectedObject )
					{
						icon.UnSelect();
					}
				}
				s_selectedObject = value;
			}
		}
		
		/// <summary>
		/// Linear search over the collection cells, returning null if no cell holds bb; it needs
		/// SetupCollection to have filled the array first.
		/// </summary>
		public BoosterSlot FindCollectionSlotFor( BoosterBase bb )
		{
			foreach( var slot in m_collectionBoosterSlots )
			{
				if( slot.BoosterBase == bb )
				{
					return slot;
				}
			}

			return null;
		}

		private void Awake()
		{
		}

		private void Start()
		{
			ResetMenu();
		}

		private void Update()
		{
			if( m_nextStateTimer > 0 )
			{
				// Unscaled time lets queued transitions fire while Time.timeScale is zero.
				m_nextStateTimer -= Time.unscaledDeltaTime;
				if( m_nextStateTimer <= 0 )
				{
					State = m_nextState;
				}
			}
		}

		public EState State
		{
			get { return m_state; }
			set
			{
				// Assigning the current state does nothing, and so does assigning None, which has
				// no handler.
				if( m_state != value )
				{
					switch( value )
					{
						case EState.None:
							break;
						case EState.ChangeToOpen:
							StartChangeToOpen();
							break;
						case EState.Open:
							StartOpen();
							break;
						case EState.ChangeToOpenCollection:
							StartChangeToOpenCollection();
							break;
						case EState.OpenCollection:
							StartOpenCollection();
							break;
						case EState.ChangeToFinish:
							StartChangeToFinish();
							break;
						case EState.Finish:
							StartFinish();
							break;
					}
				}
			}
		}

		/// <summary>
		/// Holds only one pending state: a second call replaces the first and restarts the timer,
		/// and a time of zero or less never fires.
		/// </summary>
		public void QueueState( float time, EState state )
		{
			m_nextState = state;
			m_nextStateTimer = time;
		}

		public void OnSelectionSlotsCountChange()
		{
			AddSelectionSlot();
		}

		public static int MaxSlots { get { return 10; } }

		private void AddSelectionSlot()
		{
			var buildSlotsCount = MonoSingleton<ProgressionManager>.Instance.GetUnlockedBuildSlots();
			var selectedBoosters = PlayerProfile.GetSelectedBoostersList();

			// When unlocking raises the count to 4, slot 3 (the old locked extra slot) hides its
			// unlock button and a new locked slot 4 is added; at 10 no slot is added.
			m_selectBoosterSlots[buildSlotsCount-1].DisplayUnlockButton( false );

			if( buildSlotsCount < MaxSlots )
			{
				CreateSelectionSlot( buildSlotsCount, buildSlotsCount, selectedBoosters );
			}
		}

		private void CreateSelectionSlot( int i, int unlockedBuildSlotsCount, List<BoosterBase> boosterList )
		{
			var go = Instantiate( m_boosterSlotTemplate, m_boosterSlotTemplate.gameObject.transform.parent );
			go.SetActive( true );
			m_selectBoosterSlots[i] = go.GetComponent<BoosterSlot>();
			// A slot is locked when its index is at or beyond the unlocked count. It only gets an
			// icon when the profile has a selected booster at that index.
			m_selectBoosterSlots[i].SetupForSelection( this, i >= unlockedBuildSlotsCount );

			if( boosterList != null && i < boosterList.Count )
			{
				go = Instantiate( m_boosterIconTemplate, m_boosterIconTemplate.gameObject.transform.parent );
				go.SetActive( true );
				m_selectBoostersIcons[i] = go.GetComponent<BoosterIcon>();
				m_selectBoostersIcons[i].Setup( this, m_selectBoosterSlots[i], boosterList[i] );
			}
		}
		private void CreateSelectionSlots()
		{
			// Cleared because the icons it could point to are about to be destroyed.
			s_selectedObject = null;

			var selectedBoosters = PlayerProfile.GetSelectedBoostersList();

			if( m_selectBoostersIcons != null )
			{
				foreach( var icon in m_selectBoostersIcons )
				{
					Destroy( icon.gameObject );
				}
			}

			if( m_selectBoosterSlots != null )
			{
				foreach( var slot in m_selectBoosterSlots )
				{
					Destroy( slot.gameObject );
				}
			}

			m_selectBoostersIcons = new BoosterIcon[ MaxSlots ];
			m_selectBoosterSlots = new BoosterSlot[ MaxSlots ];

			var unlockedBuildSlotsCount = MonoSingleton<ProgressionManager>.Instance.GetUnlockedBuildSlots();

			// Creates every unlocked slot plus one locked slot, up to MaxSlots; with 3 unlocked,
			// slots 0 to 3 are made and slot 3 is locked.
			for( int i = 0; i < MaxSlots && i < unlockedBuildSlotsCount + 1; i++ )
			{
				CreateSelectionSlot( i, unlockedBuildSlotsCount, selectedBoosters );
			}
		}

		private void ResetMenu()
		{
			m_state = EState.None;
			s_selectedObject = null;

			CreateSelectionSlots();

			// The templates are hidden once cloning is done, and each clone is activated
			// explicitly.
			m_boosterIconTemplate.SetActive( false );
			m_boosterSlotTemplate.SetActive( false );
		}

		private void SetupCollection()
		{
			var selectedBoosters = PlayerProfile.GetSelectedBoostersList();
			var unlockedBoosters = MonoSingleton<ProgressionManager>.Instance.GetUnlockedBoosters();

			// There are always 30 cells; cells past the vault's booster list have no booster and
			// count as locked.
			const int k_gridSize = 30;
			m_collectionBoosterSlots = new BoosterSlot[ k_gridSize ];
			m_collectionBoosterIcons = new BoosterIcon[ k_gridSize ];

			var boosterSlots = BoosterVault.Instance.m_boosts;

			for( int i = 0; i < k_gridSize; i++ )
			{
				var go = Instantiate( m_boosterSlotTemplate, m_collectionGrid.transform );
				m_collectionBoosterSlots[i] = go.GetComponent<BoosterSlot>();
				go.SetActive( true );

				BoosterBase bb = i < boosterSlots.Length ? boosterSlots[i] : null;
				// A cell is locked if it has no booster, if there is no unlocked list, or if bb is
				// not in that list.
				var lockedBooster = bb == null || unlockedBoosters == null || !Array.Find( unlockedBoosters, b=> b == bb );

				m_collectionBoosterSlots[i].SetupForCollection( this, bb, lockedBooster );
				// create a collection booster icon if it is not selected, hidden while locked
				if( bb != null && !(selectedBoosters != null && selectedBoosters.Contains( bb )) )
				{
					go = Instantiate( m_boosterIconTemplate, m_boosterIconTemplate.gameObject.transform.parent );
					go.SetActive( true );
					m_collectionBoosterIcons[i] = go.GetComponent<BoosterIcon>();
					m_collectionBoosterIcons[i].Setup( this, m_collectionBoosterSlots[i], bb );
					m_collectionBoosterIcons[i].gameObject.SetActive( !lockedBooster );
				}
			}
		}

		private void StartChangeToOpen()
		{
			gameObject.SetActive( true );

			// Goals
			var goalCount = 0;
			{
				// Goal descriptions fill the text entries in order, skipping null ones, so the
				// goals shown stay packed at the front.
				for( int i = 0; i < 3; i++ )
				{
					var goalDesc = GoalsManager.Instance.GetGoalDescription( i );
					if( goalDesc != null )
					{
						m_goalTexts[goalCount].text = goalDesc;
						goalCount++;
					}
				}
			}

			// If only goal 1 has a description, text entry 0 is filled and entries 1 and 2 are
			// hidden.
			for( ; goalCount < 3; goalCount++ )
			{
				m_goals[goalCount].SetActive( false );
			}


			// Animation

			m_myAnimator.Play( m_clipOpen.name );
			m_state = EState.ChangeToOpen;
			// OnFinishAnimation turns this into Open when the clip ends.
			m_animNextState = EState.Open;
		}

		private void StartOpen()
		{
			m_state = EState.Open;
		}

		private void StartChangeToOpenCollection()
		{
			// The collection grid is built again every time this transition starts.
			SetupCollection();
			m_state = EState.ChangeToOpenCollection;
			m_myAnimator.Play( m_clipOpenCollection.name );
			m_animNextState = EState.OpenCollection;
		}

		private void StartOpenCollection()
		{
			m_state = EState.OpenCollection;
		}

		private void StartChangeToFinish()
		{
			// Only Open and OpenCollection choose a closing clip; from other states m_state is
			// left unchanged, but the booster commit below still runs.
			switch( m_state )
			{
				case EState.Open:
					m_state = EState.ChangeToFinish;
					m_myAnimator.Play( m_clipCloseAll.name );
					break;
				case EState.OpenCollection:
					// The State setter has no handler for this value; only this method sets it.
					m_state = EState.ChangeToFinishFromCollection;
					m_myAnimator.Play( m_clipCloseFromCollection.name );

					foreach( var slot in m_collectionBoosterSlots )
					{
						if( slot.Icon != null )
						{
							// Each collection icon's target is its own current position.
							slot.Icon.MoveTo( slot.Icon.transform.position, 1f, 1f, 0f, 0.25f );
						}
					}
					break;
			}
			m_animNextState = EState.Finish;

			// The profile selection is rebuilt from the icons now in the selection slots, in slot
			// order.
			PlayerProfile.ResetSelectedBoosters();

			float boostIconOffset = 0;
			// Select each booster
			foreach( var slot in m_selectBoosterSlots )
			{
				if( slot == null )
				{
					continue;
				}

				if( slot.Icon != null )
				{
					PlayerProfile.AddSelectedBoosterId( slot.Icon.BoosterBase.m_boosterId );
					// Each icon starts 0.05 s after the previous one, so the third icon's delay is
					// 0.35.
					slot.Icon.MoveTo( MonoSingleton<HudBuildButtons>.Instance.GetBuildButton().transform.position, 0.5f, 1f, 0.25f + 0.05f * boostIconOffset, 0.25f );
					boostIconOffset++;
				}

				// This runs once for every non-null slot, not once overall.
				MonoSingleton<HudBuildButtons>.Instance.ActivateCustomButtons();
			}

			// The chosen boosters take effect as the level starts.
			MainLoop.Instance.ApplySelectedBoosters();
		}

		private void StartFinish()
		{
			m_state = EState.Finish;
			// Unity defers Destroy to the end of the frame, so the Close call below still runs;
			// m_ssp comes from Open.
			Destroy( gameObject );

			m_ssp.Close();
		}

		public void Open( StartScreenPanel ssp )
		{
			// StartChangeToOpen does not read m_ssp, so assigning it afterwards is enough for
			// StartFinish.
			State = EState.ChangeToOpen;
			m_ssp = ssp;
		}
		
		public void OnPressStart()
		{
			// Start is ignored before the screen has opened and once finishing has begun; from the
			// open or collection states it starts finishing.
			switch( m_state )
			{
				case EState.None:
				case EState.ChangeToOpen:
				case EState.ChangeToFinish:
				case EState.Finish:
					break;
				default:
					State = EState.ChangeToFinish;
					break;
			}
		}

		public void OnFinishAnimation()
		{
			if( m_animNextState != EState.None )
			{
				// m_animNextState is cleared before State is set, so a repeated finish callback
				// for the same clip does nothing.
				var nextState = m_animNextState;
				m_animNextState = EState.None;
				State = nextState;
			}
		}

		public void OpenCollectionDialog()
		{
			// The collection can only be opened from the fully open state.
			if( m_state == EState.Open )
			{
				State = EState.ChangeToOpenCollection;
			}
		}

		public enum EState
		{
			None,
			ChangeToOpen,
			Open,
			ChangeToOpenCollection,
			OpenCollection,
			ChangeToFinishFromCollection,
			ChangeToFinish,
			Finish
		}
	}
}
