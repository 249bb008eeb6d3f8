/*
 * Scrolls fog objects left in world x and wraps each one to the right border when it passes the
 * left border; fog beyond the right border is sent to the left border. The set holds the
 * inspector-assigned entries plus m_fogsToSpawn prefab instances created in Awake, each with a
 * random speed from m_speedRange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FogController : MonoBehaviour
{

    [Serializable]
    private class FogEntity
    {
        [SerializeField]
        private float m_speed;
        [SerializeField]
        private GameObject m_fogEntity;

        public FogEntity( GameObject entity, float speed)
        {
            m_speed = speed;
            m_fogEntity = entity;
        }

        public float Speed
        {
            get
            {
                return m_speed;
            }
        }

        public GameObject Fog
        {
            get
            {
                return m_fogEntity;
            }
        }
    }
    [SerializeField]
    private GameObject m_fogPrefab;

    [SerializeField]
    private Vector2 m_speedRange;

    [SerializeField]
    private Vector2 m_borderLimits;

    [SerializeField]
    private int m_fogsToSpawn;

    [SerializeField]
    private FogEntity[] m_initialFog;

    private List<FogEntity> m_activeFogs = new List<FogEntity>();

    private void Awake()
    {
        // Initial entries keep their scene positions and speeds; only spawned fog gets randomized.
        for (int i = 0, count = m_initialFog.Length; i < count; i++)
        {
            m_activeFogs.Add(m_initialFog[i]);
        }

        for (int i = 0, count = m_fogsToSpawn; i < count; i++)
        {
            // Spawned fog is parented to this object but positioned in world x; y and z copy this
            // object's position. It starts from half the left limit, or from the left limit when
            // that is above zero, so it starts inside the borders.
            GameObject spawn = Instantiate(m_fogPrefab, transform, false);

            spawn.transform.position = new Vector3(UnityEngine.Random.Range(Mathf.Max(m_borderLimits.x  /2, m_borderLimits.x), m_borderLimits.y),
                    transform.position.y, transform.position.z);

            m_activeFogs.Add(new FogEntity(spawn, UnityEngine.Random.Range(m_speedRange.x, m_speedRange.y)));
        }
    }

    private void Update()
    {
        UpdateFogs();
    }

    private void UpdateFogs()
    {
        // The count is cached, which is fine because nothing adds to the list after Awake.
        for (int i = 0, count = m_activeFogs.Count; i < count; i++)
        {
            FogEntity target = m_activeFogs[i];

            Vector3 fogPosition = target.Fog.transform.position;

            fogPosition.x -= target.Speed * Time.deltaTime;

            // Example: borders (-30, 30), fog at -29.8, speed 20, deltaTime 0.02: the new x of
            // -30.2 wraps to 30. A negative speed moves fog right and is caught by the second
            // check.
            if (fogPosition.x < m_borderLimits.x)
            {
                fogPosition.x = m_borderLimits.y;
            }
            else
            {
                if (fogPosition.x > m_borderLimits.y)//left or right limit
                {
                    fogPosition.x = m_borderLimits.x;
                }
            }
            target.Fog.transform.position = fogPosition;

            
        }
    }
}
