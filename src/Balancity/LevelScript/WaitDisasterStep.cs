/*
 * Holds a level-script step until the disaster kind picked in the inspector has cleared. Run polls
 * the matching manager singleton once per frame. For fires, protesters, robberies and fallen
 * citizens it waits until their count reaches zero; for earthquakes it waits until none is active.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{

    public class WaitDisasterStep : BaseStep
    {

        [SerializeField]
        DisasterType m_type;

        private enum DisasterType
        {
            Fire,
            Riot,
            Robbery,
            Earthquake,
            FallenCitizen
        }

        public override IEnumerator Run()
        {
            switch(m_type)
            {
                case DisasterType.Fire:
                    while(MonoSingleton<FireMgr>.Instance.GetFireCount() > 0)
                    {
                        yield return null;
                    }
                    break;
                case DisasterType.Riot:
                    while(MonoSingleton<RiotManager>.Instance.GetProtesterCount()> 0)
                    {
                        yield return null;
                    }
                    break;
                case DisasterType.Robbery:
                    while (MonoSingleton<RobberyManager>.Instance.GetRobberiesCount() > 0)
                    {
                        yield return null;
                    }
                    break;
                case DisasterType.Earthquake:
                    while (MonoSingleton<EarthquakeManager>.Instance.IsEarthquakeActive())
                    {
                        yield return null;
                    }
                    break;
                case DisasterType.FallenCitizen:
                    while (MonoSingleton<FallenCitizenManager>.Instance.GetCitizensCount() > 0)
                    {
                        yield return null;
                    }
                    break;
            }
            // Runs after whichever case finished, so the step always lasts at least one extra
            // frame, even when the disaster had already cleared before Run started.
            yield return null;
        }
    }
}
