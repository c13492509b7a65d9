// Stand-in for the Unity engine (not the engine): scenes and scene loading requests.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    internal sealed class SceneData
    {
        public string name;
    }

    public struct Scene
    {
        internal static readonly SceneData DontDestroyOnLoadData = new SceneData { name = "DontDestroyOnLoad" };
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return GameObject.all.Where(g => g && g.transform.parent == null && g.sceneData == d).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static SceneData active;
        internal static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(active);
        /// <summary>
        /// The name is only stored for the host and never checked, unlike Unity, which logs an
        /// error for a scene not in the build.
        /// </summary>
        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void RaiseSceneLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        internal static void Clear()
        {
            sceneLoaded = null;
            active = null;
            pending = null;
        }
    }
}
