using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Sends the matching station's helicopter to a tapped target.
    /// </summary>
    public class ChopperManager : MonoSingleton<ChopperManager>
    {
        /// <summary>
        /// True when the tap hit a target on the mask.
        /// </summary>
        public bool CheckForChopperTargetTap(Vector3 worldPos, LayerMask mask)
        {
            int hitCount = Physics2D.OverlapPointNonAlloc(worldPos, m_results, mask.value);
            if (hitCount == 0)
            {
                return false;
            }

            for (int i = 0; i < hitCount; i++)
            {
                ChopperTarget target = m_results[i].GetComponent<ChopperTarget>();
                if (target != null)
                {
                    SendChopper(target);
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the chopper of the first station of the target's kind; with none, the advisor
        /// says which station is missing.
        /// </summary>
        private void SendChopper(ChopperTarget target)
        {
            Vector3 pos = target.transform.position;
            BasicStation station = (BasicStation)MonoSingleton<MainLoop>.Instance.FindFirstBlockByType(StationFor(target.TargetType), pos.x, pos.y, float.MaxValue);
            if (station == null)
            {
                if (MonoSingleton<Advisor>.HasInstance())
                {
                    MonoSingleton<Advisor>.Instance.ShowChopperMissingText(target.TargetType);
                }
                return;
            }
            station.CreateChopper().SendTo(target);
        }

        /// <summary>
        /// Fire stations put out fires, hospitals rescue citizens, police stations end the rest.
        /// </summary>
        private static BlockType StationFor(ChopperTarget.Type type)
        {
            switch (type)
            {
                case ChopperTarget.Type.Fire:
                    return BlockType.FireStation;
                case ChopperTarget.Type.FallenCitizen:
                    return BlockType.Hospital;
                default:
                    return BlockType.PoliceStation;
            }
        }

        private Collider2D[] m_results = new Collider2D[5];
    }
}
