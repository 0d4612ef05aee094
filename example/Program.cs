using System;
using UnityEngine;
using Welvavex.Base.Util;
using Welvavex.Base.Util.Impl;

namespace Example
{
    /// <summary>
    /// Does a game's part: points the data folder at the first argument, starts a logger, logs one
    /// entry of each kind and shuts the logger down.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Application.persistentDataPath = args[0];
            ILogger logger = new LoggerImplForUnity();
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
