// Rules of the configuration assets that need no scene.
using Balancity;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Checks two config rules that need no scene: which approval level a rating selects, and how
    /// the booster slot price grows, reading private fields by name through Host.Build.
    /// </summary>
    public class ConfigRulesTests : GameTest
    {
        [Fact]
        public void ApprovalLevelIsTheLastWhoseThresholdTheRatingReaches()
        {
            GlobalConfig config = Host.Configs.Global();
            ApprovalRatingManager.ApprovalLevel[] levels = Host.Build.Get<ApprovalRatingManager.ApprovalLevel[]>(config, "m_approvalLevels");

            // Ratings under every threshold fall back to the first level, and 40 is expected to
            // open the second.
            Assert.Same(levels[0], config.GetApprovalLevel(-5));
            Assert.Same(levels[0], config.GetApprovalLevel(39));
            Assert.Same(levels[1], config.GetApprovalLevel(40));
            Assert.Same(levels[2], config.GetApprovalLevel(100));
        }

        [Fact]
        public void BoosterSlotCostGrowsLinearlyWithTheLevel()
        {
            StoreConfig store = Host.Build.Get<StoreConfig>(Host.Configs.Global(), "m_storeConfig");
            // Fixing the base makes the numbers exact: 500 at level 0 and 3500 at level 3 mean
            // 1000 more per level.
            store.m_boosterBaseCost = 500;

            Assert.Equal(500, store.GetUnlockBoosterCost(0));
            Assert.Equal(3500, store.GetUnlockBoosterCost(3));
        }
    }
}
