/*
 * Captures a picture of the city and shares it through Android. OnEnterPanel sizes a texture from
 * the screenshot rectangle and fits the RawImage preview to the picture's aspect ratio. It then
 * logs telemetry and asks ScenarioBasics to capture into that texture, passing the save path.
 * Share closes the panel, builds a localized title and message for either a free-build level or a
 * challenge, and passes them to ShareImage. ShareImage sends an ACTION_SEND intent through a
 * chooser and attaches the file from GetPicturePath when it exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    using Services;
    using I2.Loc;

    public class SharePicturePanel : BaseMenuPanel
    {
        [SerializeField] private RawImage m_picture = null;

        /// <summary>
        /// Prefix for challenge localization terms, combined with the scenario name in Share.
        /// </summary>
        public static string ChallengeTermPrefix = "Challenges/";

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

            Rect rect = ScenarioBasics.Instance.GetScreenshotRect();

            int textureHeight = 1024;
            float aspect = rect.width / rect.height;
            // Example: a 1920x1080 rectangle gives an aspect of about 1.778, so textureWidth =
            // (int)(1024 / 1.778) = 576.
            int textureWidth = (int)(textureHeight / aspect);

            int maxDimension = 2048;
            // The clamp applies only when the aspect is below 0.5. Example: 400x1000 gives an
            // aspect of 0.4 and a width of 2560, so the scale is 0.8, the width becomes 2048 and
            // the height (int)(1024 * 0.8) = 819.
            if (textureWidth > maxDimension)
            {
                float scale = maxDimension / (float)textureWidth;
                textureWidth = maxDimension;
                textureHeight = (int)(textureHeight * scale);
            }

            Texture2D texture = new Texture2D(textureHeight, textureWidth, TextureFormat.ARGB32, false);
            m_picture.texture = texture;

            var size = m_picture.rectTransform.sizeDelta;
            // A picture wider than the display area fills its width, a taller one its height.
            if (aspect > size.x / size.y)
            {
                // Example: an 800x600 display area (1.333) with an aspect of 1.778 becomes
                // 800x450.
                m_picture.rectTransform.sizeDelta = new Vector2(size.x, size.x / aspect);
            }
            else
            {
                m_picture.rectTransform.sizeDelta = new Vector2(size.y * aspect, size.y);
            }

            Telemetry.TakePictureEvent();

            // The capture uses the same path that Share later attaches, so sharing works on the
            // picture taken when the panel opened.
            ScenarioBasics.Instance.TakeScreenshot(texture, rect, GetPicturePath());
        }

        public void Share()
        {
            ClosePanel();

            Telemetry.SharePictureEvent();

            string communityName = LevelConfig.Instance.ScenarioName;
            string text = string.Empty;

            // Free-build messages fill [CITYNAME], [MAXHEIGHT] and [POPUL]; challenge messages
            // fill only [CITYNAME], using the challenge term for the name.
            if(LevelConfig.Instance.IsFreeBuildLevel)
            {
                text = I2.Loc.LocalizationManager.GetTermTranslation("screenshot/message");
                string cityNameReplaced = I2.Loc.LocalizationManager.GetTermTranslation("CityName/" + communityName);

                text = text.Replace("[CITYNAME]", cityNameReplaced);
                text = text.Replace("[MAXHEIGHT]", MainLoop.Instance.MaxHeight.ToString());
                text = text.Replace("[POPUL]", ResidentialManager.Instance.TotalPopulationReal.ToString());
            }
            else
            {
                text = I2.Loc.LocalizationManager.GetTermTranslation("screenshot/messageChallenge");
                string cityNameReplaced = I2.Loc.LocalizationManager.GetTermTranslation(ChallengeTermPrefix + communityName);

                text = text.Replace("[CITYNAME]", cityNameReplaced);
            }

            string title = I2.Loc.LocalizationManager.GetTermTranslation("screenshot/title");

            ShareImage(GetPicturePath(), title, text);
        }

        void ShareImage(string imageFileName, string title, string message)
        {
            // Create an Android Intent, set the action to Send, the mime type to image and add the message text and image
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("setType", "image/*");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), title);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TITLE"), title);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);

            // Use the Android API to get a file URI for the image on the filesystem
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", imageFileName);
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromFile", fileObject);
            // When the file is missing, the intent is still sent with its text but without
            // EXTRA_STREAM.
            bool fileExists = fileObject.Call<bool>("exists");

            // Add the image URI so the image can be shared
            if (fileExists)
            {
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            }

            // Wrap Intent in Chooser and start the activity
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // The chooser lets the user pick the receiving app; "Share Via" is its literal,
            // unlocalized title.
            AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share Via");
            currentActivity.Call("startActivity", chooser);
        }

        string GetPicturePath()
        {
            // The file name is fixed, so each capture overwrites the previous picture.
            return Application.persistentDataPath + "/building_picture.jpg";
        }
    }
}
