/*
 * Asks CameraController to move and zoom to a fixed position. The step ends after one frame
 * without waiting for the camera to arrive.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class CameraLookAtStep : BaseStep
		{
			[SerializeField]
			private Vector2 m_cameraTargetPos;

			[SerializeField]
			private float m_cameraTargetZoom;

			[SerializeField]
			private float m_cameraLookAtSpeed;

			public override IEnumerator Run()
			{
				MonoSingleton<CameraController>.Instance.LookAt(m_cameraTargetPos, m_cameraTargetZoom, m_cameraLookAtSpeed);
				yield return null;
			}
		}

	}

}
