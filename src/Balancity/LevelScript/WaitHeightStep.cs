/*
 * Holds the step until MainLoop's maximum height reaches m_height, checking once per frame.
 */
using System.Collections;
using System.Collections.Generic;

namespace Balancity.LevelScript
{
    public class WaitHeightStep : BaseStep
    {
        public int m_height;

        public override IEnumerator Run()
        {
            while (MonoSingleton<MainLoop>.Instance.MaxHeight < m_height)
            {
                yield return null;
            }
        }
    }
}
