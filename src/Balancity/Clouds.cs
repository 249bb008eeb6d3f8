/*
 * Spawns m_count clouds under this object and moves each one left in local space by its own speed.
 * When a cloud passes the left limit, it respawns at the right limit with a new random size, speed
 * and height.
 */
using UnityEngine;

namespace Balancity
{
    public class Clouds : MonoBehaviour
    {
        public int m_count;
        public float m_maxHeight;
        public Vector2 m_leftRightLimits;
        public Vector2 m_speedRange;
        public Vector2 m_sizeRange;
        public GameObject m_cloudPrefab;

        CloudInfo[] m_clouds;
        class CloudInfo
        {
            public GameObject m_cloud;
            public float m_speed;
        }

        void Awake()
        {
            InitClouds();
        }

        void InitClouds()
        {
            // Clouds get a speed only in ResetCloud; the 0 set below is overwritten before the
            // first frame.
            m_clouds = new CloudInfo[m_count];

            for (int i = 0; i < m_count; i++)
            {
                GameObject ins = Instantiate(m_cloudPrefab);
                if (ins == null)
                {
                    return;
                }
                
                ins.transform.parent = transform;
                

                CloudInfo info = new CloudInfo();
                info.m_cloud = ins;
                info.m_speed = 0;
                m_clouds[i] = info;

                // Initial x runs from half the left limit to the right limit: limits (-20, 20)
                // give -10 to 20.
                float randomX = UnityEngine.Random.Range(m_leftRightLimits.x / 2, m_leftRightLimits.y);
                ResetCloud(i, randomX);
            }
        }

        // Update is called once per frame
        void Update()
        {
            MoveClouds();
        }

        void MoveClouds()
        {
            for (int i = 0; i < m_count; i++)
            {
                CloudInfo cloud = m_clouds[i];
                Transform t = cloud.m_cloud.transform;
                Vector3 pos = t.localPosition;
                
                pos.x -= cloud.m_speed * Time.deltaTime;
                
                // A cloud past the left limit is reset to the right edge instead of taking the
                // moved position.
                if (pos.x < m_leftRightLimits.x)
                {
                    ResetCloud(i, m_leftRightLimits.y);
                }
                else
                {
                    t.localPosition = pos;
                }
            }
        }
        void ResetCloud(int idx, float xpos)
        {
            float newSize = UnityEngine.Random.Range(m_sizeRange.x, m_sizeRange.y);
            float newSpeed = UnityEngine.Random.Range(m_speedRange.x, m_speedRange.y);

            // Heights are spread by index with ±1 of noise: with m_maxHeight 10 and 5 clouds,
            // cloud 0 sits near 2 and cloud 4 near 10.
            float newHeight = ((m_maxHeight * (idx + 1)) /  m_count ) + UnityEngine.Random.Range(-1f, 1f);
            CloudInfo c = m_clouds[idx];
            Transform t = c.m_cloud.transform;
            t.localPosition = new Vector3(xpos, newHeight, 0);
            t.localScale = new Vector3(newSize, newSize, newSize); ;

            c.m_speed = newSpeed;
        }
    }
}
