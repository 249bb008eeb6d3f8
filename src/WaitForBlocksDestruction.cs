/*
 * Holds the step until m_numberOfDestructions blocks of m_blockType have been unregistered from
 * MainLoop after Run started. Run resets the count, subscribes to OnBlockUnregistered for the
 * wait, and unsubscribes once the target is met.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Balancity.LevelScript;
using Balancity;

public class WaitForBlocksDestruction : BaseStep
{
    bool m_finished;

    [SerializeField] BlockType m_blockType;
    [SerializeField] int m_numberOfDestructions;

    int m_currentDestructions;

    public override IEnumerator Run()
    {
        m_currentDestructions = 0;
        MonoSingleton<MainLoop>.Instance.OnBlockUnregistered += OnBlockUnregistered;

        while (m_currentDestructions < m_numberOfDestructions)
        {
            yield return null;
        }

        Debug.Log("Finish of Waiting the Destruction Step!!!");

        MonoSingleton<MainLoop>.Instance.OnBlockUnregistered -= OnBlockUnregistered;

    }

    private void OnBlockUnregistered(BaseBlock block)
    {
        // A null block is skipped rather than counted.
        if (block != null && block.GetBlockType() == m_blockType)
        {
            m_currentDestructions += 1;
        }

    }
}
