/*
 * Plays one clip on the actor's Animation component, looking the clip up by name. It waits for the
 * animation to stop only when m_waitForFinish is set.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		internal class PlayAnimationStep : BaseStep
		{
			[SerializeField]
			private GameObject m_actorToPlay;

			[SerializeField]
			private AnimationClip m_animationToPlay;

			[SerializeField]
			private bool m_waitForFinish;

			public override IEnumerator Run()
			{
				Animation anim = m_actorToPlay.GetComponent<Animation>();

				anim.Play(m_animationToPlay.name);

				// Without the wait flag, Run ends without yielding and the script goes on in the
				// same frame.
				while (m_waitForFinish && anim.isPlaying)
				{
					yield return null;
				}
			}
		}

	}

}
