/*
 * Holds the step until PlaneManager has raised m_numberOfEvents plane events of the configured
 * kind after Run started. The counter is reset and the handler subscribed at the start, and the
 * handler is removed when the target is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Balancity.LevelScript;
using Balancity;

public class WaitForPlaneEvent : BaseStep
{
    private int m_eventsCount;

    [SerializeField] private int m_numberOfEvents;
    [SerializeField] private PlaneManager.PlaneEvent m_eventType;

    public override IEnumerator Run()
    {
        m_eventsCount = 0;
        MonoSingleton<PlaneManager>.Instance.OnPlaneEvent += OnPlaneEvent;

        while (m_eventsCount < m_numberOfEvents)
        {
            yield return null;
        }

        MonoSingleton<PlaneManager>.Instance.OnPlaneEvent -= OnPlaneEvent;

    }

    public void OnPlaneEvent(Airplane plane,PlaneManager.PlaneEvent eventType)
    {
        if (m_eventType == eventType)
        {
            m_eventsCount += 1;
        }
    }
}
