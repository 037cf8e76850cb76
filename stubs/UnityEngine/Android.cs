// Stand-in of UnityEngine's Android bridge. There is no phone: the activity's calls are answered by
// Handler, which the host or a test may replace; the default one reads an asset with
// readBytesFromAssets(path) from under Application.streamingAssetsPath.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Stand-in only: answers a call (class name, method, arguments).</summary>
        public static Func<string, string, object[], object> Handler = DefaultHandler;

        public string ClassName { get; private set; }

        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        public static object DefaultHandler(string className, string method, object[] args)
        {
            if (method == "readBytesFromAssets")
            {
                var path = Path.Combine(Application.streamingAssetsPath, (string)args[0]);
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            return null;
        }

        public void Call(string methodName, params object[] args) { Handler(ClassName, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Cast<T>(Handler(ClassName, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Handler(ClassName, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Cast<T>(Handler(ClassName, methodName, args)); }

        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("currentActivity");
            return Cast<T>(Handler(ClassName, fieldName, new object[0]));
        }

        static T Cast<T>(object value) { return value == null ? default(T) : (T)value; }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
