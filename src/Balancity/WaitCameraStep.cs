using System.Collections;
using UnityEngine;

namespace Balancity
{

namespace LevelScript
{

	/// <summary>
	/// Waits until the main camera has moved at least m_moveThreshold or changed its orthographic
	/// size by at least m_zoomThreshold since the step began. It always waits at least one frame.
	/// </summary>
	public class WaitCameraStep : BaseStep
	{

		public float m_moveThreshold = 1f;
		public float m_zoomThreshold = 1f;

		/// <summary>
		/// Shared by every instance and readable through Ready; each Run resets it to false at its
		/// start.
		/// </summary>
		private static bool sReady = false;

		public static bool Ready
		{
			get
			{
				return sReady;
			}
		}

		public override IEnumerator Run()
		{
			Camera cam = Camera.main;
			Vector3 originalPos = cam.transform.position;
			float originalZoom = cam.orthographicSize;

			sReady = false;
			do
			{
				yield return null;
				Vector3 newPos = cam.transform.position;
				float newZoom = cam.orthographicSize;

				// Example: with both thresholds at 1, a 0.6 pan and 0.5 zoom change keep waiting,
				// but a 1.2 pan ends the step.
				if ((newPos - originalPos).magnitude >= m_moveThreshold)
				{
					sReady = true;
				}
				else if (Mathf.Abs(newZoom - originalZoom) >= m_zoomThreshold)
				{
					sReady = true;
				}
			} while (!sReady);			
		}
	}

}
}
