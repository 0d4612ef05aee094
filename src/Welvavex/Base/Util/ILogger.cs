using Welvavex.Base.Util.Impl;
using System;

namespace Welvavex.Base.Util
{
    /// <summary>
    /// log level enum
    /// </summary>
    public enum ELogLevel
    {
        /// <summary>
        /// Values are single bits so they can be combined into masks; eAll is the OR of all four
        /// levels.
        /// </summary>
        eNone = 0x00,
        eMessage = 0x01,
        eWarning = 0x02,
        eError = 0x04,
        eException = 0x08,
        eAll = 0x0F,
    }


    /// <summary>
    /// log media enum
    /// </summary>
    public enum ELogMedia
    {
        /// <summary>
        /// Bit flags like ELogLevel; eAll (0x07) covers all three media.
        /// </summary>
        eNone = 0x00,
        eConsoleWindow = 0x01,
        eScreen = 0x02,
        eLogFile = 0x04,
        eAll = 0x07,
    }

    public enum ELogContent
    {
        eContent = 0x01,
        eCallStack = 0x02,
        eAll = 0x03,
    }
    /// <summary>
    /// Start must come before logging and Shutdown ends it; level, media and content setters take
    /// bit masks built from the enums above.
    /// </summary>
    public interface ILogger
    {
        bool canSendLogFile { get; set; }

        /// <summary>
        /// Call before using.You can write log
        /// </summary>
        void Start();

        /// <summary>
        /// Call before programm exit. You can't write log
        /// </summary>
        void Shutdown();

        /// <summary>
        /// assert a condition is true
        /// </summary>
        /// <param name="flag">if is false,assert ,will write assert info to log file</param>
        /// <param name="logMsg">[option]logMsg write to log file</param>
        /// <returns>condition</returns>
        bool Assert(bool flag, string logMsg = "");

        /// <summary>
        /// common message
        /// </summary>
        /// <param name="msg"></param>
        void LogMsg(string msg);

        /// <summary>
        /// warning! will record callstack in file
        /// </summary>
        /// <param name="warning"></param>
        void LogWarning(string warning);

        /// <summary>
        /// error will record callstack in file
        /// </summary>
        /// <param name="error"></param>
        void LogError(string error);

        /// <summary>
        /// exception will record callstack in file
        /// </summary>
        /// <param name="ex"></param>
        void LogException(Exception ex);

        /// <summary>
        /// set log media
        /// </summary>
        /// <param name="media"></param>
        void SetLogMedia(int media = (int)ELogMedia.eAll);

        /// <summary>
        /// set log level
        /// </summary>
        /// <param name="level"></param>
        void SetLogLevel(int level = (int)ELogLevel.eAll);

        /// <summary>
        /// set stack trace show mode
        /// </summary>
        /// <param name="content"></param>
        void SetLogContent(int content = (int)ELogContent.eAll);

		/// <summary>
		/// send log file to server
		/// </summary>
		void SendLogFile();
    }

    /// <summary>
    /// A logger that forwards to other registered loggers.
    /// </summary>
    public interface ILoggerContainer : ILogger
    {
        void Register(ILogger logger);
    }
};
