/*
 * Wraps UnityEngine.Debug logging so that, through ConditionalAttribute, every call, argument
 * evaluation included, is dropped unless the calling build defines DEV_BUILD.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using I2.Loc;

namespace Welsarex
{
	public static class Debug
	{   
		[Conditional("DEV_BUILD")]
		public static void Log( object msg )
		{
			// Fully qualified because inside this namespace the plain name Debug binds to this
			// class, which would make the call recurse.
			UnityEngine.Debug.Log( msg );
		}
		
		[Conditional("DEV_BUILD")]
		public static void Log( object msg, UnityEngine.Object context )
		{
			UnityEngine.Debug.Log( msg, context );
		}
		
        [Conditional("DEV_BUILD")]
        public static void LogError(object msg)
        {
            UnityEngine.Debug.LogError(msg);
        }

        [Conditional("DEV_BUILD")]
        public static void LogError(object msg, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogError(msg, context);
        }

        [Conditional("DEV_BUILD")]
        public static void LogWarning(object msg)
        {
            UnityEngine.Debug.LogWarning(msg);
        }

        [Conditional("DEV_BUILD")]
        public static void LogWarning(object msg, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogWarning(msg, context);
        }
	}
}
