// Stand-in for the game engine's main loop: the start runs one frame at a time.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> _new = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _live = new List<MonoBehaviour>();
        public static int frameCount;

        /// <summary>
        /// One frame of the given seconds: Awake then Start on new behaviours, Update on active ones,
        /// coroutines, then a pending scene load (whose behaviours are started at once).
        /// </summary>
        public static void RunFrame(float seconds = 0f)
        {
            frameCount++;
            StartNew();
            _live.RemoveAll(b => b._destroyed);
            foreach (MonoBehaviour b in _live.ToArray())
            {
                if (IsRunning(b)) Call(b, "Update");
            }
            foreach (MonoBehaviour b in _live.ToArray())
            {
                if (!IsRunning(b)) continue;
                foreach (Coroutine c in b._coroutines.ToArray())
                {
                    if (c._startFrame != frameCount) c.Step(seconds * Time.timeScale);
                }
                b._coroutines.RemoveAll(c => c._done);
            }
            if (SceneManager.LoadPending()) StartNew();
        }

        /// <summary>
        /// Destroys every object, kept ones too, and drops a pending load: a new world for a test.
        /// </summary>
        public static void Reset()
        {
            SceneManager._pending = null;
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null) Object.Destroy(go);
            }
            _new.Clear();
            _live.Clear();
            Time.timeScale = 1f;
        }

        static bool IsRunning(MonoBehaviour b)
        {
            return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        static void StartNew()
        {
            List<MonoBehaviour> ready = _new.FindAll(b => !b._destroyed && b.gameObject.activeInHierarchy);
            _new.RemoveAll(b => ready.Contains(b) || b._destroyed);
            foreach (MonoBehaviour b in ready)
            {
                if (b._destroyed) continue;
                b._awoken = true;
                _live.Add(b);
                Call(b, "Awake");
            }
            foreach (MonoBehaviour b in ready)
            {
                if (IsRunning(b)) Call(b, "Start");
            }
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (m == null) return;
            try
            {
                m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
