/*
 * Plays a click sound on each press: Start finds the required Button and forwards every click to
 * BaseMenuManager with this button's type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
[RequireComponent(typeof(Button))]
public class ButtonListener : MonoBehaviour {

	[SerializeField] public eButtonType m_type;

	private Button m_btn = null;
	private void Start() {
		m_btn = GetComponent<Button>();
		m_btn.onClick.AddListener(PlaySound);
	}

	private void PlaySound() {
		BaseMenuManager.Instance.PlayButtonSound(m_type);
	}
}
}
