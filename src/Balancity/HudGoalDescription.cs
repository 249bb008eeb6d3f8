using System;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
	/// <summary>
	/// This is the visualization of the goals shown at the level start,
	/// shown in the HUD.
	/// It is also a state machine that runs through the different states of the goals
	/// </summary>
	public class HudGoalDescription : MonoBehaviour 
	{
		// These enums are used internally in the code to setup the filters
		private enum EFilter
		{
			None,
			SlasticIn,
			SlasticOut
		}
		
		/// <summary>
		/// The states the widget goes through
		/// </summary>
		private enum EState
		{
			Closed,
			OpeningAtStart,
			OpenAtStart,
			Closing,
			
			OpeningForProgression,
			OpenForProgression,

			OpeningForAchieved,
			OpenForAchieved,
			ClosingToFinished,

			Finished
		}

		// These are the ui components the widget needs
		[HeaderAttribute("UI Components")]
		public Text m_descriptionText;
		public Text m_progressText;
		public Image m_check;
		public GameObject m_reward;
		public GameObject m_sucessSound;
		public GameObject m_background;
		public GameObject m_completeBackground;
		public GameObject m_openButton;
		public GameObject m_getRewardVFXPrefab;

		public Image m_openButtonImage;
		
		// These are the animations the widget uses
		[HeaderAttribute("Animations")]
		public Animation m_animation;
		public AnimationClip m_clipShowAtStart;
		public AnimationClip m_clipShowAtProgress;
		public AnimationClip m_clipHideAtStart;
		public AnimationClip m_clipHideAtProgress;
		
		public AnimationClip m_clipAchieved;
		public AnimationClip m_clipHideAchieved;
		public AnimationClip m_clipAchievedTally;
		
		public AnimationClip m_clipCompleteCheckpoint;

		public AnimationClip m_clipShowReward;
		
		// The animation filters
		[HeaderAttribute("ANimation Filters")]
		public AnimationCurve m_filterIn;
		public AnimationCurve m_filterOut;
		
		[NonSerialized]	
		private HudGoalsContainer m_goalsContainer;

		[NonSerialized]	
		private GoalBase m_goalBase;
		
		[NonSerialized]	
		private GoalBase.GoalTracker m_goalTracker;
		
		private EState m_state;
		private bool m_started = false;
		public bool Started {
			get { return m_started;}
		}
		
		public float m_showAtStartWaitTime = 3.0f;
		public float m_progressionWaitTime = 1.0f;
		public float m_achievedWaitTime = 2.0f;
		
		[HeaderAttribute("Animation Positions")]
		public float m_totallyHiddenPosition = -500.0f;
		public float m_hiddenPosition = -500.0f;
		public float m_justShowProgressPosition = -300.0f;
		public float m_showAllPosition = 0.0f;
		
		[HeaderAttribute("Animation Timers")]
		public float m_showAllTime = 1.0f;
		public float m_showProgressionTime = 0.5f;
		public float m_completeTimeDisplay = 2.0f;
		public float m_rewardWaitTime = 5.0f;
		
		private float m_moveStartPosition;
		private float m_moveActualPosition;
		private float m_moveDesiredPosition;
		private float m_moveTimeLenght = 0.0f;
		private float m_moveCurrentTime = 0.0f;
		
		private EFilter m_moveAnimationFilter = EFilter.SlasticIn;
		private EState m_moveNextState;
		
		private bool m_hasDeliveredReward = false;
		
		public void Start()
		{
		}
		
		/// <summary>
		/// Request the beginning of a movement
		/// </summary>
		/// <param name="xPos">The new desired position </param>
		/// <param name="time">The time the movement should take</param>
		/// <param name="nextState">The state to move to after the movement</param>
		/// <param name="animationFilter"></param>
		private void MoveTo(float xPos, float time, EState nextState, EFilter animationFilter)
		{
			m_moveStartPosition = m_moveActualPosition;
			m_moveDesiredPosition = xPos;
			m_moveTimeLenght = time;
			m_moveCurrentTime = 0.0f;
			m_moveNextState = nextState;
			m_moveAnimationFilter = animationFilter;
		}
		
		/// <summary>
		/// Updates the movement.
		/// </summary>
		/// <param name="dt">Dt.</param>
		private void UpdateMovement(float dt)
		{
			m_moveCurrentTime += dt;
			if(m_moveTimeLenght > 0)
			{
				// Progress fraction of the current move; reaching 1 snaps to the target and enters
				// the queued state.
				float progress = m_moveCurrentTime / m_moveTimeLenght;
				if(progress >= 1.0f)
				{
					// Zero length stops further updates until the next MoveTo, so the state change
					// happens once.
					m_moveTimeLenght = 0.0f;
					m_moveActualPosition = m_moveDesiredPosition;
					SetState(m_moveNextState);
				}
				else
				{
					if(m_moveAnimationFilter != EFilter.None)
					{
						progress = (m_moveAnimationFilter == EFilter.SlasticOut ? m_filterOut : m_filterIn).Evaluate(progress);
					}
					m_moveActualPosition = m_moveStartPosition + progress * (m_moveDesiredPosition - m_moveStartPosition);
				}
			}
		}
		
		/// <summary>
		/// Setup a specific widget instance
		/// </summary>
		/// <param name="gb">Goal behaviour of the goal</param>
		/// <param name="gt">Goal Tracker of the goal</param>
		/// <param name="hgc">The container of both</param>
		public void Setup(GoalBase gb, GoalBase.GoalTracker gt, HudGoalsContainer hgc)
		{
			m_goalBase = gb;
			m_goalTracker = gt;
			
			m_goalsContainer = hgc;
			
			// Resets position and timers so a reused widget starts hidden with no pending move.
			ChangeToClosedState();
			
			m_started = false;
			m_reward.SetActive(false);
			m_sucessSound.SetActive(false);
			
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// The state machine. Change the state of the widget
		/// </summary>
		/// <param name="state">State to go to.</param>
		private void SetState(EState state)
		{
			// Re-entering the current state is ignored, so repeated calls do not restart the move.
			if(m_state != state){
				switch(state)
            	{
					case EState.Closed:				ChangeToClosedState();				break;
					case EState.OpeningAtStart:		ChangeToOpeningAtStart();			break;
					case EState.OpenAtStart:		ChangeToOpenAtStart();				break;
					case EState.Closing:			ChangeToClosing();					break;
					case EState.OpeningForProgression:
						ChangeToOpeningForProgression();
						break;
					case EState.OpenForProgression:	ChangeToOpenForProgression();		break;
					case EState.OpeningForAchieved:	ChangeToOpeningForAchieved();		break;
					case EState.OpenForAchieved:
						ChangeToOpenForAchieved();
						break;
					case EState.ClosingToFinished:
						ChangeToClosingToFinished();
						break;
					case EState.Finished:			ChangeToFinished();					break;
				}
			}
 		}
		
		public bool HasFinished()
		{
			return m_state == EState.Finished;
		}
		
		private void ChangeToClosedState()
		{
			m_state = EState.Closed;
			m_moveDesiredPosition = m_hiddenPosition;
			m_moveStartPosition = m_hiddenPosition;
			m_moveActualPosition = m_hiddenPosition;
			
			m_moveCurrentTime = 0.0f;
			m_moveTimeLenght = 0.0f;
		}
		
		public void UpdateDescription()
		{
			
			if(m_goalTracker != null)
			{				
				m_descriptionText.text = m_goalTracker.GetGoalDescription();	
				m_progressText.text = m_goalTracker.GetProgressDescription();			
			}
		}
		
		private void ChangeToOpeningAtStart()
		{			
			// We need to wait until we get both pieces from the game
			// Once we set up, we want the state to stay in OpeningAtStart until we tell it not		
			if(m_goalTracker == null || m_goalBase == null)return;
			
 			gameObject.SetActive(true);

			m_check.gameObject.SetActive(false);
			m_reward.gameObject.SetActive(false);
			m_completeBackground.SetActive(false);

			m_descriptionText.color = Color.white;

			m_descriptionText.text = m_goalTracker.GetGoalDescription();
			m_progressText.text = m_goalTracker.GetProgressDescription();
			m_state = EState.OpeningAtStart;
			m_started = true;
			MoveTo(m_showAllPosition, m_showAllTime, EState.OpenAtStart, EFilter.SlasticIn);
		}
		
		private void ChangeToOpenAtStart()
		{
 			m_state = EState.OpenAtStart;
			// Moving to the same position serves as a timer: the banner holds for
			// m_showAtStartWaitTime, then closes.
			MoveTo(m_showAllPosition, m_showAtStartWaitTime, EState.Closing, EFilter.None);
		}

		private void ChangeToClosing()
		{
			m_state = EState.Closing;
			MoveTo(m_hiddenPosition, m_showAllTime, EState.Closed, EFilter.SlasticOut);
		}
		
		private void ChangeToOpeningForProgression()
		{
			m_progressText.text = m_goalTracker.GetProgressDescription();
			// Progress shown while the full banner is open or finishing only updates the text; the
			// banner is not pulled back to the progress position.
			switch(m_state)
			{
				case EState.OpenAtStart:
				case EState.OpeningAtStart:
				case EState.OpeningForAchieved:
				case EState.OpenForAchieved:
				case EState.ClosingToFinished:
				case EState.Finished:
					// Visually there is no need to change anything
					break;
					
				default:
					m_state = EState.OpeningForProgression;
					MoveTo(m_justShowProgressPosition, m_showProgressionTime, EState.OpenForProgression, EFilter.SlasticIn);
					break;
			}
		}
		
		private void ChangeToOpenForProgression()
		{
			switch(m_state)
			{
				case EState.OpeningForAchieved:
				case EState.OpenForAchieved:
				case EState.ClosingToFinished:
				case EState.Finished:
					// Visually there is no need to change anything
					break;
					
				default:
					m_progressText.text = m_goalTracker.GetProgressDescription();
					m_state = EState.OpenForProgression;
					MoveTo(m_justShowProgressPosition, m_progressionWaitTime, EState.Closing, EFilter.None);
					break;
			}
		}
		
		private void ChangeToOpeningForAchieved()
		{
			m_progressText.text = m_goalTracker.GetProgressDescription();
			m_state = EState.OpeningForAchieved;
			MoveTo(m_showAllPosition, m_showAllTime, EState.OpenForAchieved, EFilter.SlasticIn);
		}
		
		private void ChangeToOpenForAchieved()
		{
			m_state = EState.OpenForAchieved;
			m_animation.Play(m_clipCompleteCheckpoint.name, PlayMode.StopAll);
		}

		public bool HasDeliveredReward()
		{
			// Goals with no GoalBase count as delivered; those without rewards report false here.
			return m_goalBase ? (m_goalBase.HasRewards && m_hasDeliveredReward) : true;
		}

		public void OnClipEndShowCheckpoint()
		{
			if(m_goalBase.HasRewards)
			{				
				m_hasDeliveredReward = false;
				m_animation.Play(m_clipShowReward.name, PlayMode.StopAll);
			}else{
				// Without rewards the banner holds for m_completeTimeDisplay and then closes.
				MoveTo(m_showAllPosition, m_completeTimeDisplay, EState.ClosingToFinished, EFilter.None);
			}
		}

		public void OnClipEndShowReward()
		{
			// Without auto pickup the banner stays until the container calls RecollectReward or
			// the session ends.
			if (m_goalBase.m_autoPickup)
			{
				MoveTo(m_showAllPosition, m_rewardWaitTime, EState.ClosingToFinished, EFilter.None);
			}
		}
		
		private void ChangeToClosingToFinished()
		{
			// The flag guards against paying coins twice when this state is entered again after a
			// reset by Setup.
			if(!m_hasDeliveredReward)
			{
				DeliverRewards();
			}
			m_state = EState.ClosingToFinished;
			// A real move this time, sliding back to the hidden position before Finished.
			MoveTo(m_hiddenPosition, m_showAllTime, EState.Finished, EFilter.None);
			m_reward.SetActive(false);
		}
		
		private void ChangeToFinished()
		{
			gameObject.SetActive(false);
			m_state = EState.Finished;
			m_moveActualPosition = m_hiddenPosition;
 		}
		
		public void Update()
		{
			// update the movement in every state
			UpdateMovement(Time.deltaTime);
			
			// position the x of the object here
			var rectTransform = gameObject.GetComponent<RectTransform>();
			var anchoredPosition = rectTransform.anchoredPosition;
			anchoredPosition.x = m_moveActualPosition;
			rectTransform.anchoredPosition = anchoredPosition;
			
			// Calculate the alpha for the second text
			float maxDistance = (m_justShowProgressPosition - m_hiddenPosition);
			float objectDistance = (m_moveActualPosition - m_hiddenPosition);
			float fadeInAlpha = objectDistance / maxDistance;
			fadeInAlpha = Math.Max(0.0f, fadeInAlpha);
			fadeInAlpha = Math.Min(1.0f, fadeInAlpha);
			var c = m_progressText.color;
			// Once achieved the progress text keeps its alpha, so it does not fade out with the
			// banner.
			if(m_state != EState.OpenForAchieved && m_state != EState.ClosingToFinished && m_state != EState.Finished)
			{
				c.a = fadeInAlpha;
				m_progressText.color = c;
			}

			c = m_openButtonImage.color;
			c.a = 1.0f - fadeInAlpha;
			m_openButtonImage.color = c;

			switch(m_state)
			{
				case EState.OpenForAchieved:
				case EState.OpeningForAchieved:
				case EState.ClosingToFinished:
					// Called every frame while achieved, keeping new goals held back until two
					// seconds after the banner leaves these states.
					GoalsManager.Instance.BlockNewGoalsFor(2.0f);
					break;
			}
		}
		
		/// <summary>
		/// There was a hint that the game is over, so go to trhe 
		/// win state to show we won and avoid popups.
		/// </summary>
		public void EndOfGameSession()
		{
			switch(m_state)
			{
				case EState.OpeningForAchieved:
				case EState.OpenForAchieved:
					// Only an achieved goal still pays out; any other goal is marked delivered so
					// ending the session gives no coins.
					m_hasDeliveredReward = false;
					break;
				default:
					m_hasDeliveredReward = true;
					break;
			}
			SetState(EState.ClosingToFinished);
		}
		
		public void OnShowReward()
		{
			
		}
		
 		public void ShowProgression()
		{
			SetState(EState.OpeningForProgression);
		}
		
		public void ShowAchieved()
		{
			SetState(EState.OpeningForAchieved);
		}
		
		public void ShowGoalDescription()
		{
			switch(m_state)
			{
				case EState.OpeningAtStart:
				case EState.OpenAtStart:
				case EState.Finished:
					// Goal description not allowed after this
					break;
					
				default:
					SetState(EState.OpeningAtStart);
					break;
			}
		}

		public void OnTapOpenButton()
		{
			m_goalsContainer.OnTapOpenButton();
		}

		/// <summary>
		/// Called from container when hooking a description that it should be visible
		/// </summary>
		public void OpenFromContainer()
		{
			switch(m_state)
			{
				case EState.OpeningForAchieved:
				case EState.OpenForAchieved:
				case EState.ClosingToFinished:
				case EState.Finished:
					// We are closing, completing or so, so do not show again.
					break;
					
				default:
					SetState(EState.OpeningAtStart);
					break;
			}
		}
		
		/// <summary>
		/// Called from container when hooking this description is not the one to display
		/// but we still have to hide it.
		/// </summary>
		public void CloseFromContainer()
		{
			switch(m_state)
			{
				case EState.OpeningForAchieved:
				case EState.OpenForAchieved:
				case EState.ClosingToFinished:
				case EState.Finished:
					// We are already closing. do not do anything
					break;
					
				default:
					SetState(EState.Closing);
					break;
			}
		}
		
		private void DeliverRewards()
		{			
			Camera camera = Camera.main;
			
			if(m_goalBase != null)
			{				
				Vector3 origin = m_reward.transform.position;
				// The reward's screen-space position is converted to world space with z flattened
				// for the doober canvas.
				origin = camera.ScreenToWorldPoint(origin);
				origin.z = 0.0f;
				HudMenuManager hudMenuManager =  BaseMenuManager.Instance as HudMenuManager;
				
				// COINS
				if(m_goalBase.m_rewardCoins > 0)
				{
					var doober = Instantiate(ProgressionManager.Instance.GetGlobalConfig().GetUIReferences().m_dooberCoin, origin, Quaternion.identity, hudMenuManager.m_dooberCanvas.transform);
					if(doober)
					{
						var d = doober.GetComponent<Doober>();
						if(d != null)
						{
							d.Set(origin, HudInfo.Instance.CoinUIPos, m_goalBase.m_rewardCoins);
						}
					}
					
					// Only a coin reward sets the flag, so goals with other rewards get no VFX and
					// may be delivered again.
					m_hasDeliveredReward = true;
				}

				if (m_hasDeliveredReward)
				{
					var rewardVFX = Instantiate(m_getRewardVFXPrefab, origin, Quaternion.identity, hudMenuManager.m_dooberCanvas.transform);
					if(rewardVFX)
					{
						// The effect removes itself after three seconds.
						Destroy(rewardVFX, 3f);
					}
				}
			}
		}
	
		// Called from container to recollect the coins from a goal, that has finished in the screen before you see it
		public void RecollectReward()
		{
			SetState(EState.ClosingToFinished);
		}
	}
}
