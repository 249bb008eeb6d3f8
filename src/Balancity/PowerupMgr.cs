/*
 * Runs the HUD power-up buttons and their shared stock. Each Powerup component tracks how many
 * uses it has and how much life remains. A click either starts it or, when no uses are left, asks
 * HudMenuManager to show a purchase dialog. When a run ends and OnEndPowerup reports true, one use
 * is consumed, taken from PowerupMgr's temporal stock before ProgressionManager's persisted count.
 * PowerupMgr creates a button for each unlocked prefab at Start, then ticks every button each
 * Update with unscaled time, which is zero while paused. It also offers lookups by type, saves and
 * restores running power-ups, and keeps the per-type temporal counts that UpdateValues adds to the
 * persisted count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    abstract public class Powerup : MonoBehaviour
    {
        public enum EPowerupType
        {
            /// <summary>
            /// Because None is -1, the real types number from 0: SlowDown is 0 and Heavy is 3.
            /// </summary>
            None = -1,
            SlowDown,
            Move,
            Rewind,
            Heavy
        };

        public enum EPowerupUsageType
        {
            Consumable,
            Timed,
        };

        [Header("Basic options")]
        public EPowerupUsageType m_type;
        public GameObject m_labelObject;
        public GameObject m_buttonGlow;
        public GameObject m_iconObject;

        public Unlockable m_unlockable;

        [Header("Timed powerups options")]
        public float m_totalLife;
        /// <summary>
        /// Counts down in UpdatePowerup only while the power-up is active. UpdateValues sets it
        /// back to m_totalLife whenever the stored life is zero or below.
        /// </summary>
        private float m_remainingLife;
        abstract protected void OnStartPowerup();
        abstract protected bool OnEndPowerup();

        abstract public EPowerupType GetPowerupType();
        abstract public bool OnUpdatePowerup(float dt);
        abstract public bool IsPowerupActive();

        /// <summary>
        /// The 3 only holds until Start calls UpdateValues, which replaces it with the real count.
        /// </summary>
        private int m_count = 3;
        /// <summary>
        /// Last IsEnabled result seen by UpdatePowerup. It starts as true, so the icon's alpha is
        /// first touched only when a power-up becomes disabled.
        /// </summary>
        private bool m_wasEnabled = true;

        public float RemainingLife { get { return m_remainingLife; } }
        protected void ResetRemainingLife() { m_remainingLife = m_totalLife; }

        protected void Start()
        {
            UpdateValues();
        }

        public void UpdateValues()
        {
            // The shown count is temporal plus persisted uses. For example, 2 temporal and 1
            // persisted give m_count 3 and a label of "3".
            m_count = PowerupMgr.Instance.GetTemporalPowerups(GetPowerupType()) + ProgressionManager.Instance.GetPowerupCount(GetPowerupType());
            m_remainingLife = ProgressionManager.Instance.GetPowerupRemainingLife(GetPowerupType());
            if(m_remainingLife <= 0.0f)
            {
                m_remainingLife = m_totalLife;
            }

            UpdateLabel();
        }

        void UpdateLabel()
        {
            if(m_labelObject)
            {
                UnityEngine.UI.Text text = m_labelObject.GetComponent<UnityEngine.UI.Text>();
                if(m_labelObject && text)
                {
                    // A count of zero or below shows "+", matching OnClick, which opens the
                    // purchase dialog in that case.
                    if (m_count > 0)
                        text.text = m_count.ToString();
                    else
                        text.text = "+";
                }
            }
        }

        public void OnClick()
        {
            // Clicking a running power-up stops it early through EndPowerup, so a use is still
            // consumed if OnEndPowerup returns true.
            if(IsPowerupActive())
            {
                Stop();
            }
            else
            {
                // IsEnabled only blocks starting; the purchase dialog opens whenever no uses are
                // left, even while disabled.
                if(m_count < 1)
                {
                    ((HudMenuManager)HudMenuManager.Instance).ShowPurchasePowerupDialog(GetPowerupType());
                }
                else if(IsEnabled())
                {
                    StartPowerup();
                }
            }
        }
        
        /// <summary>
        /// Used by PowerupMgr.Load to resume a saved run with its leftover life. Unlike
        /// StartPowerup, it calls OnStartPowerup directly and does not turn on m_buttonGlow.
        /// </summary>
        public void ContinuePowerup(float remainingLife)
        {
            m_remainingLife = remainingLife;
            OnStartPowerup();
        }

        public void UpdatePowerup(float dt)
        {
            if(IsPowerupActive())
            {
                // Life stops falling once it is no longer positive, so it can dip below zero by at
                // most one frame: 0.01 with dt 0.016 ends at -0.006. OnUpdatePowerup decides when
                // the run actually ends.
                if (m_remainingLife > 0.0f)
                {
                    m_remainingLife -= dt;
                }

                // When OnUpdatePowerup returns false the run ends, and the early return skips this
                // frame's enabled check.
                if(!OnUpdatePowerup(dt))
                {
                    EndPowerup();
                    return;
                }
            }
            else
            {
                UpdateDeactivated(dt);
            }

            // The icon alpha changes only on an enabled-state change: 1 when enabled, 0.25 when
            // disabled.
            bool enabled = IsEnabled();
            if(m_wasEnabled != enabled)
            {
                m_wasEnabled = enabled;
                if(m_iconObject)
                {
                    UnityEngine.UI.Image image = m_iconObject.GetComponent<UnityEngine.UI.Image>();
                    if(image)
                    {
                        Color c = image.color;
                        c.a = enabled ? 1.0f : 0.25f;
                        image.color = c;
                    }
                }
            }
        }

        public void Stop()
        {
            if(IsPowerupActive())
            {
                EndPowerup();
            }
        }

        public virtual void EndOfGameSession()
        {
            Stop();
        }

        /// <summary>
        /// The glow is set before OnStartPowerup runs, and EndPowerup clears it again.
        /// </summary>
        protected void StartPowerup()
        {
            if(m_buttonGlow)
            {
                m_buttonGlow.SetActive(true);
            }

            OnStartPowerup();
        }

        /// <summary>
        /// EndPowerup consumes a use only when the subclass confirms it. A temporal use is taken
        /// first; only a persisted use is recorded with MainLoop and Telemetry. UpdateValues then
        /// re-reads the count and life and refreshes the label. The glow is turned off either way.
        /// </summary>
        protected void EndPowerup()
        {
            if(OnEndPowerup())
            {
                if (!PowerupMgr.Instance.UseTemporalPowerup(GetPowerupType()))
                {
                    ProgressionManager.Instance.UsePowerup(GetPowerupType());
                    MainLoop.Instance.IncrementPowerupsUsed();
                    Balancity.Services.Telemetry.UsePowerup(GetPowerupType().ToString());
                }
                UpdateValues();
            }

            if (m_buttonGlow)
            {
                m_buttonGlow.SetActive(false);
            }
        }

        protected virtual bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Called on frames where the power-up is not active; the default does nothing.
        /// </summary>
        protected virtual void UpdateDeactivated(float dt)
        {

        }
    };

    internal class PowerupMgr : MonoSingleton<PowerupMgr>
    {
        /// <summary>
        /// One entry per created button, written by Save and matched by type in Load.
        /// </summary>
        public struct PowerupSaveData
        {
            public Powerup.EPowerupType m_type;
            public float m_reminingLife;
            public bool m_active;
        };

        [Header("Powerup Prefabs")]
        public GameObject[] m_powerupPrefabs;

        /// <summary>
        /// Holds the buttons in prefab order, as built by Start. Every per-type lookup below
        /// returns or acts on the first match.
        /// </summary>
        private LinkedList<Powerup> m_powerups = new LinkedList<Powerup>();

        /// <summary>
        /// Temporal uses per type, added to persisted counts in UpdateValues. Save does not write
        /// them, and ResetTemporalPowerups empties them.
        /// </summary>
        private Dictionary<Powerup.EPowerupType, int> m_temporalPowerups = new Dictionary<Powerup.EPowerupType, int>();

        public PowerupSaveData[] Save()
        {
            PowerupSaveData[] data = new PowerupSaveData[m_powerups.Count];
            int i = 0;
            foreach(var powerup in m_powerups)
            {
                data[i].m_type = powerup.GetPowerupType();
                // This holds the full duration for a power-up that is not running.
                data[i].m_reminingLife = powerup.RemainingLife;
                // Load resumes only a power-up that was running.
                data[i].m_active = powerup.IsPowerupActive();
                i++;
            }

            return data;
        }

        public void Load(PowerupSaveData[] psd)
        {
            // For each button, the first save entry of the same type decides its state; entries
            // for types with no button are ignored. A run resumes only if it was active and still
            // has life left.
            foreach(var powerup in m_powerups)
            {
                foreach(var data in psd)
                {
                    if(powerup.GetPowerupType() == data.m_type)
                    {
                        if (data.m_active && data.m_reminingLife > 0.0f)
                        {
                            powerup.ContinuePowerup(data.m_reminingLife);
                        }
                        break;
                    }
                }
            }
        }

        // Use this for initialization
        public void Start () {
            HudMenuManager hudMgr = HudMenuManager.Instance as HudMenuManager;
            GameObject container = hudMgr.m_powerupButtons;

            m_powerups.Clear();

            foreach (var powerupPrefab in m_powerupPrefabs)
            {
                Powerup powerup = powerupPrefab.GetComponent<Powerup>();

                // A prefab with no unlockable is always available; a locked one gets no button at
                // all.
                bool unlocked = powerup.m_unlockable == null || LevelConfig.Instance.IsUnlocked(powerup.m_unlockable);

                if(!unlocked)
                    continue;

                // worldPositionStays is false, so the instance keeps its prefab layout relative to
                // the HUD container.
                GameObject go = Instantiate(powerupPrefab, container.transform, false);

                if (!go)
                    continue;

                Powerup powerupNew = go.GetComponent<Powerup>();

                if (!powerupNew)
                    continue;

                m_powerups.AddLast(powerupNew);
            }

            // Hides the whole button bar when no power-up is unlocked.
            container.SetActive(m_powerups.Count > 0);
        }
	
	    // Update is called once per frame
	    public void Update () {

            // Power-up timers use unscaled time, so they ignore Time.timeScale. While paused dt is
            // 0: life stays put, but OnUpdatePowerup still runs every frame.
            float dt = MainLoop.Instance.IsPaused() ? 0.0f : Time.unscaledDeltaTime;

            foreach (var powerup in m_powerups)
            {
                powerup.UpdatePowerup(dt);
            }
        }

        public void UsePowerup(Powerup.EPowerupType type)
        {
            foreach(var powerup in m_powerups)
            {
                if(powerup.GetPowerupType() == type)
                {
                    // Only the persisted count is checked here, not temporal uses. When m_count is
                    // current this means it is at least 1, so OnClick takes its start branch.
                    if(ProgressionManager.Instance.GetPowerupCount(type) > 0 && !powerup.IsPowerupActive())
                    {
                        powerup.OnClick();
                    }
                    break;
                }
            }
        }

        public void StopAllPowerups()
        {
            foreach(var powerup in m_powerups)
            {
                powerup.Stop();
            }
        }

        public void EndOfGameSession()
        {
            foreach (var powerup in m_powerups)
            {
                powerup.EndOfGameSession();
            }
        }

        public void UpdatePowerupValues()
        {
            foreach(var powerup in m_powerups)
            {
                powerup.UpdateValues();
            }
        }

        public Powerup GetPowerup(Powerup.EPowerupType type)
        {
            foreach (var powerup in m_powerups)
            {
                if(type == powerup.GetPowerupType())
                {
                    return powerup;
                }
            }

            return null;
        }

        public void ShowSinglePowerup(Powerup.EPowerupType type)
        {
            foreach (var powerup in m_powerups)
            {
                // Deactivates every other button's GameObject; they stay in m_powerups.
                powerup.gameObject.SetActive(powerup.GetPowerupType() == type);
            }
        }

        public bool IsPowerupActive(Powerup.EPowerupType type)
        {
            foreach (var powerup in m_powerups)
            {
                if (type == powerup.GetPowerupType())
                {
                    return powerup.IsPowerupActive();
                }
            }

            return false;
        }

        public void AddTemporalPowerups(Powerup.EPowerupType type, int count)
        {
            if (!m_temporalPowerups.ContainsKey(type))
            {
                m_temporalPowerups[type] = count;
            }
            else
            {
                m_temporalPowerups[type] += count;
            }

            // Refreshes every button's count and label so the new uses show at once.
            UpdatePowerupValues();
        }

        public void ResetTemporalPowerups()
        {
            m_temporalPowerups.Clear();
            UpdatePowerupValues();
        }

        public bool UseTemporalPowerup(Powerup.EPowerupType type)
        {
            // Returning false makes EndPowerup fall back to the persisted count.
            if(GetTemporalPowerups(type) == 0)
            {
                return false;
            }

            m_temporalPowerups[type] -= 1;
            return true;
        }

        public int GetTemporalPowerups(Powerup.EPowerupType type)
        {
            if (!m_temporalPowerups.ContainsKey(type))
            {
                return 0;
            }

            return m_temporalPowerups[type];
        }
    };
}
