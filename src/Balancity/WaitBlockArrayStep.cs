/*
 * Waits until every listed block type has gained m_blocksCount blocks at m_waitForBlockLevel since
 * the step began, polling MainLoop once per frame.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{

namespace LevelScript
{

		public class WaitBlockArrayStep : BaseStep
		{
			public BlockType[] m_waitForBlockType;
			public int m_waitForBlockLevel;
			public int m_blocksCount;
			public override IEnumerator Run()
			{
				int[] blockCountAtStart = new int[m_waitForBlockType.Length];
				int[] blockCountTarget = new int[m_waitForBlockType.Length];

				for (int i = 0; i < m_waitForBlockType.Length; ++i)
				{
					blockCountAtStart[i] = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType[i], m_waitForBlockLevel);
					// Example: a type with 3 blocks and m_blocksCount 2 gets a target of 5.
					blockCountTarget[i] = blockCountAtStart[i] + m_blocksCount;
				}


				int blockCount = 0;
				int blocksReady = 0;

				while (true)
				{	
					for (int i = 0; i < m_waitForBlockType.Length; ++i)
					{						
						blockCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType[i], m_waitForBlockLevel);

						if (blockCount >= blockCountTarget[i])
						{
							blocksReady++;
							// Moves the target out of reach so a type already counted is not
							// counted again.
							blockCountTarget[i] = int.MaxValue;
						}
					}

					// An empty type array passes at once, before any frame is yielded.
					if(blocksReady >= m_waitForBlockType.Length){
						break;
					}

					yield return null;
				}
			}
		}
	}
}
