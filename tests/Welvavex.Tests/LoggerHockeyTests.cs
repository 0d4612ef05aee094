/*
 * Tests LoggerHockey through a subclass that supplies two header lines and the server address. The
 * tests check that each error within the level and media masks gets its own LogFile_*.log under
 * logs. They also check that Start or SendLogFile posts each file to the server's crash upload
 * path and then deletes it. Data.StartServer points HttpClient's default proxy at the server so
 * the posts reach it, and each test first takes a fresh data folder from Data.NewFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Welvavex.Base.Util;
using Welvavex.Base.Util.Impl;
using Xunit;

namespace Welvavex.Tests
{
    /// <summary>
    /// A game's LoggerHockey: two header lines, and the crash API at baseURL.
    /// </summary>
    internal class TestLoggerHockey : LoggerHockey
    {
        public string baseURL;

        protected override string GetBaseURL()
        {
            return baseURL;
        }

        protected override List<string> GetLogHeaders()
        {
            return new List<string> { "Package: test", "Version: 1" };
        }
    }

    public class LoggerHockeyTests
    {
        private static string[] CrashFiles()
        {
            // The tests read files[0] as the earlier entry, so sorting by name must follow the
            // order the entries were logged.
            string[] files = Directory.GetFiles(Application.persistentDataPath + "/logs", "LogFile_*.log");
            Array.Sort(files);
            return files;
        }

        private static string Stored(WebApplication server, string file)
        {
            // The upload is expected under the app id folder YOUR_HOCKEYAPP_APP_ID, with the crash
            // file's own name.
            return File.ReadAllText(Path.Combine(Data.Store(server), "YOUR_HOCKEYAPP_APP_ID", Path.GetFileName(file)));
        }

        private static TestLoggerHockey Logger(WebApplication server)
        {
            TestLoggerHockey logger = new TestLoggerHockey();
            // server.Urls has no trailing slash, and the base address must end in "/" so the
            // upload path can be appended to it.
            logger.baseURL = server.Urls.First() + "/";
            return logger;
        }

        private static Dictionary<string, string> ErrorSession()
        {
            TestLoggerHockey logger = new TestLoggerHockey();
            // With sending off, both errors stay on disk for a later Start; the 2 ms pause lets
            // the second error get a file of its own.
            logger.canSendLogFile = false;
            logger.Start();
            logger.LogError("first");
            Thread.Sleep(2);
            logger.LogError("second");
            logger.Shutdown();
            return CrashFiles().ToDictionary(file => file, File.ReadAllText);
        }

        [Fact]
        public void EachEntryGetsItsOwnCrashFileWithinTheMasks()
        {
            Data.NewFolder();
            TestLoggerHockey logger = new TestLoggerHockey();
            logger.canSendLogFile = false;
            // The level mask eError|eWarning drops the LogMsg; later the media mask is cut to the
            // console window, so the warning writes no file even though its level passes.
            logger.SetLogLevel((int)(ELogLevel.eError | ELogLevel.eWarning));
            logger.Start();
            logger.LogMsg("left out by level");
            // The same error is logged twice without a pause, yet the asserts below expect one
            // file that holds the text once.
            for (int i = 0; i < 2; ++i)
            {
                logger.LogError("first\nerror");
            }
            Thread.Sleep(2);
            logger.LogError("second");
            logger.SetLogMedia((int)ELogMedia.eConsoleWindow);
            logger.LogWarning("left out by media");
            logger.Shutdown();

            string[] files = CrashFiles();
            Assert.Equal(2, files.Length);
            string first = File.ReadAllText(files[0]);
            // The newline in the message is expected as a space, after the header lines and a
            // blank line, and the stack lines start with two spaces.
            Assert.StartsWith("Package: test\nVersion: 1\n\nerror: first error\n  at Welvavex.", first);
            Assert.Single(Regex.Matches(first, "first error"));
            Assert.StartsWith("Package: test\nVersion: 1\n\nerror: second\n  at ", File.ReadAllText(files[1]));
        }

        [Fact]
        public async Task StartSendsEveryCrashFileAndDeletesIt()
        {
            Data.NewFolder();
            Dictionary<string, string> sent = ErrorSession();
            // The server starts only after ErrorSession, so the files must wait on disk until this
            // Start sends them.
            await using WebApplication server = await Data.StartServer();
            TestLoggerHockey logger = Logger(server);
            logger.Start();
            logger.Shutdown();
            Assert.Equal(2, sent.Count);
            foreach (KeyValuePair<string, string> file in sent)
            {
                Assert.Equal(file.Value, Stored(server, file.Key));
                Assert.False(File.Exists(file.Key));
            }
        }

        [Fact]
        public async Task SendLogFileSendsDuringTheSession()
        {
            Data.NewFolder();
            await using WebApplication server = await Data.StartServer();
            TestLoggerHockey logger = Logger(server);
            logger.Start();
            logger.LogError("during the session");
            string file = Assert.Single(CrashFiles());
            string text = File.ReadAllText(file);
            // The folder is fresh, so Start had nothing to send; SendLogFile uploads the file
            // written during this session.
            logger.SendLogFile();
            logger.Shutdown();
            Assert.Equal(text, Stored(server, file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public async Task UploadSendsNothingUnconnectedCutsLongFilesAndDeletesFailedOnes()
        {
            string dir = Data.NewFolder();
            Directory.CreateDirectory(dir + "/logs");
            string big = dir + "/logs/LogFile_big.log";
            // The file holds 50,000 + 199,800 = 249,800 characters; the upload is expected to keep
            // only the last 199,800, after the headers and "[...]".
            string tail = new string('b', 199800);
            File.WriteAllText(big, new string('a', 50000) + tail);
            WebApplication server = await Data.StartServer();
            TestLoggerHockey logger = Logger(server);

            // NotReachable: Start must not send, so the file stays; carrier data counts as
            // reachable, and the next Start sends the file.
            Application.internetReachability = NetworkReachability.NotReachable;
            logger.Start();
            logger.Shutdown();
            Assert.True(File.Exists(big));

            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            logger.Start();
            logger.Shutdown();
            Assert.Equal("Package: test\nVersion: 1\n\n[...]" + tail, Stored(server, big));

            // With the server gone the post fails, and the test expects the failed file to be
            // deleted rather than kept.
            await server.DisposeAsync();
            File.WriteAllText(big, "not answered");
            logger.Start();
            logger.Shutdown();
            Assert.False(File.Exists(big));
        }
    }
}
