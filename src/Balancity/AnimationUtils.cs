/*
 * Mirrors an AnimationCurve in time, so it plays backwards.
 */
namespace Balancity
{
	using UnityEngine;
	
	public class AnimationUtils {

		public static AnimationCurve InvertAnimationCurve(AnimationCurve original) {
			var keys = new Keyframe[original.length];
			float maxTime = original.keys[original.length-1].time;
			for (int i=0, j=original.length; i < j; i++) {
				Keyframe _key = original.keys[j-1-i];
				// Keys at 0, 1 and 3 become keys at 0, 2 and 3, with values reversed.
				keys[i] = new Keyframe(maxTime - _key.time , _key.value);
			}
			return new AnimationCurve(keys);
		}
	}
}
