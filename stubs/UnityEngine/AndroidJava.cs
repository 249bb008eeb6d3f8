// Stand-in for the Unity engine's Android Java bridge (AndroidJavaObject, AndroidJavaClass):
// there is no Android device here. Objects keep their class and values; a java.io.File answers
// "exists" from the file system; startActivity prints what the device would be asked to show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_className;
        readonly object[] m_args;
        readonly List<string> m_calls = new List<string>();

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
            m_args = args;
        }

        public override string ToString()
        {
            return m_className + "(" + string.Join(", ", m_args) + ")" + (m_calls.Count > 0 ? " " + string.Join(" ", m_calls) : "");
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "startActivity")
            {
                Console.WriteLine("[android] startActivity " + string.Join(", ", args.Select(a => a.ToString())));
            }
            m_calls.Add(methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            if (m_className == "java.io.File" && methodName == "exists")
            {
                return (T)(object)File.Exists((string)m_args[0]);
            }
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)this : default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(string))
            {
                // A static string field gives its class and field name joined by a dot, not the
                // field's value as it would on a device.
                return (T)(object)(m_className + "." + fieldName);
            }
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_className + "." + fieldName) : default(T);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_className + "." + methodName, args) : default(T);
        }

        /// <summary>
        /// Nothing is released; on a device Dispose frees the Java object reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
