using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Balancity
{
    /// <summary>
    /// Country of the player from a geolocation web service, asked once at boot, and whether it
    /// falls under GDPR. Without an answer there is no country.
    /// </summary>
    public class GeolocationServices : MonoSingleton<GeolocationServices>
    {
        private const string WasInEUKey = "WasInEU";

        [SerializeField]
        [Tooltip("Address of the service answering {\"country\":\"<ISO code>\"}")]
        private string m_serviceUrl;

        [SerializeField]
        private int m_timeoutSeconds = 5;

        private bool m_wasInEU;
        private string m_country;

        protected override void SingletonAwake()
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            m_wasInEU = PlayerPrefs.GetInt(WasInEUKey, 0) != 0;
        }

        void Start()
        {
            if (!string.IsNullOrEmpty(m_serviceUrl))
            {
                StartCoroutine(RequestCountry());
            }
        }

        private IEnumerator RequestCountry()
        {
            using (UnityWebRequest request = UnityWebRequest.Get(m_serviceUrl))
            {
                request.timeout = m_timeoutSeconds;
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    yield break;
                }
                GeolocationData data = JsonUtility.FromJson<GeolocationData>(request.downloadHandler.text);
                m_country = data == null ? null : data.country;
                if (IsGDPRCountry)
                {
                    // Remembered for the next runs; this run still answers as it started.
                    PlayerPrefs.SetInt(WasInEUKey, 1);
                    PlayerPrefs.Save();
                }
            }
        }

        /// <summary>
        /// The player was already seen in a GDPR country in an earlier run.
        /// </summary>
        public bool WasInEU
        {
            get { return m_wasInEU; }
        }

        public bool IsGDPRCountry
        {
            get { return m_country != null && MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().IsGDPRCountry(m_country); }
        }
    }
}
