/*
 * Tracks a float that slides linearly to a new end value over a time length. The value is computed
 * from Time.time whenever Value is read, so no per-frame update is needed.
 */
using UnityEngine;

namespace Welsarex
{
	class LiveValue
	{
		public LiveValue()
		{
			m_start     = 0;
			m_end 	    = 0;
			m_timeStart = 0;
			m_timeLenght= 0;		
		}
		public LiveValue(float startValue ,float lenght)
		{
			m_start     = startValue;
			m_end 	    = startValue;
			m_timeStart = Time.time;
			m_timeLenght= lenght;
		}

		public void SetTimeLenght(float tl)
		{
			m_timeLenght = tl;
		}
		public void Init(float startValue)
		{
			m_start     = startValue;
			m_end 	    = startValue;
			m_timeStart = Time.time;
			m_timeLenght= 0;
		}
		
		public float Value
		{
			get
			{ 
				float timePassed = Time.time-m_timeStart;
				if (timePassed >= m_timeLenght)
					return m_end;
				else
				{
					// return a value between start and end;
					float factor = timePassed / m_timeLenght;
					return m_start + factor*(m_end - m_start);
				}
			}
			// Retargets from the current interpolated value while keeping the existing length;
			// assigning the same end again does not restart the timer.
			set
			{ 
				if (m_end != value)
				{
					m_start = Value;
					m_end = value;
					m_timeStart = Time.time;
				}
			}
		}
		/// <summary>
		/// Unlike SetEnd, this always restarts, even for the same target. Example: from 0, Set(10,
		/// 2) reads 2.5 after 0.5 s.
		/// </summary>
		public void Set(float target, float lenght)
		{
			m_start     = Value;
			m_end 	    = target ;
			m_timeStart = Time.time;
			m_timeLenght= lenght;
		}
		public void SetEnd(float target, float lenght)
		{
			if (target != m_end)
			{
				m_start = Value;
				m_end 	    = target ;
				m_timeStart = Time.time;
				m_timeLenght= lenght;
			}
		}
		public bool HasFinished()
		{
			float timePassed = Time.time-m_timeStart;
			return (timePassed >= m_timeLenght);
		}
		public float GetEnd(){return m_end;}
		float m_start;
		float m_end;
		float m_timeStart;
		float m_timeLenght;
	};
}
