/*
 * Runs the milestone-reached panel. On entry it pauses goal updates, builds a row of milestone
 * icons once from the level's milestone setup, and fills the height and population texts with the
 * previous milestone's limits. The other public methods carry the sequence on:
 * UpdateNewMilestoneImage reveals the reached icon, StartNewHeightTargetChange rolls both numbers
 * up to the new milestone's values, and Finish plays a close clip and fades the menu HUD back in
 * before OnEndFinishCloseAnimation closes the panel. Any touch or click skips ahead, fading the
 * HUD out and jumping the texts to their final values, and exit releases the goal and height-ruler
 * blocks.
 */
using UnityEngine;
using Balancity.Services;
using UnityEngine.UI;
using System;
using Welsarex;
using System.Collections;

namespace Balancity
{
    public class MilestoneCelebration : BaseMenuPanel
    {
        [SerializeField] Text m_textNewHeightLimit = null;
        [SerializeField] Text m_textNextTarget = null;        
        [SerializeField] UnityEngine.UI.Image m_imageNewMilestone= null;
        [SerializeField] UnityEngine.UI.Image m_imageLockedMilestone= null;

        [SerializeField] float m_textRollTime = 1;



        /// <summary>
        /// Read once on the first entry and kept afterwards, like the image row built from it.
        /// </summary>
        MilestoneSetup.MilestoneConfig[] m_milestones;
        /// <summary>
        /// Both indices work as config and image indices. Example: CurrentMilestone 3 gives old 2,
        /// so images 0 and 1 show unlocked, image 2 is the one being revealed, and the texts roll
        /// from config 2 to config 3.
        /// </summary>
        int m_newMilestone;
        int m_oldMilestone;
        /// <summary>
        /// Also the number of images and the threshold for IsTheLastMilestone. Example: 5 configs
        /// give 4 images, and CurrentMilestone 4 counts as the last milestone.
        /// </summary>
        int m_milestoneCount;
        UnityEngine.UI.Image[] m_milestoneImages;

        /// <summary>
        /// Captured in Awake before UpdateImages starts renaming image objects, then given to
        /// whichever image marks the current milestone.
        /// </summary>
        string m_unlockedImageName;

        /// <summary>
        /// Set by the first skip so that later touches do nothing; OnEnterPanel clears it for the
        /// next showing.
        /// </summary>
        bool m_isSkiped = false;

        /// <summary>
        /// Cleared by the roll's own callback when it ends, or by SkipAnimation when it stops the
        /// roll, so a finished roll is never stopped again.
        /// </summary>
        Coroutine m_updateNewHeightTextCoroutine;
        Coroutine m_updateNewTargetTextCoroutine;

        [Header("New stuff")]
        public Image m_currentMilestoneIcon;

        [Header("Animations")]
        public Animation m_animations;
        public Animator m_myAnimator;
        public AnimationClip m_openAnimation;
        public AnimationClip m_idleAnimation;
        public AnimationClip m_closeAnimation;
        public AnimationClip m_closeAnimationLastMS;



        public bool IsTheLastMilestone
        { 
            get { return m_milestoneCount <= m_newMilestone; } 
        }

        private void Awake()
        {
            // Read here because UpdateImages later overwrites object names, and the template
            // itself may be renamed "unlocked" or "locked".
            m_unlockedImageName = m_imageNewMilestone.name;

            m_myAnimator = GetComponent<Animator>();
        }
     
        public void HideHud()
        {
            CanvasGroup cg = BaseMenuManager.Instance.GetComponent<CanvasGroup>();
            if (cg != null)
            {
                StartCoroutine(HideHudRoutine(cg));
            }
        }

        /// <summary>
        /// Lowers alpha by twice the unscaled frame time, so a fade from 1 takes about half a
        /// second and still runs at a time scale of zero; the last assignment clamps the undershoot
        /// to exactly 0.
        /// </summary>
        public IEnumerator HideHudRoutine(CanvasGroup cg)
        {
            do
            {
                cg.alpha -= Time.unscaledDeltaTime * 2f;
                yield return null;
            } while (cg.alpha > 0);
            cg.alpha = 0;
        }

        public void Finish()
        {
            // The last milestone has its own close clip.
            if (IsTheLastMilestone)
                m_myAnimator.Play(m_closeAnimationLastMS.name);
            else
                m_myAnimator.Play(m_closeAnimation.name);


            CanvasGroup cg = BaseMenuManager.Instance.GetComponent<CanvasGroup>();
            if (cg != null)
            {
                StartCoroutine(FinishRoutine(cg));
            }
        }

