/*
 * Holds the step until ResidentialManager's real total population reaches m_population, checking
 * once per frame. A target of zero or less ends the step at once.
 */
using System.Collections;
using System.Collections.Generic;

namespace Balancity.LevelScript
{
    public class WaitPopulationStep : BaseStep
    {
        public int m_population;

        public override IEnumerator Run()
        {
            while (MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal< m_population)
            {
                yield return null;
            }
        }
    }
}
