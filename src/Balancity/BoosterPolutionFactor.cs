/*
 * Booster that scales the current perks' pollution factor at game start; effects compound, so two
 * 0.8 boosters leave 0.64 of the prior value.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "PolutionFactor_New", menuName = "BalancityBoosters/BoosterPolutionFactor")]
    public class BoosterPolutionFactor : BoosterBase
    {
        public float m_polutionFactor = 0.8f;

        override public void onStartGame()
        {
            MainLoop.Instance.CurrentPerks.PolutionFactor = MainLoop.Instance.CurrentPerks.PolutionFactor * m_polutionFactor;
        }
    }
}
