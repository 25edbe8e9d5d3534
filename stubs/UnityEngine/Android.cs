// Stand-in for Unity's Android bridge (AndroidJavaClass/Object/Proxy) and UnityEngine.Android: calls reach no device (a call
// without an answer is written to the log); an object-returning call gives a blank object, a value-returning call default(T).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        private void Log(string methodName, object[] args) => Debug.Log($"[Android] {m_ClassName}.{methodName}({string.Join(", ", args)})");

        /// <summary>A blank Java object for an object-returning call, default(T) for a value.</summary>
        private static T Answer<T>() => typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default;

        public void Call(string methodName, params object[] args) => Log(methodName, args);

        public T Call<T>(string methodName, params object[] args) => Answer<T>();

        public void CallStatic(string methodName, params object[] args) => Log(methodName, args);

        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>();

        public T GetStatic<T>(string fieldName) => Answer<T>();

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

    /// <summary>A C# object that Java would call by interface; nothing calls it here.</summary>
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }
}

namespace UnityEngine.Android
{
    /// <summary>Android runtime permissions; only here so that the imported namespace exists (nothing calls it).</summary>
    public struct Permission
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Unity's assertions; only here so that the imported namespace exists (nothing calls it).</summary>
    public static class Assert
    {
    }
}
