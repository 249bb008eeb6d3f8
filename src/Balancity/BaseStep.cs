/*
 * Base for every level-script step that LevelConfig.RunSteps runs in turn.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public abstract class BaseStep : MonoBehaviour
		{

			public abstract IEnumerator Run();
		}

	}

}
