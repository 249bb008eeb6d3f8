/*
 * Holds a level-script step, checking once per frame, until MainLoop reports that every residence
 * has work.
 */
using System.Collections;
using System.Collections.Generic;

namespace Balancity.LevelScript
{

    public class WaitForFullJobsStep : BaseStep
    {
        public override IEnumerator Run()
        {
            while (!MonoSingleton<MainLoop>.Instance.AllResidencesHaveWork())
            {
                yield return null;
            }

            yield break;
        }
    }
}
