// Plain stand-in for the Unity engine's objects: no scene, no frame loop and no renderer here.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in for Unity's Object.
    /// </summary>
    public class Object
    {
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    /// <summary>
    /// Stand-in for Unity's GameObject: AddComponent makes the component.
    /// </summary>
    public class GameObject : Object
    {
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour
        {
            return Activator.CreateInstance<T>();
        }
    }

    /// <summary>
    /// Stand-in for Unity's MonoBehaviour: with no frame loop, a coroutine is stepped to its end
    /// before StartCoroutine returns.
    /// </summary>
    public class MonoBehaviour : Object
    {
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    /// <summary>
    /// Stand-in for Unity's GUILayout: there is no renderer, so nothing is drawn.
    /// </summary>
    public static class GUILayout
    {
        public static void Label(string text)
        {
        }
    }
}
