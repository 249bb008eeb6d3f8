/*
 * Animator state hook that, on entering its state, copies whether the milestone celebration is on
 * its last milestone into the animator and then fires a trigger.
 */
using UnityEngine;
using Balancity;

public class CheckForLastMilestone : StateMachineBehaviour {

	MilestoneCelebration m_milestoneCelebration;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{

		if(m_milestoneCelebration==null)
			m_milestoneCelebration = animator.gameObject.GetComponent<MilestoneCelebration>();

		animator.SetBool("IsLastMilestone",m_milestoneCelebration.IsTheLastMilestone);

		animator.SetTrigger("IsSet");

	}

}
