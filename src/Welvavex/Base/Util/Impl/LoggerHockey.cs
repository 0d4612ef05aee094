/*
 * Base logger that prints formatted messages to the Unity console, filtered by a level bit mask.
 * Through HandleLog, which Start registers with LogEvtDispatch, it also writes each accepted entry
 * to a timestamped LogFile*.log under the persistent data path's logs folder. On Start, when the
 * device has carrier or LAN reachability and canSendLogFile is set, every existing LogFile*.log is
 * posted one at a time from a coroutine to a crash upload endpoint and then deleted. The level
 * mask filters both the console and the file path; the media mask filters only the file path.
 * Subclasses can override the crash manager hook, the per-file headers, the URL, the connectivity
 * test and the upload steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Welvavex.Base.Util.Impl
{
    /// <summary>
    /// Abstract in declaration only: every member has a body, so a subclass that overrides nothing
    /// still works.
    /// </summary>
    public abstract class LoggerHockey : ILogger
    {
        //HockeyApp BaseURL (ex: http://sdk.hockeyapp.net/)
        protected const string HOCKEYAPP_BASEURL = "https://rink.hockeyapp.net/";

        //HockeyApp CrashesPath (ex: xxx/api/2/apps/[APPID]/crashes)
        protected const string HOCKEYAPP_CRASHESPATH = "api/2/apps/[APPID]/crashes/upload";

        // maximum problem description payload length is 200KB.
        // lets leave some room for further headers, text length is limited accordingly
        protected const int MAX_CHARS = 199800;
        /// <summary>
        /// Relative to Application.persistentDataPath; writing and listing of log files both use
        /// this folder.
        /// </summary>
        protected const string LOG_FILE_DIR = "/logs/";

        /// <summary>
        /// Replaces the "[APPID]" token of HOCKEYAPP_CRASHESPATH when SendLogs builds the upload
        /// URL.
        /// </summary>
        protected const string appId = "YOUR_HOCKEYAPP_APP_ID";
        protected const string packId = "com.example.game";
        protected const string secret = "";
        protected const string serverURL = "";
        protected bool exceptionLogging = false;

        // NOTE: this demo does NOT add additional information to the POST packet, does NOT log exceptions and does NOT register for updates
        protected bool autoUpload = false;
        /// <summary>
        /// updateManager and autoUpload are only handed to StartCrashManager, which does nothing in
        /// this class.
        /// </summary>
        protected bool updateManager = false;

        private bool _canSendLogFile = true;
        public bool canSendLogFile { get { return _canSendLogFile; } set { _canSendLogFile = value; } }
        /// <summary>
        /// Level, media and content masks start with every bit set; each setter replaces the whole
        /// mask rather than OR-ing bits into it.
        /// </summary>
        private int curLogLevel = (int)ELogLevel.eAll;
        private int curLogMedia = (int)ELogMedia.eAll;
        private int curLogContent = (int)ELogContent.eAll;

        FileStream tagError;
        /// <summary>
        /// Last message and stack trace that HandleLog accepted, used to drop an entry identical to
        /// the one just before it.
        /// </summary>
        private string lastCondition;
        private string lastStackTrace;
        protected LoggerHockey() 
        {
        }
        
        /// <summary>
        /// Order matters: the crash manager hook runs first, then HandleLog is registered, then
        /// files left from earlier runs are uploaded, but only when online and canSendLogFile is
        /// true.
        /// </summary>
        public virtual void Start()
        {
            StartCrashManager(GetBaseURL(), appId, updateManager, autoUpload);
            LogEvtDispatch.Inst().RegisterLogCB(HandleLog);
            if (IsConnected() && canSendLogFile)
            {
                SendLogFile();
            }
        }

        /// <summary>
        /// Only shuts down the dispatcher; no file handle needs closing, because WriteLog2File
        /// opens and disposes its writer for each entry.
        /// </summary>
        public virtual void Shutdown()
        {
            LogEvtDispatch.Inst().Shutdown();
        }

        /// <summary>
        /// On a false flag, prints "error:" plus the message and the calling sequence at warning
        /// level, so nothing appears when the warning bit is clear; the flag is returned unchanged
        /// so the call can wrap a condition in an if.
        /// </summary>
        public bool Assert(bool flag, string logMsg = "")
        {
            if(!flag)
            {
                Console("error:" + logMsg + "\n" + GetCallStack.CallingSequence(), ELogLevel.eWarning);
            }
            return flag;
        }

        public void LogMsg(string msg)
        {
            Console("msg:\n" + msg, ELogLevel.eMessage);
        }

        public void LogWarning(string warning)
        {
            Console("warning:\n" + warning, ELogLevel.eWarning);
        }

        public void LogError(string error)
        {
            Console("error:\n" + error, ELogLevel.eError);
        }

        public void LogException(Exception ex)
        {
            // Builds one text block from the exception and then each inner exception, outermost
            // first; a null TargetSite gives an empty name because ?. yields null and string
            // concatenation treats null as empty. The block is printed at exception level, which
            // Console routes to Debug.LogError.
            string log = "exception:\ntype: "
                + ex.GetType()
                + "\nmsg: "
                + ex.Message
                + "\ntarget: "
                + ex.TargetSite?.Name
                + "\nsource: "
                + ex.Source
                + "\nstack:\n"
                + ex.StackTrace + "\n";

            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                log += "\ninner exception:\ntype: "
                + inner.GetType()
                + "\nmsg: "
                + inner.Message
                + "\ntarget: "
                + inner.TargetSite?.Name
                + "\nsource: "
                + inner.Source
                + "\nstack:\n"
                + inner.StackTrace + "\n";
            }

            Console("exception begin------\n" + log + "exception end------\n", ELogLevel.eException);
        }
        
        public void SetLogMedia(int media)
        {
            curLogMedia = media;
        }

        /// <summary>
        /// Example: SetLogLevel((int)ELogLevel.eError | (int)ELogLevel.eException) stores 0x0C,
        /// after which LogMsg and LogWarning print nothing and HandleLog drops those levels.
        /// </summary>
        public void SetLogLevel(int level)
        {
            curLogLevel = level;
        }

        public void SetLogContent(int content)
        {
            curLogContent = content;
        }

		public void SendLogFile()
		{
            // The upload coroutine starts only when at least one LogFile*.log exists; GetLogFiles
            // also creates the folder if it is missing.
            List<string> logFiles = GetLogFiles();
            if (0 < logFiles.Count)
            {
                RunCoroutine.Run(SendLogs(logFiles));
            }
		}

        /// <summary>
        /// Hook for subclasses; here it ignores its arguments and does nothing.
        /// </summary>
        protected virtual void StartCrashManager(string urlString, string appID, bool updateManagerEnabled, bool autoSendEnabled)
        {
            return;
        }

        /// <summary>
        /// Filters by level, then skips an entry whose message and stack trace both equal the
        /// previous accepted pair, so A, A, B, A writes A, B, A. The last pair is updated even when
        /// the file media bit is off, so repeats are judged against entries that were not written.
        /// </summary>
        protected void HandleLog(string msg, string stackTrace, ELogLevel type)
        {
            if (!CanLogOutLevel(type))
                return;
            
            if (lastCondition == msg && lastStackTrace == stackTrace)
                return;

            lastCondition = msg;
            lastStackTrace = stackTrace;

            if (CanLogOutMedia(ELogMedia.eLogFile))
            {
                WriteLog2File(msg, stackTrace);
            }
        }
        
        /// <summary>
        /// Each entry goes to a file named by the current time down to the millisecond, so entries
        /// usually land in separate files, and entries within the same millisecond share one.
        /// Newlines in the message become spaces, and each non-empty stack line gets an "  at "
        /// prefix: message "a\nb" with stack "X\n\nY" becomes "\na b\n  at X\n  at Y\n". Headers
        /// from GetLogHeaders, if any, are written before the entry.
        /// </summary>
        protected virtual void WriteLog2File(string logString, string stackTrace)
        {
            string strCurTime = DateTime.Now.ToString("yyyy-MM-dd-HH_mm_ss_fff");
            string finalString = logString.Replace("\n", " ");
            string[] stackTraceArr = stackTrace.Split('\n');
            finalString = "\n" + finalString + "\n";
            foreach (var str in stackTraceArr)
            {
                if (str.Length > 0)
                    finalString += "  at " + str + "\n";
            }
            List<string> headers = GetLogHeaders();
            // Opened in append mode and disposed per entry, so no handle stays open between logs;
            // the logs folder is made first if it is missing.
            Directory.CreateDirectory(Application.persistentDataPath + LOG_FILE_DIR);
            using (StreamWriter streamWriter = new StreamWriter(Application.persistentDataPath + LOG_FILE_DIR + "/LogFile_" + strCurTime + ".log", true))
            {
                if(null != headers)
                {
                    foreach (string header in headers)
                    {
                        streamWriter.WriteLine(header);
                    }
                }
                streamWriter.WriteLine(finalString);
            }
        }

        /// <summary>
        /// Checks only the level mask, not the media mask, then maps error and exception to
        /// Debug.LogError, message to Debug.Log and warning to Debug.LogWarning; any other value,
        /// such as eNone, prints nothing.
        /// </summary>
        private void Console(string msg, ELogLevel ty)
        {
            if(!CanLogOutLevel(ty))
                return;
            switch(ty)
            {
                case ELogLevel.eError:
                case ELogLevel.eException:
                    Debug.LogError(msg);
                    break;
                case ELogLevel.eMessage:
                    Debug.Log(msg);
                    break;
                case ELogLevel.eWarning:
                    Debug.LogWarning(msg);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// True only for carrier data or local area network reachability; any other reachability
        /// value counts as offline.
        /// </summary>
        protected virtual bool IsConnected()
        {
            bool isConnected = false;
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ||
                Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                isConnected = true;
            }

            return isConnected;
        }

        /// <summary>
        /// Uses serverURL when it has characters left after trimming, and otherwise falls back to
        /// HOCKEYAPP_BASEURL.
        /// </summary>
        protected virtual string GetBaseURL()
        {
            string urlString = string.Empty;
            string tmp_serverURL = serverURL.Trim();

            if (tmp_serverURL.Length > 0)
            {
                urlString = tmp_serverURL;
                if (!urlString[urlString.Length - 1].Equals("/"))
                    urlString += "/";
            }
            else
            {
                urlString = HOCKEYAPP_BASEURL;
            }

			return urlString;
        }

        /// <summary>
        /// The base version returns null, and WriteLog2File and CreateForm both treat null as no
        /// headers.
        /// </summary>
        protected virtual List<string> GetLogHeaders()
        {
            return null;
        }

		/// <summary>
		/// Builds the upload URL once, then posts each file in turn and waits for its request to
		/// finish before starting the next. The file is deleted whether the upload succeeded or
		/// failed; a delete error is only logged, and the loop moves on.
		/// </summary>
		protected virtual IEnumerator SendLogs(List<string> logs)
		{
            string url = GetBaseURL() + HOCKEYAPP_CRASHESPATH.Replace("[APPID]", appId);
            foreach (string log in logs)
            {
                // Post crash 
                WWWForm postForm = CreateForm(log);

                // The form's Content-Type is copied, with all double quotes removed, into a new
                // header table, and that table is what the request sends.
                string lContent = postForm.headers["Content-Type"].ToString();
                lContent = lContent.Replace("\"", string.Empty);
                Hashtable headers = new Hashtable();
                headers.Add("Content-Type", lContent);

                WWW www = new WWW(url, postForm.data, headers);
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("Send log file successful! " + log);
                }
                else
                {
                    Debug.LogWarning("Warning! Send log file failed! file=" + log + 
                        " error=" + www.error);
                }

                try
                {
                    File.Delete(log);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to delete exception log: " + e);
                }
            }
		}

        /// <summary>
        /// Files longer than MAX_CHARS bytes are cut to their last MAX_CHARS bytes, prefixed with
        /// the log headers and a "[...]" marker, and re-encoded with the default encoding; shorter
        /// files are sent byte for byte. Example: a 250000-byte file is read from offset 50200. If
        /// reading fails, the form gets no "log" field but is still returned.
        /// </summary>
        protected virtual WWWForm CreateForm(string log)
        {
            WWWForm wwwForm = new WWWForm();
            byte[] fileBytes = null;
            using (FileStream fileStream = File.OpenRead(log))
            {
                if (fileStream.Length > MAX_CHARS)
                {
                    string buffer = null;
                    using (StreamReader sr = new StreamReader(fileStream))
                    {
                        sr.BaseStream.Seek(fileStream.Length - MAX_CHARS, SeekOrigin.Begin);
                        buffer = sr.ReadToEnd();
                    }

                    List<string> headers = GetLogHeaders();
                    string header = string.Empty;
                    if (null != headers)
                    {
                        foreach (string sHeader in headers)
                        {
                            header += sHeader + "\n";
                        }
                    }
                    buffer = header + "\n[...]" + buffer;
                    try
                    {
                        fileBytes = System.Text.Encoding.Default.GetBytes(buffer);
                    }
                    catch (ArgumentException e)
                    {
                        if (Debug.isDebugBuild)
                            Debug.Log("Failed to read bytes of log file: " + e);
                    }
                }
                else
                {
                    try
                    {
                        fileBytes = File.ReadAllBytes(log);
                    }
                    catch (System.SystemException e)
                    {
                        if (Debug.isDebugBuild)
                            Debug.Log("Failed to read bytes of log file: " + e);
                    }
                }
            }

            if (fileBytes != null)
                wwwForm.AddBinaryData("log", fileBytes, log,
                "text/plain");
            return wwwForm;
        }


        /// <summary>
        /// Creates the logs folder if it is missing;
        /// on any I/O error it returns whatever was collected so far, possibly empty.
        /// </summary>
        protected virtual List<string> GetLogFiles()
        {
            List<string> logFiles = new List<string>();
            string logPath = Application.persistentDataPath + LOG_FILE_DIR;

            try
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(logPath);
                // Collects only names matching LogFile*.log, as full paths; this is the naming
                // pattern WriteLog2File uses.
                FileInfo[] files = dirInfo.GetFiles("LogFile*.log");
                if (files.Length > 0)
                {
                    foreach (FileInfo info in files)
                    {
                        logFiles.Add(info.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to write exception log to file: " + e);
            }

            return logFiles;
        }

        /// <summary>
        /// A level passes when its bit is set in the mask: with mask 0x0C, eError (0x04) passes and
        /// eWarning (0x02) does not.
        /// </summary>
        protected virtual bool CanLogOutLevel(ELogLevel level)
        {
            return 0 != (this.curLogLevel & (int)level);
        }

        /// <summary>
        /// The same bit test for media: with mask eConsoleWindow|eScreen (0x03), eLogFile (0x04)
        /// fails, so HandleLog writes no file.
        /// </summary>
        protected virtual bool CanLogOutMedia(ELogMedia media)
        {
            return 0 != (this.curLogMedia & (int)media);
        }
    }
}
