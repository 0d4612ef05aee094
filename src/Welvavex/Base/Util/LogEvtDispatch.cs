/*
 * Fans Unity's log callback out to any number of handlers through one shared instance, made on the
 * first Inst call. The first RegisterLogCB subscribes HandleLog to Application.logMessageReceived,
 * and later calls only append to the list. Shutdown unsubscribes and empties the list, so the next
 * registration subscribes again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Welvavex.Base.Util
{
    /// <summary>
    /// The one dispatcher of Unity's log callback: from the first registration on it listens to
    /// Application.logMessageReceived and hands every entry, its LogType mapped onto ELogLevel, to
    /// each registered handler.
    /// </summary>
    public class LogEvtDispatch
    {
        public delegate void LogCB(string condition, string stackTrace, ELogLevel type);

        private static LogEvtDispatch inst;
        private List<LogCB> logCBs = new List<LogCB>();

        public static LogEvtDispatch Inst()
        {
            if (null == inst)
            {
                inst = new LogEvtDispatch();
            }
            return inst;
        }

        public void RegisterLogCB(LogCB cb)
        {
            // Subscribing only when the list goes from empty keeps HandleLog attached once, so
            // each entry reaches each handler once rather than once per registration.
            if (0 == logCBs.Count)
            {
                Application.logMessageReceived += HandleLog;
            }
            logCBs.Add(cb);
        }

        public void Shutdown()
        {
            Application.logMessageReceived -= HandleLog;
            logCBs.Clear();
        }

        private void HandleLog(string condition, string stackTrace, LogType type)
        {
            // Error, Assert and any other type fall through to eError; for example LogType.Assert
            // arrives at the handlers as eError.
            ELogLevel level = ELogLevel.eError;
            switch (type)
            {
                case LogType.Log:
                    level = ELogLevel.eMessage;
                    break;
                case LogType.Warning:
                    level = ELogLevel.eWarning;
                    break;
                case LogType.Exception:
                    level = ELogLevel.eException;
                    break;
            }
            for (int i = 0; i < logCBs.Count; ++i)
            {
                logCBs[i](condition, stackTrace, level);
            }
        }
    }
}
