// Stand-in for the Unity engine's GameObject: a named, taggable holder of components in a
// transform hierarchy. AddComponent on an active object calls Awake then OnEnable at once;
// SetActive calls OnEnable/OnDisable down the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal bool m_isPrefab;
        Transform m_transform;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            tag = "Untagged";
            m_transform = new Transform();
            m_transform.ResetEngineState(this);
            m_components.Add(m_transform);
            if (live)
            {
                EngineLoop.OnCreated(this);
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is stored as the tag here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// Any int is stored as the layer here, while Unity rejects values outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // A prefab (an asset built by the host) gets no messages and is found by no search.
        internal bool IsPrefab
        {
            get { return m_transform.root.gameObject.m_isPrefab; }
        }

        internal bool IsLive
        {
            get { return !m_destroyed && !IsPrefab && activeInHierarchy; }
        }

        internal Transform ReplaceTransform(Transform source)
        {
            Transform t = (Transform)source.ShallowCopy();
            t.ResetEngineState(this);
            t.m_children = new List<Transform>();
            t.m_parent = null;
            m_components[m_components.IndexOf(m_transform)] = t;
            m_transform = t;
            return t;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool wasLive = IsLive;
            m_activeSelf = value;
            bool isLive = IsLive;
            if (wasLive != isLive)
            {
                EngineLoop.OnActiveChanged(this, isLive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return m_transform;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                Transform t = (Transform)Activator.CreateInstance(type);
                t.CopyFrom(m_transform);
                t.ResetEngineState(this);
                foreach (Transform child in m_transform.m_children)
                {
                    child.m_parent = t;
                }
                if (m_transform.m_parent != null)
                {
                    int idx = m_transform.m_parent.m_children.IndexOf(m_transform);
                    m_transform.m_parent.m_children[idx] = t;
                }
                m_components[m_components.IndexOf(m_transform)] = t;
                m_transform.m_destroyed = true;
                m_transform = t;
                EngineLoop.OnComponentAdded(t);
                return t;
            }
            Component c = (Component)Activator.CreateInstance(type);
            c.ResetEngineState(this);
            m_components.Add(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                Collect(child.gameObject, includeInactive, result);
            }
        }

        /// <summary>
        /// Every ancestor is searched here, inactive ones included, while Unity's
        /// GetComponentInParent without includeInactive returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            EngineLoop.SendMessage(this, methodName, value, options);
        }

        /// <summary>
        /// Only an exact match of name is tried here, while Unity treats a name containing '/' as a
        /// path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineLoop.LiveObjects(typeof(GameObject), false).Cast<GameObject>()
                .FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
    }
}
