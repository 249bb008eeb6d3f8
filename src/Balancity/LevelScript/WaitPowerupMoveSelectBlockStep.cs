/*
 * Holds the step until the Move powerup, fetched from PowerupMgr once at the start, reports that a
 * block is selected, checking each frame.
 */
using System.Collections;
using System.Collections.Generic;

namespace Balancity.LevelScript
{

    public class WaitPowerupMoveSelectBlockStep : BaseStep
    {
        public override IEnumerator Run()
        {
            PwrpMove move = MonoSingleton<PowerupMgr>.Instance.GetPowerup(Powerup.EPowerupType.Move) as PwrpMove;

            while(!move.IsBlockSelected())
            {
                yield return null;
            }
        }
    }
}
