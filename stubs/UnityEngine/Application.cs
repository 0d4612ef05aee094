// Plain stand-in for the Unity engine: only the members the library calls, no engine behind them.
namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    /// <summary>
    /// Stand-in for Unity's Application: the data folder and the reachability are settable, so a
    /// caller chooses them; the log callback is raised by Debug.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get; set; } = System.IO.Directory.GetCurrentDirectory();

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback callback = logMessageReceived;
            if (null != callback)
            {
                callback(condition, stackTrace, type);
            }
        }
    }

    /// <summary>
    /// Stand-in for Unity's Debug: prints to the console and raises Application.logMessageReceived
    /// with the message, the caller's stack trace and the type.
    /// </summary>
    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        private static void Write(object message, LogType type)
        {
            string condition = null == message ? "Null" : message.ToString();
            System.Console.WriteLine(type + ": " + condition);
            Application.RaiseLog(condition, new System.Diagnostics.StackTrace(2, true).ToString().Replace("   at ", string.Empty), type);
        }
    }

    /// <summary>
    /// Stand-in for Unity's SystemInfo.
    /// </summary>
    public static class SystemInfo
    {
        public static string deviceName { get { return System.Environment.MachineName; } }
    }
}
