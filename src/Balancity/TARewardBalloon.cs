/*
 * Makes a balloon that, on its first tap, spawns a coin doober under the HUD doober canvas, sends
 * it from the balloon's position to the HUD coin position with the goal's reward coins, and then
 * plays the tap animation. OnFinishAnimation destroys the balloon's game object.
 */
using UnityEngine;

namespace Balancity
{
    internal class TARewardBalloon : TapActor
    {
        private GoalBase m_goalBase;
        
        [SerializeField]
        private AnimationClip m_onTapAnimation;
        [SerializeField]
        private Animation m_animationController;
        private bool m_deliveredPrize;
        
        public GoalBase GoalBase
        {
            set => m_goalBase = value;
        }

        public override void OnTap()
        {
            if (m_deliveredPrize)
                return;
            // Set before any other work so that repeat taps during the animation neither spawn
            // more coins nor restart the clip.
            m_deliveredPrize = true;
            // With no goal assigned, or zero reward coins, only the animation plays.
            if (m_goalBase != null && m_goalBase.m_rewardCoins > 0)
            {
                Vector3 position = transform.position;
                HudMenuManager hudMenuManager = (HudMenuManager) MonoSingleton<BaseMenuManager>.Instance;
                var dooberObj = Instantiate(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetUIReferences().m_dooberCoin, position,
                    Quaternion.identity, hudMenuManager.m_dooberCanvas.transform);
                if (dooberObj)
                {
                    Doober doober = dooberObj.GetComponent<Doober>();
                    if (doober != null)
                        doober.Set(position, MonoSingleton<HudInfo>.Instance.CoinUIPos, m_goalBase.m_rewardCoins);
                }
            }

            m_animationController.Play(m_onTapAnimation.name);
        }

        public void OnFinishAnimation()
        {
            Destroy(gameObject);
        }
    }
}
