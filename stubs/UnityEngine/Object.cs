// Stand-in for the Unity engine's UnityEngine.Object: the base of every engine object.
// A destroyed object equals null; Destroy takes effect at the end of the frame; Instantiate
// clones a whole hierarchy, pointing the copies' references inside it at the copies, the
// references and event listeners held in [Serializable] class fields included (those are copied,
// as the engine's serialization copies them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        static int s_nextId = 1;
        internal int m_instanceId = s_nextId++;
        internal bool m_destroyed;
        string m_name = "";

        // A component's name is its game object's, as in the engine.
        public string name
        {
            get
            {
                Component c = this as Component;
                return c != null && !ReferenceEquals(c.m_gameObject, null) ? c.m_gameObject.name : m_name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && !ReferenceEquals(c.m_gameObject, null))
                {
                    c.m_gameObject.name = value;
                }
                else
                {
                    m_name = value ?? "";
                }
            }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
            {
                return aAlive == bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.m_dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return EngineLoop.LiveObjects(type, false).Where(o => !(o is GameObject go) || go.activeInHierarchy)
                .Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, position, rotation);
        }

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_instanceId = s_nextId++;
            copy.m_destroyed = false;
            return copy;
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object asset = original.ShallowCopy();
                asset.name = original.name + "(Clone)";
                if (asset is ScriptableObject so)
                {
                    EngineLoop.RegisterAsset(so);
                }
                return asset;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneHierarchy(sourceGo, map);
            root.name = sourceGo.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
            {
                RemapFields(c, map);
            }

            Transform t = root.transform;
            if (parent != null)
            {
                t.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            EngineLoop.OnInstantiated(root);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.m_activeSelf = source.m_activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            foreach (Component c in source.m_components)
            {
                Component componentCopy;
                if (c is Transform sourceTransform)
                {
                    componentCopy = copy.ReplaceTransform(sourceTransform);
                }
                else
                {
                    componentCopy = (Component)c.ShallowCopy();
                    componentCopy.ResetEngineState(copy);
                    copy.m_components.Add(componentCopy);
                }
                map[c] = componentCopy;
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.AttachTo(copy.transform);
            }
            return copy;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] UserFields(Type type)
        {
            lock (s_fieldCache)
            {
                if (s_fieldCache.TryGetValue(type, out FieldInfo[] fields))
                {
                    return fields;
                }
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
                    {
                        continue;
                    }
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields = list.ToArray();
                s_fieldCache[type] = fields;
                return fields;
            }
        }

        static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in UserFields(c.GetType()))
            {
                if (f.IsInitOnly && !f.FieldType.IsArray && !typeof(IList).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                object value = f.GetValue(c);
                object mapped = RemapValue(value, map, 0);
                if (!ReferenceEquals(mapped, value))
                {
                    f.SetValue(c, mapped);
                }
            }
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // depth: how deep inside [Serializable] classes, at most 10 as the engine serializes.
        static object RemapValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object m) ? m : value;
            }
            if (value is Array arr && !arr.GetType().GetElementType().IsPrimitive)
            {
                Array copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(RemapValue(copy.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(RemapValue(item, map, depth));
                }
                return copy;
            }
            if (value is Events.UnityEventBase unityEvent)
            {
                Events.UnityEventBase copy = unityEvent.CloneListeners();
                copy.RetargetListeners((List<Object>)RemapValue(copy.ListenerTargets(), map, depth));
                return copy;
            }
            Type type = value?.GetType();
            if (type != null && type.IsClass && depth < 10 && type.IsDefined(typeof(SerializableAttribute), false)
                && !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal) && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = s_memberwiseClone.Invoke(value, null);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, RemapValue(f.GetValue(copy), map, depth + 1));
                    }
                }
                return copy;
            }
            return value;
        }
    }

    // Inspector attributes: no effect outside the editor.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
