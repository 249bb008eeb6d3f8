/*
 * Main-menu manager that starts a level by passing that level's scene name to the loading
 * singleton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Balancity
{
	public class MainMenuManager : BaseMenuManager
	{
        public const string SceneName = "MainMenu";

        public void StartGame(string sceneName)
        {
            Loading.Instance.StartGame(sceneName, true);
        }
	}
}
