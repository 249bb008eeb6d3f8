/*
 * Moves a float from a start value to a target over a given time as the caller passes frame time
 * to Update, with an optional AnimationCurve reshaping the progress.
 */
using UnityEngine;

namespace Welsarex
{
	public class CurveInterpolator
	{
		public CurveInterpolator()
		{
			m_currentTime = 0;
			m_targetValue = 0;
			m_timeLenght = 0;
			m_currentTime = 0;
		}
		void Reset()
		{
			m_timeLenght = 0;
		}
		public bool Valid { get { return m_timeLenght>0; } }
		public float Value{ get { return m_currentValue;}}
		public float Start{ get { return m_startValue;}}
		public float Target{ get { return m_targetValue;}}
		public float Factor{ get { return m_currentFactor;}}
		public void Set(float start, float end, float time, AnimationCurve curve)
		{
			m_startValue = start;
			m_currentValue = start;
			m_targetValue = end;
			m_currentTime = 0;
			m_timeLenght = time;
			m_curve = curve;
		}
		public void Set(float value)
		{
			m_startValue = value;
			m_currentValue = value;
			m_targetValue = value;
			m_currentTime = 0;
			m_timeLenght =0;
			m_curve = null;
		}
		/// <summary>
		/// Starts from the current value, so retargeting mid-run causes no jump.
		/// </summary>
		public void MoveTo(float end, float time , AnimationCurve curve)
		{
			m_startValue = m_currentValue;
			m_targetValue = end;
			m_currentTime = 0;
			m_timeLenght = time;
			m_curve = curve;
		}
		public bool Update(float dt)
		{
			m_currentTime += dt;
			if (m_timeLenght > 0)
			{
				// Example: 0 to 10 over 2 s with no curve, Update(0.5) gives factor 0.25 and value
				// 2.5; a curve remaps the factor, and Factor then reports the remapped value.
				m_currentFactor = m_currentTime / m_timeLenght;
				if (m_currentFactor < 1.0f)
				{
					if (m_curve != null)
					{
						m_currentFactor = m_curve.Evaluate(m_currentFactor);
					}
					m_currentValue = m_startValue + m_currentFactor*(m_targetValue-m_startValue);
					return false;
				}
				else
				{
					// Zeroing the length ends the run: Valid turns false, and later calls snap to
					// the target and return true.
					m_timeLenght = 0;
				}
			}
			m_currentFactor = 1;
			m_currentValue = m_targetValue;
			return true;
		}
		private float m_startValue;
		private float m_currentValue;
		private float m_targetValue;
		private float m_timeLenght;
		private float m_currentTime;
		private float m_currentFactor;
		AnimationCurve m_curve;
	}
}
