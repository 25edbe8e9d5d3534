/*
 * Static logging helpers that wrap UnityEngine.Debug and carry System.Diagnostics.Conditional, so
 * a call is compiled in only where the calling code defines one of the listed symbols. The #define
 * at the top applies only to this file, which matters for calls made inside it, such as ErrorT and
 * ErrorO calling Error. The T variants prefix messages with the target's type name, and the O
 * variants also add its object name. Exception builds, without throwing, an exception that uses
 * the same type prefix.
 */
#define DBG_ERROR
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UObj = UnityEngine.Object;

namespace Core
{
    public static class Dbg
    {
        [Conditional("DBG_LOG")]
        [Conditional("DEBUG")]
        public static void Log(object msg)
        {
            Debug.Log(msg);
        }

        [Conditional("DBG_LOG")]
        [Conditional("DEBUG")]
        public static void LogT(this object target, object msg)
        {
        }

        [Conditional("DBG_ERROR")]
        [Conditional("DEBUG")]
        public static void Error(object msg)
        {
            Debug.LogError(msg);
        }

        [Conditional("DBG_WARNING")]
        [Conditional("DEBUG")]
        public static void Warning(object msg)
        {
            Debug.LogWarning(msg);
        }

        [Conditional("DBG_WARNING")]
        [Conditional("DEBUG")]
        public static void WarningT(this object target, object msg)
        {
        }

        [Conditional("DBG_ERROR")]
        [Conditional("DEBUG")]
        public static void ErrorT(this object target, object msg)
        {
            // Error is itself conditional on DBG_ERROR or DEBUG, and this file defines DBG_ERROR,
            // so the inner call is kept.
            Error(TypeFormat(target, msg));
        }

        [Conditional("DBG_LOG")]
        [Conditional("DEBUG")]
        public static void LogO(this UObj target, object msg)
        {
        }

        [Conditional("DBG_WARNING")]
        [Conditional("DEBUG")]
        public static void WarningO(this UObj target, object msg)
        {
        }

        [Conditional("DBG_ERROR")]
        [Conditional("DEBUG")]
        public static void ErrorO(this UObj target, object msg)
        {
            Error(TypeFormatO(target, msg));
        }

        [Conditional("DBG_LOG")]
        [Conditional("DEBUG")]
        public static void LogT<T>(object msg)
        {
        }

        [Conditional("DBG_WARNING")]
        [Conditional("DEBUG")]
        public static void WarningT<T>(object msg)
        {
        }

        private static string TypeFormat(object type, object msg)
        {
            // Uses the runtime type name, so an object is labeled with its most derived class.
            return TypeFormat(type.GetType().Name, msg);
        }

        private static string TypeFormat(string type, object msg)
        {
            return $"{type}: {msg}";
        }

        private static string TypeFormatO(UObj target, object msg)
        {
            // Produces text of the form "TypeName: objectName: message".
            return $"{target.GetType().Name}: {target.name}: {msg}";
        }

        public static Exception Exception(this object target, string msg = null)
        {
            // Returns the exception rather than throwing it, so callers write throw
            // target.Exception(...). A null msg leaves empty text after the colon.
            return new Exception(TypeFormat(target, msg));
        }
    }
}
