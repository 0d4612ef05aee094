using System.Collections;
using UnityEngine;

namespace Welvavex.Base.Util
{
    /// <summary>
    /// Runs a routine as a Unity coroutine on a hidden MonoBehaviour, created on first use and kept
    /// across scenes, so code that is no MonoBehaviour can start one.
    /// </summary>
    public class RunCoroutine : MonoBehaviour
    {
        private static RunCoroutine inst;

        public static void Run(IEnumerator routine)
        {
            if (null == inst)
            {
                GameObject go = new GameObject("RunCoroutine");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<RunCoroutine>();
            }
            inst.StartCoroutine(routine);
        }
    }
}
