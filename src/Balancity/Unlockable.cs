/*
 * ScriptableObject asset holding a sprite and a name term, both serialized privately for the
 * inspector and exposed through read-only properties.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Unlockable", menuName = "BalancityData/Unlockable")]
    public class Unlockable : ScriptableObject
    {
        [SerializeField] private Sprite m_unlockedSprite;
        [SerializeField] private string m_nameTerm;

        public Sprite UnlockedSprite { get { return m_unlockedSprite; } }
        public string NameTerm { get { return m_nameTerm; } }
    }
}
