using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share static state (the data folder, the dispatcher, the proxy), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welvavex.Tests
{
    internal static class Data
    {
        /// <summary>
        /// Points the data folder at a fresh one, reachable as a game starts, and returns it.
        /// </summary>
        public static string NewFolder()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("welvavex").FullName;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            return Application.persistentDataPath;
        }

        public static Exception Thrown()
        {
            try
            {
                throw new InvalidOperationException("thrown");
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
