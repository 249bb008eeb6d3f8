using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Balancity
{
    /// <summary>
    /// Something a station's helicopter deals with: a fire, a riot, a robbery or a fallen citizen.
    /// Subclasses set m_type in their own Start.
    /// </summary>
    public class ChopperTarget : MonoBehaviour
    {
        /// <summary>
        /// The names build advisor terms and hint keys; the values are stored in goal assets.
        /// </summary>
        public enum Type
        {
            Fire,
            Riot,
            Robbery,
            FallenCitizen
        }

        /// <summary>
        /// Told when a target of its type is destroyed by a helicopter.
        /// </summary>
        public interface IChopperTargetDestroyedCallBack
        {
            void OnTargetDestroyed();
            Type GetType();
        }

        protected Type m_type;

        public Type TargetType
        {
            get { return m_type; }
        }

        // Locked: finalizers unregister from their own thread.
        private static readonly List<IChopperTargetDestroyedCallBack> s_callBacks = new List<IChopperTargetDestroyedCallBack>();

        /// <summary>
        /// A new level starts with no callback: the last level's goals count nothing more.
        /// </summary>
        static ChopperTarget()
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                lock (s_callBacks)
                {
                    s_callBacks.Clear();
                }
            };
        }

        /// <summary>
        /// Called by the helicopter that reaches the target: it is ended.
        /// </summary>
        public void DestroyTarget()
        {
            OnTargetDestroyed();
        }

        public static void RegisterTargetDestroyedCallBack(IChopperTargetDestroyedCallBack callBack)
        {
            lock (s_callBacks)
            {
                s_callBacks.Add(callBack);
            }
        }

        /// <summary>
        /// Also called from finalizers; an absent entry is no error.
        /// </summary>
        public static void UnregisterTargetDestroyedCallBack(IChopperTargetDestroyedCallBack callBack)
        {
            lock (s_callBacks)
            {
                s_callBacks.Remove(callBack);
            }
        }

        /// <summary>
        /// Notifies the callbacks of this type, then destroys the target.
        /// </summary>
        protected virtual void OnTargetDestroyed()
        {
            IChopperTargetDestroyedCallBack[] callBacks;
            lock (s_callBacks)
            {
                callBacks = s_callBacks.ToArray();
            }
            foreach (IChopperTargetDestroyedCallBack callBack in callBacks)
            {
                if (callBack.GetType() == m_type)
                {
                    callBack.OnTargetDestroyed();
                }
            }
            Destroy(gameObject);
        }
    }
}
