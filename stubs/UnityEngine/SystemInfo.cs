// Stand-in for the Unity engine's SystemInfo: the device's id, the same on every run on this
// machine (made from the machine's and the user's names).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
            }
        }
    }
}
