/*
 * Debug marker placed at a block's world pivot and kept under the CheatsManager; UpdateInfo moves
 * it back to that pivot.
 */
using UnityEngine;

namespace Balancity
{
    public class DebugLine : DebugInfo
    {

        public static DebugLine CreateInfo(BaseBlock parent, Color color)
        {
            GameObject ins = Instantiate(MonoSingleton<CheatsManager>.Instance.m_debugLinePrefab, parent.GetWorldPivot(), Quaternion.identity);
            ins.transform.SetParent(MonoSingleton<CheatsManager>.Instance.transform);

            // The prefab must carry a DebugLine, or the next line throws.
            DebugLine result = ins.GetComponent<DebugLine>();

            result.m_parent = parent;

            return result;
        }

        public void UpdateInfo(Vector3 targetPos)
        {
            transform.position = m_parent.GetWorldPivot();
        }

        BaseBlock m_parent;
    }

}
