/*
 * Waits until this step's transform lies inside the main camera's view, checking it once per
 * frame. The main camera is looked up once when Run starts.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

namespace LevelScript
{
	internal class OnVisibleStep : BaseStep
	{
		public override IEnumerator Run()
		{
			Camera camera = Camera.main;

			while (!m_isVisible)
			{
				Vector3 screenPoint = camera.WorldToViewportPoint(transform.position);
				// A positive viewport z means the point is in front of the camera; the x and y
				// bounds exclude the edges.
				bool inZ = (screenPoint.z > 0);
				bool inX = (screenPoint.x > 0 && screenPoint.x < 1);
				bool inY;
				if (m_yNearMiddle)
				{
					// Example: with m_yDistance 0.2, y 0.65 passes and y 0.75 fails.
					inY = (System.Math.Abs(screenPoint.y - 0.5f) < m_yDistance);
				}
				else
				{
					inY = (screenPoint.y > 0 && screenPoint.y < 1);
				}
				m_isVisible = (inZ && inX && inY);
				yield return null;
			}
		}

		public bool m_yNearMiddle;
		public float m_yDistance;
		/// <summary>
		/// Never cleared, so a later Run on the same component ends without waiting.
		/// </summary>
		bool m_isVisible;
	}
}
}
