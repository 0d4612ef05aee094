using System.Collections.Generic;
using UnityEngine;

namespace Welvavex.Base.Util
{
    /// <summary>
    /// The on-screen log: a MonoBehaviour, created on first use and kept across scenes, that keeps
    /// the latest entries and draws them in OnGUI.
    /// </summary>
    public class LogOnScreen : MonoBehaviour
    {
        private const int MAX_ENTRIES = 20;
        private static LogOnScreen inst;
        private Queue<string> entries = new Queue<string>();

        public static LogOnScreen Inst()
        {
            if (null == inst)
            {
                GameObject go = new GameObject("LogOnScreen");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<LogOnScreen>();
            }
            return inst;
        }

        public IEnumerable<string> Entries { get { return entries; } }

        public void Add(string entry)
        {
            entries.Enqueue(entry);
            if (entries.Count > MAX_ENTRIES)
            {
                entries.Dequeue();
            }
        }

        private void OnGUI()
        {
            foreach (string entry in entries)
            {
                GUILayout.Label(entry);
            }
        }
    }
}