        /// <summary>
        /// Mirror of HideHudRoutine: it raises the HUD alpha at the same rate and clamps it to
        /// exactly 1.
        /// </summary>
        public IEnumerator FinishRoutine(CanvasGroup cg)
        {
            do
            {
                cg.alpha += Time.unscaledDeltaTime * 2f;
                yield return null;
            } while (cg.alpha < 1);
            cg.alpha = 1;
        }

        /// <summary>
        /// Forces the HUD fully visible even if FinishRoutine has not reached 1 yet, and hides this
        /// panel's own group before closing it.
        /// </summary>
        public void OnEndFinishCloseAnimation()
        {
           

            CanvasGroup cg = BaseMenuManager.Instance.GetComponent<CanvasGroup>();
            if (cg != null)
                cg.alpha = 1f;

            cg = GetComponent<CanvasGroup>();
            if (cg)
                cg.alpha = 0f;

            ClosePanel();
        }

        public override void OnEnterPanel()
        {
            // Resets the skip guard and pauses goal updates while the panel is shown; OnExitPanel
            // lifts the block.
            m_isSkiped = false;
            GoalsManager.Instance.BlockUpdates();

            CanvasGroup cg = GetComponent<CanvasGroup>();
            if (cg)
                cg.alpha = 1f;

            // The row is built only on the first entry, when m_oldMilestone still holds its
            // default 0, so CreateImages places the new-milestone template at index 0. Later
            // entries only refresh sprites and names.
            if (m_milestoneImages == null)
            {
                m_milestones = LevelConfig.Instance.m_milestoneSetup.m_milestones;
                m_milestoneCount = m_milestones.Length - 1; // only removing 1 becasue first milestone is the default one
                CreateImages();
            }

            // Must be set before UpdateImages and the text setup, because both index by
            // m_oldMilestone.
            m_newMilestone = MainLoop.Instance.CurrentMilestone;
            m_oldMilestone = m_newMilestone - 1;

            UpdateImages();

            base.OnEnterPanel();

            OnlineServices.PostStats();

            
            // The texts start at the previous milestone's limits; StartNewHeightTargetChange or
            // SkipAnimation later moves them to the new milestone's.
            m_textNewHeightLimit.text = DynamicText<int>.FormatValue(m_milestones[m_oldMilestone].m_maxHeight, DynamicTextFormat.CommaSeparated);
            m_textNextTarget.text = DynamicText<int>.FormatValue(m_milestones[m_oldMilestone].m_maxPopulation, DynamicTextFormat.CommaSeparated);
        }        

        public override void OnExitPanel()
        {
            base.OnExitPanel();
            MainLoop.Instance.UnblockHeightRuler();
            GoalsManager.Instance.UnblockUpdates();
        }

        /// <summary>
        /// Puts the new-milestone template at index m_oldMilestone and the locked template at the
        /// first other index, then fills the remaining slots with clones of the locked template
        /// under the same parent. SetSiblingIndex(i) keeps the hierarchy order the same as the
        /// milestone order.
        /// </summary>
        void CreateImages()
        {
            m_milestoneImages = new UnityEngine.UI.Image[m_milestoneCount];
            bool lockedTemplateUsed = false;
            for (int i = 0; i < m_milestoneCount; i++)
            {
                if (i == m_oldMilestone)
                {
                    m_milestoneImages[i] = m_imageNewMilestone;
                }
                else if (lockedTemplateUsed == false)
                {
                    m_milestoneImages[i] = m_imageLockedMilestone;
                    lockedTemplateUsed = true;
                }
                else
                {
                    GameObject lockedImageInstance = GameObject.Instantiate(m_imageLockedMilestone.gameObject, m_imageLockedMilestone.transform.parent);
                    if (lockedImageInstance == null)
                        return;

                    m_milestoneImages[i] = lockedImageInstance.GetComponent<UnityEngine.UI.Image>();
                }

                m_milestoneImages[i].gameObject.transform.SetSiblingIndex(i);
            }
        }

        void UpdateImages()
        {
            for (int i = 0; i < m_milestoneCount; i++)
            {
                Image img = m_milestoneImages[i];
                GameObject obj = img.gameObject;

                // The current index shows its locked icon under the template name until
                // UpdateNewMilestoneImage swaps in the unlocked sprite.
                if (i < m_oldMilestone)
                {
                    img.sprite = m_milestones[i].m_unlockedMilestoneIcon;
                    obj.name = "unlocked";
                }
                else if (i == m_oldMilestone)
                {
                    img.sprite = m_milestones[i].m_lockedMilestoneIcon;
                    obj.name = m_unlockedImageName;
                }
                else
                {
                    img.sprite = m_milestones[i].m_lockedMilestoneIcon;
                    obj.name = "locked";
                }

            }

            // The large icon already shows the celebrated milestone in its unlocked form.
            m_currentMilestoneIcon.sprite = m_milestones[m_oldMilestone].m_unlockedMilestoneIcon;
        }

