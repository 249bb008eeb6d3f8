/*
 * Holds the step for m_waitSeconds of scaled game time, five by default.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
    public class WaitStep : BaseStep
    {
        public float m_waitSeconds = 5.0f;

        public override IEnumerator Run()
        {
            yield return new WaitForSeconds(m_waitSeconds);
        }
    }
}
