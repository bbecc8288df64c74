// Stand-in for the game engine's scene loading: a scene is what the start registered under its name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        internal static string _pending;
        static Scene _active;

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void AddScene(string sceneName, Action build)
        {
            _scenes[sceneName] = build;
        }

        /// <summary>
        /// Loads at the end of the frame: every object not kept by DontDestroyOnLoad is destroyed,
        /// then the scene is built.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            _pending = sceneName;
        }

        internal static bool LoadPending()
        {
            if (_pending == null) return false;
            string sceneName = _pending;
            _pending = null;
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null && !go._kept) Object.Destroy(go);
            }
            _active.name = sceneName;
            _scenes[sceneName]();
            return true;
        }
    }
}
