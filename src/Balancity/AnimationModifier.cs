/*
 * Applies an inspector-set speed, and optionally a wrap mode, to the attached Animation's default
 * clip once at Start, stopping quietly if any part is missing.
 */
namespace Balancity
{
	using UnityEngine;
	[RequireComponent(typeof(Animation))]
	public class AnimationModifier : MonoBehaviour
	{
		[SerializeField]
		private WrapMode m_animationWrapMode;
		[SerializeField]
		private float m_animationSpeed = 1.0f;
		private void Start()
		{
			Animation animation =  GetComponent<Animation>();
			if(animation == null)
				return;
			
			AnimationClip clip = animation.clip;
			if(clip == null)
				return;
			
			AnimationState wrapAnimationState= animation[clip.name];
			if(wrapAnimationState == null)
				return;
			
			wrapAnimationState.speed = m_animationSpeed;
			
			// Zero is WrapMode.Default, which keeps the state's own wrap mode.
			if(m_animationWrapMode != 0)
				wrapAnimationState.wrapMode = m_animationWrapMode;
		}
	}
}
