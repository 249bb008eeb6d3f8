using UnityEngine;
using Balancity.Services;

namespace Balancity
{
    /// <summary>
    /// Start of the game in the Boot scene, which holds the objects that live for the whole run:
    /// starts the platform services and the splash message request, then loads the main menu.
    /// </summary>
    public class Boot : MonoBehaviour
    {
        // Bare scene name; the scene itself is at Scenes/<SceneName>.
        public const string SceneName = "Boot";

        void Start()
        {
            GameServices.Init();
            OnlineServices.Init();
            Facebook.Unity.FB.Init();
            if (PlayerProfile.AutoSignInGameServices)
            {
                GameServices.SignIn(null);
            }
            SplashProxyPanel.StartSplashImageRequest();
            MonoSingleton<Loading>.Instance.LoadMainMenu();
        }
    }
}
