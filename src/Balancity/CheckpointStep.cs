/*
 * Saves a rewind snapshot; RunSteps also counts this exact type to number checkpoints.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class CheckpointStep : BaseStep
		{
			public override IEnumerator Run()
			{
				MonoSingleton<MainLoop>.Instance.SaveRewindSnapshot();
				yield return null;
			}
		}

	}

}