        /// <summary>
        /// Replaces the locked sprite that UpdateImages left on the reached milestone's image.
        /// </summary>
        public void UpdateNewMilestoneImage()
        {
            m_milestoneImages[m_oldMilestone].sprite = m_milestones[m_oldMilestone].m_unlockedMilestoneIcon;
        }


        /// <summary>
        /// Rolls both texts together from the old milestone's values to the new one's over
        /// m_textRollTime seconds.
        /// </summary>
        public void StartNewHeightTargetChange()
        {
            int startingHeight = m_milestones[m_oldMilestone].m_maxHeight;
            int endingHeight = m_milestones[m_newMilestone].m_maxHeight;

            int startingTarget = m_milestones[m_oldMilestone].m_maxPopulation;
            int endingTarget = m_milestones[m_newMilestone].m_maxPopulation;

            m_updateNewHeightTextCoroutine = StartCoroutine(UpdateDynamicTextCoroutine
            (
                m_textNewHeightLimit,
                startingHeight,
                endingHeight,
                m_textNextTarget,
                startingTarget,
                endingTarget,

                m_textRollTime,
                DynamicTextFormat.CommaSeparated,
                () => m_updateNewHeightTextCoroutine = null
            ));
        }


        public static IEnumerator UpdateDynamicTextCoroutine(
            Text text,
            int startValue,
            int targetValue, 
            Text text2,
            int startValue2,
            int targetValue2, 

            float duration, 
            DynamicTextFormat formatType,
            Action callBack)
        {
            float startTime = Time.unscaledTime;
            float endTime = Time.unscaledTime + duration;


            do
            {
                // Linear on unscaled time, truncated to int. Example: 1,000 to 3,000 over 1 s
                // shows 1,500 at 0.25 s. The loop exits on the first frame at or past endTime, and
                // the values it showed were computed earlier, so the lines after the loop set the
                // exact targets before the callback runs.
                var value = startValue + (int)((targetValue - startValue) * ((Time.unscaledTime - startTime) / duration));
                var value2 = startValue2 + (int)((targetValue2 - startValue2) * ((Time.unscaledTime - startTime) / duration));

                text.text = DynamicText<int>.FormatValue(value, formatType);
                text2.text = DynamicText<int>.FormatValue(value2, formatType);
                yield return null;
            }
            while (Time.unscaledTime < endTime);

            text.text = DynamicText<int>.FormatValue(targetValue, formatType);
            text2.text = DynamicText<int>.FormatValue(targetValue2, formatType);

            callBack();
        }
        public void Share()
        {
            MonoSingleton<ScenarioBasics>.Instance.SharePicture();
        }

        /// <summary>
        /// Works once per showing: it fades the HUD out, sends the Skip trigger to the Animator,
        /// stops any roll and sets the texts straight to the new milestone's values.
        /// </summary>
        public void SkipAnimation()
        {
            if (m_isSkiped)
                return;

            m_isSkiped = true;
            HideHud();
            m_myAnimator.SetTrigger("Skip");
           

            // A stopped coroutine never reaches its callback, so the handle is cleared here.
            if (m_updateNewHeightTextCoroutine != null)
            {
                StopCoroutine(m_updateNewHeightTextCoroutine);
                m_updateNewHeightTextCoroutine = null;
            }
            if (m_updateNewTargetTextCoroutine != null)
            {
                StopCoroutine(m_updateNewTargetTextCoroutine);
                m_updateNewTargetTextCoroutine = null;
            }

            int finalValue = m_milestones[m_newMilestone].m_maxPopulation;
            int finalHeightValue = m_milestones[m_newMilestone].m_maxHeight;

            m_textNextTarget.text = DynamicText<int>.FormatValue(finalValue, DynamicTextFormat.CommaSeparated);
            m_textNewHeightLimit.text = DynamicText<int>.FormatValue(finalHeightValue, DynamicTextFormat.CommaSeparated);
        }


        private void Update()
        {
            // Any active touch or a left-click press counts as a skip; the m_isSkiped guard turns
            // repeats into no-ops.
            if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
                SkipAnimation();
        }
    }
}
