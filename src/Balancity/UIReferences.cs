/*
 * ScriptableObject asset that gathers prefab and audio clip references for HUD alerts, effects,
 * panels and UI button sounds. Most fields are public, while the in-game image message panel
 * prefab is private, serialized for the inspector and exposed read-only.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenuAttribute(fileName = "UIRefrences", menuName = "BalancityData/UIReferences")]
    public class UIReferences : ScriptableObject
    {

        #region Prefabs references
        [Header("HUD / VFX Prefabs")]
        [SerializeField] public GameObject m_alertNoPower;
        [SerializeField] public GameObject m_alertNoWork;
        [SerializeField] public GameObject m_alertNoElevator;
        [SerializeField] public GameObject m_dooberCoin;
        [SerializeField] public GameObject m_fireworksPrefab;
        [SerializeField] public GameObject m_solarPlantHeatingFx;


        [Header("Pannels")]
        [SerializeField]
        private GameObject m_inGameImageMessagePanelPrefab;
        public GameObject InGameImageMessagePanelPrefab
        {
            get { return m_inGameImageMessagePanelPrefab; }
        }
        #endregion

        #region SFX references


        //UI SFX
        [Header("UI SFX")]
        [SerializeField] public AudioClip[] m_buttonMenuSound;
        /// <summary>
        /// Each button sound is an array, so one kind of button can hold several clips.
        /// </summary>
        [SerializeField] public AudioClip[] m_buttonRetrySound;
        [SerializeField] public AudioClip[] m_buttonOptionSound;
        #endregion
    }
}
