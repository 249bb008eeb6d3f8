/*
 * Configures which build buttons the HUD offers. One action either returns the buttons to auto
 * mode or turns auto mode off and sets them by hand. The manual actions set listed buttons or
 * change all buttons and then make the listed ones the exception. The optional destroy-button
 * handling runs after the chosen action.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class ToolButtonsStep : BaseStep
		{
			/// <summary>
			/// DefaultButtonState ignores m_toolButtons and m_highlightButtons.
			/// </summary>
			private enum ActionType
			{
				DefaultButtonState,
				AllDisabledExceptList,
				AllEnabledExceptList,
				EnableList,
				DisableList
			}

			[SerializeField]
			private ActionType m_toolButtonsAction;

			[SerializeField]
			private BlockType[] m_toolButtons;

			[SerializeField]
			private bool m_highlightButtons;

			[SerializeField]
			private bool m_enableDestroyButton;

			public override IEnumerator Run()
			{
				switch (m_toolButtonsAction)
				{
					case ActionType.DefaultButtonState:
						{
							MonoSingleton<HudBuildButtons>.Instance.SetButtonsAutoMode(true);
						}
						break;
					case ActionType.EnableList:
					case ActionType.DisableList:
						{
							MonoSingleton<HudBuildButtons>.Instance.SetButtonsAutoMode(false);
							bool enable = (m_toolButtonsAction == ActionType.EnableList);
							// Highlighting applies only when enabling; a DisableList never
							// highlights.
							bool highlight = enable && m_highlightButtons;
							foreach (BlockType toolButton in m_toolButtons)
							{
								MonoSingleton<HudBuildButtons>.Instance.EnableBlockButton(toolButton, enable, highlight);
							}
						}
						break;
					case ActionType.AllDisabledExceptList:
					case ActionType.AllEnabledExceptList:
						{
							MonoSingleton<HudBuildButtons>.Instance.SetButtonsAutoMode(false);

							// Enable/disable all buttons first
							bool enableAll = (m_toolButtonsAction == ActionType.AllEnabledExceptList);
							// Example: AllDisabledExceptList turns every button off unhighlighted,
							// then turns the listed ones on, highlighted if m_highlightButtons is
							// set; AllEnabledExceptList mirrors that, highlighting all buttons and
							// disabling the listed ones plainly.
							MonoSingleton<HudBuildButtons>.Instance.EnableAllButtons(enableAll, enableAll && m_highlightButtons);
							// Disable/re-enable specific buttons
							bool highlight = !enableAll && m_highlightButtons;
							foreach (BlockType toolButton in m_toolButtons)
							{
								MonoSingleton<HudBuildButtons>.Instance.EnableBlockButton(toolButton, !enableAll, highlight);
							}
						}
						break;
				}
				
				// Runs after the switch, so its call wins over anything the switch set on that
				// button.
				if (m_enableDestroyButton)
				{
					// Reset destroy button
					HudToolButton destroyButton = MonoSingleton<HudBuildButtons>.Instance.GetToolButton(HudBuildButtons.ToolMode.DestroyBlock, BlockType.Basic);
					destroyButton.SetEnabled(true, false);
				}

				yield return null;
			}

		}

	}

}
