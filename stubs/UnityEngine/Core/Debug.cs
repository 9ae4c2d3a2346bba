// Stand-in for Unity's UnityEngine.Debug (engine core): log lines go to stdout through UnityStandIn.Runtime.Log.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Unity gives true only in the Editor and development builds; this stub always gives true.
        /// </summary>
        public static bool isDebugBuild => true;
        static string S(object m) => m == null ? "Null" : m.ToString();

        public static void Log(object message) => Runtime.Log(S(message));
        /// <summary>
        /// The context object is dropped here. Unity uses it to link the console message to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Runtime.Log("[warning] " + S(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Runtime.Log("[error] " + S(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Runtime.Log("[exception] " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// These asserts always log, even though Unity compiles Debug.Assert calls out of builds
        /// without assertions.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) LogAssert("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssert(S(message)); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) LogAssert(S(message)); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) LogAssert(string.Format(format, args)); }
        static void LogAssert(string m) => Runtime.Log("[assert] " + m);

        // Drawing helpers draw nothing.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        /// <summary>
        /// Empty here; in Unity this pauses the Editor.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
