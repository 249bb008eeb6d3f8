/*
 * Changes LevelConfig settings partway through a level script. Each ConfigAction field either
 * leaves its setting alone or forces it on or off. Gravity uses a separate override flag with a
 * direction. Everything is applied within one frame. Most settings are plain field writes on
 * LevelConfig, which its other users read later. Powerups and gravity go through LevelConfig's
 * property setters, so the HUD buttons and Physics2D change at once.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class LevelConfigStep : BaseStep
		{
			/// <summary>
			/// Keep leaves the current LevelConfig value as it is, Enable writes true and Disable
			/// writes false.
			/// </summary>
			public enum ConfigAction
			{
				Keep,
				Enable,
				Disable
			}

			[SerializeField]
			private ConfigAction m_treeRemoval;

			[SerializeField]
			private ConfigAction m_cameraMovement;

			[SerializeField]
			private ConfigAction m_cameraHorizontalLock;

			[SerializeField]
			private ConfigAction m_cameraVerticalLock;

			[SerializeField]
			private ConfigAction m_autoSave;

			[SerializeField]
			private ConfigAction m_powerupButtons;

			[SerializeField]
			private ConfigAction m_fires;

			[SerializeField]
			private ConfigAction m_riots;

			[SerializeField]
			private ConfigAction m_robberies;

			/// <summary>
			/// A Vector2 has no Keep state, so this flag decides whether m_gravityDirection is
			/// applied.
			/// </summary>
			[SerializeField]
			private bool m_gravityDirectionOverride;

			[SerializeField]
			private Vector2 m_gravityDirection = Vector2.down;

			public override IEnumerator Run()
			{
				if (m_treeRemoval != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_treeRemovalEnabled = m_treeRemoval == ConfigAction.Enable;
				}
				if (m_cameraMovement != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_cameraMovementEnabled = m_cameraMovement == ConfigAction.Enable;
				}
				if (m_cameraHorizontalLock != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_limitCameraHorizontally = m_cameraHorizontalLock == ConfigAction.Enable;
				}
				if (m_cameraVerticalLock != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_limitCameraVertically = m_cameraVerticalLock == ConfigAction.Enable;
				}
				if (m_autoSave != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_autoSave = m_autoSave == ConfigAction.Enable;
				}
				if (m_powerupButtons != ConfigAction.Keep)
				{
					// Goes through the property setter, so the HUD powerup buttons are shown or
					// hidden now.
					MonoSingleton<LevelConfig>.Instance.PowerupsEnabled = m_powerupButtons == ConfigAction.Enable;
				}
				if (m_fires != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_firesEnabled = m_fires == ConfigAction.Enable;
				}
				if (m_riots != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_riotsEnabled = m_riots == ConfigAction.Enable;
				}
				if (m_robberies != ConfigAction.Keep)
				{
					MonoSingleton<LevelConfig>.Instance.m_robberiesEnabled = m_robberies == ConfigAction.Enable;
				}
				if (m_gravityDirectionOverride)
				{
					// The setter also updates Physics2D gravity, e.g. Vector2.up gives (0, 10).
					MonoSingleton<LevelConfig>.Instance.GravityDirection = m_gravityDirection;
				}
				yield return null;
			}
		}

	}

}
