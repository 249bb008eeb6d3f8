using UnityEngine;
using UnityEngine.EventSystems;

namespace Balancity
{
	public class HudBuildToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public HudBuildButtons m_hudBuildButtons;
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			// Only reacts when this object itself is the raycast hit, so entering a child graphic
			// does not count as entering the toggle.
			if (eventData.pointerCurrentRaycast.gameObject == gameObject && m_hudBuildButtons != null)
			{
				m_hudBuildButtons.OnPointerEnterBuildToggleButton();
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// pointerEnter is the object the pointer was last over; the exit is forwarded only
			// when that is this toggle or one of its child graphics.
			if (eventData.pointerEnter != null && eventData.pointerEnter.transform.IsChildOf(transform) && m_hudBuildButtons != null)
			{
				m_hudBuildButtons.OnPointerExitBuildToggleButton();
			}
		}
	}
}
