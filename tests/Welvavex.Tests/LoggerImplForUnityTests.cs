/*
 * Tests LoggerImplForUnity against the text report it writes under logs. A session gives one
 * report framed by begin and end lines, and entries from the logger's own calls and from Debug are
 * each written once. Other tests cover the level and media masks, the tagError.txt file and the
 * on-screen log. The last test runs for both loggers and records through
 * Application.logMessageReceived the LogType each call raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Welvavex.Base.Util;
using Welvavex.Base.Util.Impl;
using Xunit;

namespace Welvavex.Tests
{
    public class LoggerImplForUnityTests
    {
        private static string Report(string dir)
        {
            // Assert.Single also checks that the session wrote exactly one report.
            return Assert.Single(Directory.GetFiles(dir + "/logs", "report*.log"));
        }

        [Fact]
        public void SessionWritesEachEntryOnceBetweenBeginAndEnd()
        {
            string dir = Data.NewFolder();
            LoggerImplForUnity logger = new LoggerImplForUnity();
            logger.Start();
            Debug.Log("direct");
            for (int i = 0; i < 2; ++i)
            {
                // Logged twice, but the Regex count below expects the text once.
                logger.LogMsg("twice");
            }
            logger.LogWarning("careful");
            logger.Assert(false, "broken");
            logger.Shutdown();

            // The name is report, then a date and time: the year in four digits and five more
            // parts of one or two digits, as in report2000-1-1-0-0-0.log.
            Assert.Matches(@"/report\d{4}(-\d{1,2}){5}\.log$", Report(dir));
            string text = File.ReadAllText(Report(dir));
            // Debug.Log reaches the report as the bare condition <direct>, without the msg: prefix
            // that LogMsg adds.
            Assert.StartsWith("{ begin log -------\n{ condition : <direct>\nstackTrace : < ", text);
            Assert.Single(Regex.Matches(text, "msg:\ntwice"));
            Assert.Contains("{ condition : <warning:\ncareful>", text);
            // A failed Assert is written to the report with the error: prefix.
            Assert.Contains("{ condition : <error:broken\n", text);
            Assert.Matches(@"\n\s*end log \([\d-]+\)\}\n$", text);
        }

        [Fact]
        public void LevelAndMediaMasksLeaveEntriesOut()
        {
            string dir = Data.NewFolder();
            LoggerImplForUnity logger = new LoggerImplForUnity();
            // Only eError passes, whether the warning comes from the logger or from Debug
            // directly.
            logger.SetLogLevel((int)ELogLevel.eError);
            logger.Start();
            logger.LogWarning("hidden");
            Debug.LogWarning("hidden too");
            Debug.LogError("shown");
            logger.Shutdown();
            string text = File.ReadAllText(Report(dir));
            Assert.DoesNotContain("hidden", text);
            Assert.Contains("shown", text);

            dir = Data.NewFolder();
            logger = new LoggerImplForUnity();
            // Without eLogFile in the media mask, no report file is created at all.
            logger.SetLogMedia((int)(ELogMedia.eConsoleWindow | ELogMedia.eScreen));
            logger.Start();
            logger.LogError("no file");
            logger.Shutdown();
            Assert.Empty(Directory.GetFiles(dir + "/logs", "report*.log"));
        }

        [Fact]
        public void FirstErrorTagsSessionOnceAndIsOnDiskBeforeShutdownAndStartWithoutTagDeletesOlderReports()
        {
            string dir = Data.NewFolder();
            Directory.CreateDirectory(dir + "/logs");
            // An untagged report from an earlier session must be gone after Start, or the
            // single-report checks below would fail.
            File.WriteAllText(dir + "/logs/report2000-1-1-0-0-0.log", "older");
            LoggerImplForUnity logger = new LoggerImplForUnity();
            logger.Start();
            logger.LogError("first");
            logger.LogException(Data.Thrown());
            // The file is read while the logger still holds it open, which FileShare.ReadWrite
            // allows, to show the entries reach disk before Shutdown.
            using (FileStream unclosed = new FileStream(Report(dir), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                string written = new StreamReader(unclosed).ReadToEnd();
                Assert.Contains("exception end------\n>", written);
                Assert.EndsWith("> },\n\n", written);
            }
            logger.Shutdown();
            string report = Path.GetFileName(Report(dir));
            // The tag file names this session's report once, though two error-level entries were
            // logged.
            Assert.Equal(new[] { report }, File.ReadAllLines(dir + "/logs/tagError.txt"));
        }

        [Fact]
        public void ScreenMediaSendsEntriesToOnScreenLog()
        {
            Data.NewFolder();
            LoggerImplForUnity logger = new LoggerImplForUnity();
            logger.Start();
            logger.LogMsg("on screen");
            // With media cut to eLogFile, later entries skip the screen; LogOnScreen keeps only
            // the latest 20 entries.
            logger.SetLogMedia((int)ELogMedia.eLogFile);
            logger.LogMsg("off screen");
            logger.Shutdown();
            string entries = string.Join("", LogOnScreen.Inst().Entries);
            Assert.Contains("msg:\non screen", entries);
            Assert.DoesNotContain("off screen", entries);
        }

        public static IEnumerable<object[]> Loggers()
        {
            yield return new object[] { typeof(LoggerImplForUnity) };
            yield return new object[] { typeof(TestLoggerHockey) };
        }

        [Theory]
        [MemberData(nameof(Loggers))]
        public void ConsolePrintsEachCallAtItsLevelWithinTheMask(Type loggerType)
        {
            Data.NewFolder();
            // Start is never called; console output is expected without a session.
            ILogger logger = (ILogger)Activator.CreateInstance(loggerType);
            List<LogType> types = new List<LogType>();
            // Records the LogType of every Debug call the logger makes.
            Application.LogCallback record = (condition, stackTrace, type) => types.Add(type);
            Application.logMessageReceived += record;
            logger.LogMsg("m");
            logger.LogWarning("w");
            logger.LogError("e");
            logger.LogException(Data.Thrown());
            // Assert returns its condition.
            Assert.False(logger.Assert(false, "a"));
            Assert.True(logger.Assert(true, "b"));
            // With only eMessage allowed, the second warning, error and failed assert raise
            // nothing.
            logger.SetLogLevel((int)ELogLevel.eMessage);
            logger.LogWarning("w");
            logger.LogError("e");
            logger.Assert(false);
            Application.logMessageReceived -= record;
            // The exception goes out as Error and the failed Assert as Warning; the passing Assert
            // raises nothing, which leaves five types.
            Assert.Equal(new[] { LogType.Log, LogType.Warning, LogType.Error, LogType.Error, LogType.Warning }, types);
        }
    }
}
