using System.IO;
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
            return Assert.Single(Directory.GetFiles(Application.persistentDataPath + "/logs", "report*.log"));
        }

        /// <summary>
        /// Starts and shuts down a session that writes no report of its own.
        /// </summary>
        private static void StartWithoutReport(bool canSendLogFile)
        {
            LoggerImplForUnity logger = new LoggerImplForUnity();
            logger.canSendLogFile = canSendLogFile;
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
            Assert.Equal(sent, File.ReadAllText(Assert.Single(Directory.GetFiles(Data.Store(server)))));
            Assert.Empty(Directory.GetFiles(dir + "/logs"));
        }

        [Fact]
        public async Task ReportsStayWhenSendingIsOffOrNothingAnswers()
        {
            string dir = Data.NewFolder();
            string report = ErrorSession();
            WebApplication server = await Data.StartServer();
            StartWithoutReport(false);
            Assert.Empty(Directory.GetFiles(Data.Store(server)));
            await server.DisposeAsync();
            StartWithoutReport(true);
            Assert.True(File.Exists(report));
            Assert.True(File.Exists(dir + "/logs/tagError.txt"));
        }
    }
}
