/*
 * Holds the step until PowerupMgr reports the configured powerup type as active, checking once per
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity.LevelScript
{
    public class WaitPowerupActiveStep : BaseStep
    {
        [SerializeField]
        private Powerup.EPowerupType m_type;

        public override IEnumerator Run()
        {
            while (!MonoSingleton<PowerupMgr>.Instance.IsPowerupActive(m_type))
            {
                yield return null;
            }
        }
    }
}
