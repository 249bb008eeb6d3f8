/*
 * A block that registers itself with the MainLoop when it starts and unregisters by its level when
 * it is destroyed. Dummy instances skip both steps.
 */
using UnityEngine;

namespace Balancity
{
    public class SpecialBuilding : BaseBlock
    {
        public override BlockType GetBlockType()
        {
            return BlockType.SpecialBuilding;
        }

        protected void Start()
        {
            if (m_isDummy)
                return;

            MonoSingleton<MainLoop>.Instance.RegisterSpecialBuilding(this);

            // Placing it resets the build tool to none.
            MonoSingleton<HudBuildButtons>.Instance.SelectTool(HudBuildButtons.ToolMode.None, BlockType.Basic, 0);

            base.Start();
        }

        protected void OnDestroy()
        {
            if (m_isDummy)
                return;

            // The Unity bool check on the instance guards against MainLoop already being gone
            // during teardown.
            if(MonoSingleton<MainLoop>.Instance)
                MonoSingleton<MainLoop>.Instance.UnregisterSpecialBuilding(m_blockLevel);
            base.OnDestroy();
        }
    }
}
