/*
 * A one-shot power-up: starting it calls MainLoop.RestoreRewind and ends it at once, and it is
 * enabled only while MainLoop.CanRewind is true.
 */
using UnityEngine;

namespace Balancity
{
    public class PwrpRewind : Powerup
    {
        // Protected:
        protected void Start()
        {
            base.Start();
        }

        public override bool IsPowerupActive()
        {
            return false;
        }

        public override bool OnUpdatePowerup(float dt)
        {
            return false;
        }

        protected override void OnStartPowerup()
        {
            var mainLoop = MonoSingleton<MainLoop>.Instance;
            mainLoop.RestoreRewind();

            // The power-up ends inside the same start call, which is why IsPowerupActive reports
            // false.
            EndPowerup();
        }

        protected override bool OnEndPowerup()
        {
            // Always returns true.
            return true;
        }

        public override EPowerupType GetPowerupType()
        {
            return EPowerupType.Rewind;
        }

        protected override bool IsEnabled()
        {
            var mainLoop = MonoSingleton<MainLoop>.Instance;
            return mainLoop.CanRewind();
        }
    }
}
