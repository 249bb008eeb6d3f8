/*
 * Refreshes the top HUD every frame with population, maximum height and approval rating, each
 * shown through an animated counter, plus two progress bars. Start sets up the counters, clears
 * the height label when the level does not use it, and caches the coin transform and rating
 * manager that Update and CoinUIPos depend on.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsarex;

namespace Balancity
{

    public class HudInfo : MonoSingleton<HudInfo>
    {
        public Text m_populationText;
        public Text m_maxHeightText;

        public Text m_creditsText;
        public Text m_approvalRatingText;

        public Image m_coinImage;
        public Image m_approvalRatingImage;

        public ProgressBar m_approvalRatingBar;
        public ProgressBar m_populationBar;

        private RectTransform m_coinTransform;

        public AudioClip m_bipSound;

        DynamicText<int> m_population = new DynamicText<int>();
        DynamicText<int> m_maxHeight = new DynamicText<int>();

        DynamicText<int> m_approvalRating = new DynamicText<int>();

        private ApprovalRatingManager m_appRatingManager;

        /// <summary>
        /// World-space position of the coin image's pivot; usable only after Start has cached the
        /// transform.
        /// </summary>
        public Vector3 CoinUIPos
        {
            get
            {
                return m_coinTransform.TransformPoint(0.0f, 0.0f, 0.0f);
            }
        }

        void Start()
        {
            m_population.InitializeWithGameObject(m_populationText, "[POPU]", 0, m_bipSound, 0.5f);
            if (MonoSingleton<LevelConfig>.Instance.m_useMaxHeight)
            {
                m_maxHeight.InitializeWithGameObject(m_maxHeightText, "[MAXHEIGHT]", 0, m_bipSound, 0.5f);
            }
            else
            {
                m_maxHeightText.text = string.Empty;
            }
            m_approvalRating.InitializeWithGameObject(m_approvalRatingText, "[APPRATING]", 0, m_bipSound, 0.5f);
            m_coinTransform = m_coinImage.gameObject.GetComponent<RectTransform>();
            m_appRatingManager = MonoSingleton<ApprovalRatingManager>.Instance;
        }

        void Update()
        {
            int pop = MonoSingleton<ResidentialManager>.Instance.TotalPopulationVisual;
            float appRatingFloat = m_appRatingManager.GetRating();

            m_population.Update(pop);
            m_maxHeight.Update(MonoSingleton<MainLoop>.Instance.MaxHeight);
            // The counter shows the rating truncated toward zero, so 74.9 displays 74, while the
            // bar gets the exact value.
            m_approvalRating.Update((int)appRatingFloat);

            m_approvalRatingImage.sprite = m_appRatingManager.GetSprite();

            
            // Bar fractions: population over target, so 150 of 300 gives 0.5; the rating is on a 0
            // to 100 scale, so 75 gives 0.75.
            m_populationBar.UpdateValue((float)pop / (float)MainLoop.Instance.PopulationTarget);
            m_approvalRatingBar.UpdateValue(appRatingFloat / 100.0f);
        }
    }
}
