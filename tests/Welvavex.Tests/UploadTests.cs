/*
 * Tests how LoggerImplForUnity uploads earlier sessions' reports at Start. A report named in
 * logs/tagError.txt is posted to the server's /report path and removed, and untagged reports are
 * deleted. Nothing leaves when canSendLogFile is false or nothing answers. StartWithoutReport
 * limits media to the console, so the Start under test adds no report of its own.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Welvavex.Base.Util;
using Welvavex.Base.Util.Impl;
using Xunit;

namespace Welvavex.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// A session that logs an error; returns its report.
        /// </summary>
        private static string ErrorSession()
        {
            LoggerImplForUnity logger = new LoggerImplForUnity();
            logger.Start();
            logger.LogError("the save is broken");
            logger.Shutdown();
            // The error session must leave exactly one report.
            return Assert.Single(Directory.GetFiles(Application.persistentDataPath + "/logs", "report*.log"));
        }

        /// <summary>
        /// Starts and shuts down a session that writes no report of its own.
        /// </summary>
        private static void StartWithoutReport(bool canSendLogFile)
        {
            LoggerImplForUnity logger = new LoggerImplForUnity();
            logger.canSendLogFile = canSendLogFile;
            // Console only, so this session writes no report and the logs folder holds only what
            // earlier sessions left.
            logger.SetLogMedia((int)ELogMedia.eConsoleWindow);
            logger.Start();
            logger.Shutdown();
        }

        [Fact]
        public async Task NextStartSendsTaggedReportsAndDeletesUntaggedOnes()
        {
            string dir = Data.NewFolder();
            string sent = File.ReadAllText(ErrorSession());
            File.WriteAllText(dir + "/logs/report2000-1-1-0-0-0.log", "not tagged");
            await using WebApplication server = await Data.StartServer();
            StartWithoutReport(true);
            // The server stores the gunzipped body, so equality shows the whole report arrived.
            Assert.Equal(sent, File.ReadAllText(Assert.Single(Directory.GetFiles(Data.Store(server)))));
            // The sent report, the untagged one and the tag file must all be gone from logs.
            Assert.Empty(Directory.GetFiles(dir + "/logs"));
        }

        [Fact]
        public async Task ReportsStayWhenSendingIsOffOrNothingAnswers()
        {
            string dir = Data.NewFolder();
            string report = ErrorSession();
            WebApplication server = await Data.StartServer();
            // Sending is off, so nothing reaches the running server.
            StartWithoutReport(false);
            Assert.Empty(Directory.GetFiles(Data.Store(server)));
            await server.DisposeAsync();
            // With the server disposed the post fails, so both the report and its tag must stay
            // for a later try.
            StartWithoutReport(true);
            Assert.True(File.Exists(report));
            Assert.True(File.Exists(dir + "/logs/tagError.txt"));
        }

        [Fact]
        public async Task ReportThatFailsAfterAnotherWasSentStaysTagged()
        {
            string dir = Data.NewFolder();
            Directory.CreateDirectory(dir + "/logs");
            string[] names = { "report2000-1-1-0-0-0.log", "report2000-1-1-0-0-1.log" };
            File.WriteAllLines(dir + "/logs/tagError.txt", names);
            File.WriteAllText(dir + "/logs/" + names[0], "sent");
            File.WriteAllText(dir + "/logs/" + names[1], "not sent");
            await using WebApplication server = await Data.StartServer();
            // Binding port 0 and then stopping yields a port where nothing listens, so a proxy
            // pointed there refuses connections.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebProxy nothingAnswers = new WebProxy("http://" + closed.LocalEndpoint);
            closed.Stop();
            // Once the first send logs its success, the default proxy is switched, so the post of
            // the second report fails.
            Application.LogCallback failNext = (condition, stackTrace, type) =>
            {
                if (condition.StartsWith("Send log file successful"))
                {
                    HttpClient.DefaultProxy = nothingAnswers;
                }
            };
            Application.logMessageReceived += failNext;
            StartWithoutReport(true);
            Application.logMessageReceived -= failNext;
            Assert.Single(Directory.GetFiles(Data.Store(server)));
            // Only the failed report's name remains in the tag file.
            Assert.Equal(new[] { names[1] }, File.ReadAllLines(dir + "/logs/tagError.txt"));
        }
    }
}
