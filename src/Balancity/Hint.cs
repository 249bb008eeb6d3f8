/*
 * Each time it is enabled, shows a random localized hint: an index from 0 to m_hintsCount minus 1,
 * padded to two digits, so 7 gives the term hints/hint07.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
public class Hint : MonoBehaviour {

    [SerializeField] private Text m_text = null;

	private const string HintsTermPrefix = "hints/hint";

	[SerializeField] private int m_hintsCount = 15;

	private void OnEnable() {
        System.Random rand = new System.Random();
        int hintIndex = rand.Next(m_hintsCount);
		string termName = HintsTermPrefix + hintIndex.ToString("00");
		string hintText = I2.Loc.LocalizationManager.GetTermTranslation(termName);
        m_text.text = hintText;
	}
}
}
