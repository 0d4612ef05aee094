/*
 * Logger that keeps one report file per session and tags sessions that logged an error or
 * exception, so that only those reports are uploaded later. Start registers HandleLog with
 * LogEvtDispatch. If no tag file exists, every earlier report*.log is deleted; otherwise, when
 * canSendLogFile is set, a coroutine gzips each tagged report and posts it to a report server. A
 * new report file is then opened when the file media bit is set. HandleLog filters by level, drops
 * repeats, tags the session on errors and writes each entry to the file and the on-screen log as
 * the media mask allows, while Shutdown writes an end marker and closes the streams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;
using UnityEngine;

namespace Welvavex.Base.Util.Impl
{
    public class LoggerImplForUnity : ILogger
    {
        /// <summary>
        /// Each tagged report is posted here as a multipart form.
        /// </summary>
        private const string logServerUrl = "http://reports.example:2099/report";
        protected const string LOG_FILE_DIR = "/logs/";
        private string logsDirectoryPath = Application.persistentDataPath + LOG_FILE_DIR;
        /// <summary>
        /// Tag file holding one report file name per line; CreateTagErrorLog appends to it and
        /// uploads prune it. Whether it exists at Start decides between deleting and uploading old
        /// reports.
        /// </summary>
        private string tagErrorFilePath = Application.persistentDataPath + LOG_FILE_DIR + "tagError.txt";
        private uint count;
        private FileStream outStream;
        private StreamWriter writer;
        FileStream tagError;
        /// <summary>
        /// Set after the first successful tag write, so a session's file name is appended at most
        /// once however many errors it logs.
        /// </summary>
        private bool tagErrorExist = false;
        /// <summary>
        /// Holds the entry being handled; HandleLog clears it after writing, so it holds at most
        /// one item between calls.
        /// </summary>
        private List<string> cacheMsg = new List<string>();
        private string lastCondition;
        private string lastStackTrace;
        private bool _canSendLogFile = true;

        public bool canSendLogFile { get { return _canSendLogFile; } set { _canSendLogFile = value; } }
        private int curLogLevel = (int)ELogLevel.eAll;
        private int curLogMedia = (int)ELogMedia.eAll;
        private int curLogContent = (int)ELogContent.eAll;

        /// <summary>
        /// Name of this session's report file, set by CreateLogFile; CreateTagErrorLog appends it
        /// to the tag file.
        /// </summary>
        private string logFileName = string.Empty;

        public LoggerImplForUnity() 
        {
        }
        
        /// <summary>
        /// HandleLog is registered first. With no tag file, no report is marked for upload, so all
        /// report*.log files are deleted; the folder is created beforehand so the listing cannot
        /// fail on a first run. The tag file lives inside the logs folder, so when it exists the
        /// folder does too.
        /// </summary>
        public void Start()
        {
            LogEvtDispatch.Inst().RegisterLogCB(HandleLog);
            if (!File.Exists(tagErrorFilePath) )
            {
                if (!Directory.Exists(logsDirectoryPath))
                {
                    Directory.CreateDirectory(logsDirectoryPath);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(logsDirectoryPath);
                FileInfo[] files = dirInfo.GetFiles("report*.log");
                for (int i = 0, max = files.Length; i < max; ++i)
                {
                    files[i].Delete();
                }
            }
            else if (canSendLogFile)
            {
                SendLogFile();
            }
            // Created after the cleanup branch above, so that branch's deletion cannot remove this
            // session's file.
            if (CanLogOutMedia(ELogMedia.eLogFile))
            {
                CreateLogFile();
            }
        }

        /// <summary>
        /// Writes the end marker, whose closing brace matches the "{ begin log" written by
        /// CreateLogFile, before closing any stream; the writer is closed before the stream under
        /// it. Each handle is set to null, so a later WriteLog2File returns early.
        /// </summary>
        public void Shutdown()
        {
            if (null != this.writer)
            {
                DateTime now = DateTime.Now;
                writer.Write("end log (" + now.Year + "-" +now.Month + "-" +now.Day + "-" + now.Hour + "-" + now.Minute + "-" + now.Second + ")}\n");
            }
            if (null != this.tagError)
            {
                tagError.Close();
                tagError = null;
            }
            if (null != this.writer)
            {
                writer.Close();
                writer = null;
            }
            if (null != this.outStream)
            {
                outStream.Close();
                outStream = null;
            }
            LogEvtDispatch.Inst().Shutdown();
        }

        public bool Assert(bool flag, string logMsg = "")
        {
            if (!flag)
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
            LogException(ex, null);
        }

        /// <summary>
        /// Same layout as the base exception report plus a "detail info" line; the one-argument
        /// overload passes null, which concatenation turns into an empty value. Inner exceptions
        /// follow, outermost first.
        /// </summary>
        public void LogException(Exception ex, string msg)
        {
            string log = "exception:\ntype: "
                + ex.GetType()
                + "\nmsg: "
                + ex.Message
                + "\ntarget: "
                + ex.TargetSite?.Name
                + "\nsource: "
                + ex.Source
                + "\nstack:\n"
                + ex.StackTrace
                + "\ndetail info: " + msg
                + "\n";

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
        
        /// <summary>
        /// The writer is created only in Start, so turning eLogFile on after Start still writes
        /// nothing to file.
        /// </summary>
        public void SetLogMedia(int media)
        {
            curLogMedia = media;
        }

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
            RunCoroutine.Run(SendLogFileToServer());
        }
        /// <summary>
        /// First deletes every report*.log whose name is not a line of the tag file, then uploads
        /// each listed file that still exists, one request at a time.
        /// </summary>
        private IEnumerator SendLogFileToServer()
        {
            //die file should be existed
            DirectoryInfo di = new DirectoryInfo(logsDirectoryPath);
            FileInfo[] allFiles = di.GetFiles("report*.log");
            string[] errorFiles = File.ReadAllLines(tagErrorFilePath);
            for (int i = 0, maxi = allFiles.Length; i < maxi; ++i)
            {
                int j = 0, maxj = errorFiles.Length;
                for (; j < maxj; ++j)
                {
                    if (allFiles[i].Name == errorFiles[j])
                    {
                        break;
                    }
                }
                // j reaches maxj only when no tag line matched; for example, with the single tag
                // line "reportA.log", the file "reportB.log" is deleted.
                if (j == maxj)
                {
                    File.Delete(logsDirectoryPath + allFiles[i].Name);
                }
            }

            if (errorFiles == null || errorFiles.Length < 1)
            {
                yield break;
            }
 
            // Example: the tag file lists A and B; A gets "OK" and is deleted, and the tag file is
            // rewritten to hold only B; B fails, so B and its tag line remain for the next Start.
            for (int i = 0, max = errorFiles.Length; i < max; ++i)
            {
                string desFilePath = logsDirectoryPath + errorFiles[i];
                if (!File.Exists(desFilePath))
                {
                    continue;
                }
                FileStream fs = File.OpenRead(desFilePath);
                byte[] buffer = new byte[fs.Length]; 
                int count = fs.Read(buffer, 0, buffer.Length);  
                fs.Close();
                // A short read ends the whole coroutine, so the remaining tagged files wait for
                // the next Start.
                if (count != buffer.Length) 
                {
                    yield break;     
                }

                MemoryStream ms = new System.IO.MemoryStream();
                // The last argument keeps ms open after the gzip stream is closed; closing flushes
                // the compressed bytes, so ms.ToArray returns the complete data.
                GZipStream compressedzipStream = new GZipStream(ms, Ionic.Zlib.CompressionMode.Compress, true);
                compressedzipStream.Write(buffer, 0, buffer.Length);
                compressedzipStream.Close();

                WWWForm form = new WWWForm();
                // Form fields: uid carries the device name, UDID an empty value and crashreport
                // the gzipped file.
                form.AddBinaryData("uid", System.Text.Encoding.Default.GetBytes(SystemInfo.deviceName));
                form.AddBinaryData("UDID", System.Text.Encoding.Default.GetBytes(string.Empty));
                form.AddBinaryData("crashreport", ms.ToArray());
                WWW www = new WWW(logServerUrl, form);
                yield return www;
                // When the request has no error but the reply is not "OK", nothing is logged and
                // the file stays tagged for the next attempt; on a request error the file also
                // stays.
                if (www.error == null) 
                {
                    // A file is deleted only when the server replies exactly "OK"; then only names
                    // of files that are gone leave the tag file, which goes when no name is left,
                    // so files that fail to upload stay tagged.
                    if (www.text.Equals("OK"))
                    {
                        File.Delete(desFilePath);
                        if (File.Exists(tagErrorFilePath))
                        {
                            List<string> tagged = new List<string>(File.ReadAllLines(tagErrorFilePath));
                            tagged.RemoveAll(name => !File.Exists(logsDirectoryPath + name));
                            if (tagged.Count > 0)
                            {
                                File.WriteAllLines(tagErrorFilePath, tagged.ToArray());
                            }
                            else
                            {
                                File.Delete(tagErrorFilePath);
                            }
                        }
                        Debug.Log("Send log file successful! (DEV) " + desFilePath);
                    }
                } 
                else 
                {
                    Debug.LogWarning("Warning! send log file[" + errorFiles[i] + "] failed! " + www.error);
                }
            }
        }

        /// <summary>
        /// Applies the level filter, then drops an exact repeat of the previous condition and stack
        /// trace. An error or exception tags the session before the entry is written, even when
        /// file output is off. Each entry is wrapped in braces and ends with "},", so entries sit
        /// between CreateLogFile's "{ begin log" and Shutdown's end marker.
        /// </summary>
        private void HandleLog(string condition, string stackTrace, ELogLevel type)
        {
            if (!CanLogOutLevel(type))
                return;
            
            if (lastCondition == condition && lastStackTrace == stackTrace)
                return;
            
            lastCondition = condition;
            lastStackTrace = stackTrace;
            if (type == ELogLevel.eError || type == ELogLevel.eException)
            {
                CreateTagErrorLog();
            }
            
            string log = "{ condition : <" + condition + ">\nstackTrace : < " + stackTrace + "> },\n";
            cacheMsg.Add(log);
            if (CanLogOutMedia(ELogMedia.eLogFile))
            {
                WriteLog2File();
            }
            if (CanLogOutMedia(ELogMedia.eScreen))
            {
                WriteLog2Screen();
            }
            cacheMsg.Clear();
            ++count;
        }

        private void WriteLog2Screen()
        {
            for (int i = 0, imax = cacheMsg.Count; i < imax; ++i)
            {
                LogOnScreen.Inst().Add(cacheMsg[i]);
            }
        }
        
        /// <summary>
        /// Returns quietly when there is no writer: Start was not called, file media was off at
        /// Start, CreateLogFile failed, or Shutdown has run. AutoFlush, set in CreateLogFile,
        /// pushes each line to the file stream as it is written rather than waiting for Close.
        /// </summary>
        private void WriteLog2File()
        {            
            if (null == this.writer){
                return;
            }

            try{
                for (int i = 0, imax = cacheMsg.Count; i < imax; ++i)
                {
                    writer.WriteLine(cacheMsg[i]);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error! WriteLog2File() failed! Message: " + e.Message + "\nStack: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Unlike HandleLog, checks only the level mask; values other than the four single levels
        /// fall through without output.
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
            }
        }
        
        /// <summary>
        /// FileMode.Append creates the tag file if it is missing and adds a line otherwise. The
        /// flag is set only after a successful write, so a failed attempt is retried on the next
        /// error.
        /// </summary>
        private void CreateTagErrorLog()
        {
            if (tagErrorExist)
                return;
            try
            {
                FileStream tagStream = new FileStream(tagErrorFilePath, FileMode.Append);
                StreamWriter tagWriter = new StreamWriter(tagStream);
                tagWriter.WriteLine(logFileName);
                tagWriter.Close();
                tagStream.Close();
                tagErrorExist = true;
            }
            catch (Exception e)
            {
                Debug.LogError("error! CreateTagErrorLog() failed! Message:" + e.Message + "\nStack: " + e.StackTrace);
            }
        }
        
        /// <summary>
        /// The name is built from date and time parts without zero padding, so second 5 appears as
        /// "-5". A name reused within the same second is overwritten, because FileMode.Create
        /// truncates an existing file. If opening fails, writer stays null and file logging is
        /// skipped for the session.
        /// </summary>
        private void CreateLogFile()
        {
            DateTime now = DateTime.Now;
            logFileName = "report" + now.Year + "-" +now.Month + "-" +now.Day + "-" + now.Hour + "-" + now.Minute + "-" + now.Second + ".log";
            string logFilePath = logsDirectoryPath + logFileName;
            
            try 
            {
                outStream = new FileStream(logFilePath, FileMode.Create);
                writer = new StreamWriter(outStream);
                writer.AutoFlush = true;
                writer.Write("{ begin log -------\n");                
            } 
            catch (Exception e) 
            {
                Debug.LogError("error! CreateLogFile() failed! Message: " + e.Message + "\nStack: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Bit test on the mask: with level mask 0x03, eMessage and eWarning pass and eError (0x04)
        /// does not.
        /// </summary>
        private bool CanLogOutLevel(ELogLevel level)
        {
            return 0 != (this.curLogLevel & (int)level);
        }

        /// <summary>
        /// With media mask eLogFile|eScreen (0x06), HandleLog writes to both the file and the
        /// screen.
        /// </summary>
        private bool CanLogOutMedia(ELogMedia media)
        {
            return 0 != (this.curLogMedia & (int)media);
        }
    }
}
