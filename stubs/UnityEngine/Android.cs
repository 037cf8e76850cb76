// Stand-in of UnityEngine's Android bridge. There is no phone: the activity's calls are answered by
// Handler, which the host or a test may replace; the default one is AndroidActivity below.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Stand-in only: answers a call (class name, method, arguments).</summary>
        public static Func<string, string, object[], object> Handler = AndroidActivity.Call;

        public string ClassName { get; private set; }

        /// <summary>
        /// No Java object is created here and the constructor arguments are ignored. Unity calls
        /// the Java constructor with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        public void Call(string methodName, params object[] args) { Handler(ClassName, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Cast<T>(Handler(ClassName, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Handler(ClassName, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Cast<T>(Handler(ClassName, methodName, args)); }

        /// <summary>
        /// A static field is read here by passing its name to Handler as if it were a method, where
        /// Unity reads the Java field. Asking for "currentActivity" as an AndroidJavaObject yields
        /// an object whose class name is "currentActivity", whatever class this one names.
        /// </summary>
        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("currentActivity");
            return Cast<T>(Handler(ClassName, fieldName, new object[0]));
        }

        static T Cast<T>(object value) { return value == null ? default(T) : (T)value; }

        /// <summary>
        /// Nothing is released here. In Unity, Dispose frees the reference to the Java object.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// Stand-in only, not Unity API: the game's Android activity. It reads an asset with
    /// readBytesFromAssets(path) from under Application.streamingAssetsPath, and keeps the state of
    /// the game's native text keyboard, which a test plays the user of through TypeOnKeyboard and
    /// SubmitKeyboard.
    /// </summary>
    public static class AndroidActivity
    {
        public static bool KeyboardActive;
        public static bool KeyboardDone;
        public static string KeyboardText = "";
        public static int KeyboardHeight = 300;

        public static void TypeOnKeyboard(string typed) { KeyboardText += typed; }

        public static void SubmitKeyboard() { KeyboardDone = true; KeyboardActive = false; }

        static void OpenKeyboard(string text)
        {
            KeyboardText = text ?? "";
            KeyboardActive = true;
            KeyboardDone = false;
        }

        public static object Call(string className, string method, object[] args)
        {
            switch (method)
            {
                case "readBytesFromAssets":
                    var path = Path.Combine(Application.streamingAssetsPath, (string)args[0]);
                    return File.Exists(path) ? File.ReadAllBytes(path) : null;
                case "showSoftInput": OpenKeyboard((string)args[0]); return null;
                case "qdkeyboardIsActive": return KeyboardActive;
                case "qdkeyboardSetActive": KeyboardActive = (bool)args[0]; return null;
                case "qdKeyboardGetHeight": return KeyboardActive ? KeyboardHeight : 0;
                case "qdkeyboardIsDone": return KeyboardDone;
                case "qdkeyboardGetText": return KeyboardText;
                case "qdkeyboardSetText": KeyboardText = (string)args[0]; return null;
                case "CallPlatformFunc": return CallPlatformFunc((string)args[0], (string)args[1]);
                default: return null;
            }
        }

        static string CallPlatformFunc(string func, string arg)
        {
            switch (func)
            {
                case "ShowSoftInput":
                    using (var doc = System.Text.Json.JsonDocument.Parse(arg))
                        OpenKeyboard(doc.RootElement.GetProperty("initialText").GetString());
                    return "";
                case "QdkeyboardIsActive": return KeyboardActive.ToString();
                case "QdKeyboardGetHeight": return (KeyboardActive ? KeyboardHeight : 0).ToString();
                case "QdkeyboardIsDone": return KeyboardDone.ToString();
                case "QdkeyboardGetText": return KeyboardText;
                case "QdkeyboardSetText": KeyboardText = arg; return "";
                default: return "";
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
