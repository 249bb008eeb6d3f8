/*
 * Moves a GameObject's position linearly between two points as the caller feeds frame time to
 * Update, then invokes an optional callback once.
 */
using System.Linq;
using UnityEngine;

namespace Welsarex
{
	class MoveGameObject
	{
		public abstract class OnFinishCallback
		{
			public abstract void Call();
		};
		public MoveGameObject()
		{
			m_from = Vector3.zero;
			m_to = Vector3.zero;
			m_timeLenght = 0;
			m_time = 0;
			m_go = null;
			m_onFinish = null;
		}
		public void Start(Vector3 from, Vector3 to, float lenght, GameObject go, OnFinishCallback cb)
		{
			m_from = from;
			m_to = to;
			m_timeLenght = lenght;
			m_time = 0;
			m_go = go;
			m_onFinish = cb;
		}		
		public void Update(float dt)
		{
			if (m_timeLenght > 0)
			{
				m_time += dt;
				var factor = m_time/m_timeLenght;
				// Clamping and zeroing the length make this the last move, so the callback fires
				// once and later calls do nothing; a factor of exactly 1 takes one extra call.
				if (factor > 1)
				{
					factor = 1;
					m_timeLenght = 0;
				}  
				m_go.transform.position = m_from + (m_to-m_from)*factor;
				if (m_timeLenght == 0 && m_onFinish != null)
					m_onFinish.Call();
				
				
			}
		}
		public void Cancel()
		{
			m_timeLenght = 0;
		}
		private Vector3 m_from;
		private Vector3 m_to;
		private float m_timeLenght;
		private float m_time;
		private GameObject m_go;
		private OnFinishCallback m_onFinish;
	}
}
