// Stand-in for the Unity engine's JsonUtility, read with System.Text.Json. As the engine's: an
// object's public fields and [SerializeField] private fields (base class first; not static,
// readonly, const or [NonSerialized]) of these kinds: primitives, strings, enums (as numbers),
// nested [Serializable] classes and structs (and the engine's value types such as Vector3,
// Color), arrays and List<T> of those; engine objects are not read. Reading fills the fields it
// finds and leaves the rest at their defaults; values of the wrong kind are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static T FromJson<T>(string json)
        {
            object o = FromJson(json, typeof(T));
            return o == null ? default(T) : (T)o;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object target = NewInstance(type);
            Overwrite(json, target);
            return target;
        }

        static void Overwrite(string json, object target)
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument doc = JsonDocument.Parse(json, options))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                ReadFields(doc.RootElement, target, 0);
            }
        }

        static object NewInstance(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        // ---- which fields ----
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t))
                    {
                        break;
                    }
                    chain.Insert(0, t);
                }
                var list = new List<FieldInfo>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                        {
                            continue;
                        }
                        if (!IsSupported(f.FieldType, true))
                        {
                            continue;
                        }
                        list.Add(f);
                    }
                }
                cached = list.ToArray();
                s_fields[type] = cached;
                return cached;
            }
        }

        static bool IsPrimitive(Type t)
        {
            return t.IsPrimitive || t == typeof(string) || t.IsEnum;
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                return t.GetElementType();
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }
            return null;
        }

        static bool IsNestable(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition)
            {
                return false;
            }
            if (t.IsGenericType)
            {
                return false;
            }
            bool engineValueType = t.IsValueType && t.Assembly == typeof(Object).Assembly;
            return engineValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSupported(Type t, bool allowCollection)
        {
            if (IsPrimitive(t) || typeof(Object).IsAssignableFrom(t))
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            Type element = ElementType(t);
            if (element != null)
            {
                return allowCollection && IsSupported(element, false);
            }
            return IsNestable(t);
        }

        // ---- reading ----
        sealed class Skip
        {
            public static readonly Skip Value = new Skip();
        }

        static void ReadFields(JsonElement obj, object target, int depth)
        {
            var props = new Dictionary<string, JsonElement>();
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                props[p.Name] = p.Value;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (!props.TryGetValue(f.Name, out JsonElement el))
                {
                    continue;
                }
                object value = ReadValue(el, f.FieldType, f.GetValue(target), depth);
                if (!(value is Skip))
                {
                    f.SetValue(target, value);
                }
            }
        }

        static object ReadValue(JsonElement el, Type type, object existing, int depth)
        {
            try
            {
                if (type == typeof(string))
                {
                    switch (el.ValueKind)
                    {
                        case JsonValueKind.String:
                            return el.GetString();
                        case JsonValueKind.Number:
                            return el.GetRawText();
                        case JsonValueKind.True:
                        case JsonValueKind.False:
                            return el.GetBoolean() ? "True" : "False";
                        default:
                            return Skip.Value;
                    }
                }
                if (type.IsEnum)
                {
                    if (el.ValueKind == JsonValueKind.Number)
                    {
                        return Enum.ToObject(type, el.TryGetInt64(out long l) ? l : (long)el.GetDouble());
                    }
                    if (el.ValueKind == JsonValueKind.String && Enum.TryParse(type, el.GetString(), true, out object named))
                    {
                        return named;
                    }
                    return Skip.Value;
                }
                if (type.IsPrimitive)
                {
                    return ReadPrimitive(el, type);
                }
                if (typeof(Object).IsAssignableFrom(type))
                {
                    return Skip.Value;
                }
                Type element = ElementType(type);
                if (element != null)
                {
                    if (el.ValueKind != JsonValueKind.Array)
                    {
                        return Skip.Value;
                    }
                    var items = new List<object>();
                    foreach (JsonElement item in el.EnumerateArray())
                    {
                        object v = ReadValue(item, element, null, depth);
                        items.Add(v is Skip ? DefaultOf(element, depth) : v);
                    }
                    if (type.IsArray)
                    {
                        Array arr = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            arr.SetValue(items[i], i);
                        }
                        return arr;
                    }
                    IList list = (IList)NewInstance(type);
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                    return list;
                }
                if (el.ValueKind != JsonValueKind.Object || depth >= MaxDepth)
                {
                    return Skip.Value;
                }
                object target = existing ?? NewInstance(type);
                ReadFields(el, target, depth + 1);
                return target;
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException || e is ArgumentException)
            {
                return Skip.Value;
            }
        }

        static object DefaultOf(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return null;
            }
            return depth < MaxDepth ? NewInstance(t) : null;
        }

        static object ReadPrimitive(JsonElement el, Type type)
        {
            if (type == typeof(bool))
            {
                switch (el.ValueKind)
                {
                    case JsonValueKind.True:
                        return true;
                    case JsonValueKind.False:
                        return false;
                    case JsonValueKind.Number:
                        return el.GetDouble() != 0.0;
                    case JsonValueKind.String:
                        return bool.Parse(el.GetString());
                    default:
                        return Skip.Value;
                }
            }
            double d;
            long l = 0;
            bool integral;
            if (el.ValueKind == JsonValueKind.Number)
            {
                integral = el.TryGetInt64(out l);
                d = integral ? l : el.GetDouble();
            }
            else if (el.ValueKind == JsonValueKind.String)
            {
                d = double.Parse(el.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture);
                integral = false;
            }
            else
            {
                return Skip.Value;
            }
            if (type == typeof(float))
            {
                return (float)d;
            }
            if (type == typeof(double))
            {
                return d;
            }
            if (type == typeof(ulong) && el.ValueKind == JsonValueKind.Number && el.TryGetUInt64(out ulong ul))
            {
                return ul;
            }
            if (type == typeof(char))
            {
                return (char)(integral ? l : (long)d);
            }
            return Convert.ChangeType(integral ? (object)l : Math.Truncate(d), type, CultureInfo.InvariantCulture);
        }
    }
}
