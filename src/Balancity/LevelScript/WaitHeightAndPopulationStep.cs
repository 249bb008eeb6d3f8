/*
 * Holds the step until the city's maximum height reaches m_height and the real total population
 * reaches m_population, checking both once per frame.
 */
using System.Collections;
using System.Collections.Generic;

namespace Balancity.LevelScript
{
    public class WaitHeightAndPopulationStep : BaseStep
    {
        public int m_height;
        public int m_population;

        public override IEnumerator Run()
        {
            while (MonoSingleton<MainLoop>.Instance.MaxHeight < m_height || MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal < m_population)
            {
                yield return null;
            }
        }
    }
}
