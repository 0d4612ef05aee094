using System;
using System.Collections.Generic;
using UnityEngine;
using Welvavex.Base.Util;
using Welvavex.Base.Util.Impl;

namespace Example
{
    /// <summary>
    /// A game's LoggerHockey: a few header lines, and the crash API at the address it is given.
    /// </summary>
    public class GameLoggerHockey : LoggerHockey
    {
        private string baseURL;

        public GameLoggerHockey(string baseURL)
        {
            this.baseURL = baseURL;
        }

        protected override string GetBaseURL()
        {
            return baseURL;
        }

        protected override List<string> GetLogHeaders()
        {
            return new List<string> { "Package: " + packId, "Version: 1.0", "OS: " + Environment.OSVersion, "Model: " + SystemInfo.deviceName };
        }
    }

    /// <summary>
    /// Does a game's part: points the data folder at the first argument, starts a logger, logs one
    /// entry of each kind and shuts the logger down. With a second argument, the logger is a
    /// LoggerHockey that posts to that base address (ending in "/").
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Application.persistentDataPath = args[0];
            ILogger logger = args.Length > 1 ? (ILogger)new GameLoggerHockey(args[1]) : new LoggerImplForUnity();
            logger.Start();
            logger.LogMsg("the game starts");
            logger.LogWarning("low on memory");
            logger.LogError("a save file is broken");
            try
            {
                throw new InvalidOperationException("nothing to load");
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }
            logger.Assert(false, "the player has a name");
            Debug.Log("logged through Unity's Debug directly");
            logger.Shutdown();
        }
    }
}
