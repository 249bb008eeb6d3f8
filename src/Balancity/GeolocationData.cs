/*
 * Serializable container whose single public country string Unity serialization can read and
 * write.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

namespace Balancity
{
    [System.Serializable]
    public class GeolocationData
    {
        public string country;
    }
}
