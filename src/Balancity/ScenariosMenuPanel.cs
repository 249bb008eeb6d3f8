using System;
namespace Balancity
{
    using UnityEngine;

    /// <summary>
    /// Menu listing the configured scenarios as buttons built from a template.
    /// </summary>
    public class ScenariosMenuPanel : BaseMenuPanel
    {
        [Header("Scenarios")]
        [SerializeField] ScenarioInfo[] m_scenarios = null;
        [SerializeField] GameObject m_scenarioButtonTemplate = null;
        [SerializeField] GameObject m_scenarioButtonsGrid = null;

        private ScenarioButton[] m_scenarioButtons = null;

        /// <summary>
        /// Buttons are rebuilt on each entry so their states match current progression before the
        /// base panel opens.
        /// </summary>
        public override void OnEnterPanel()
        {
            GenerateScenarioButtons();
            base.OnEnterPanel();
        }

        public ScenarioInfo[] ScenariosInfo
        {
            get { return m_scenarios; }
        }

        private void GenerateScenarioButtons()
        {
            // Old buttons are destroyed first so repeated entries don't duplicate them.
            if (m_scenarioButtons != null)
            {
                foreach (ScenarioButton scenarioButton in m_scenarioButtons)
                {
                    Destroy(scenarioButton.gameObject);
                }
            }

            m_scenarioButtons = new ScenarioButton[m_scenarios.Length];
            int buttonIndex = 0;
            foreach (ScenarioInfo scenarioInfo in m_scenarios)
            {
                GameObject instantiatedButtonGO = Instantiate(m_scenarioButtonTemplate, m_scenarioButtonsGrid.transform); 
                if (instantiatedButtonGO == null)
                {
                    // On a failed instantiate or a missing ScenarioButton, generation stops early
                    // and the remaining array slots stay null, which the destroy loop would then
                    // hit on the next entry.
                    return;
                }

                ScenarioButton instantiatedButton = instantiatedButtonGO.GetComponent<ScenarioButton>();
                if (instantiatedButton == null)
                {
                    return;
                }

                instantiatedButton.Init(scenarioInfo);
                m_scenarioButtons[buttonIndex] = instantiatedButton;
                buttonIndex++;
            }
        }

        [Serializable]
        public class ScenarioInfo
        {
            public bool m_isAvailable;                    // Makes it possible to disable entries 
            public string m_scenarioSceneName;              // Scene name, also used for the I2 Localization term [CityName/...]
            public Sprite m_flagSprite;                   // Flag image that is shown in front of the city entry
            public Sprite m_flagSpriteDisabled;           // Flag image that is shown in front of the city entry when it is disabled
            public Sprite m_scenarioSprite;               // 2D Icon of the Scenario
            public bool m_showNew;                         // Shows the NEW symbol for this scenario until it is pressed or unlocked
        }
    }
}
