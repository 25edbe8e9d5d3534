// Stand-in for Unity's UnityEngine.SceneManagement: engine scenes are not written, so a scene load gives an empty scene.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) => this.name = name;

        public string name { get; }

        public bool isLoaded => name != null;

        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        /// <summary>Loads the (empty) scene at once: a Single load destroys all but the DontDestroyOnLoad objects.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Player.LoadScene(sceneName, mode);

        /// <summary>Loads the (empty) scene on the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            Player.NextFrame(() =>
            {
                Player.LoadScene(sceneName, mode);
                operation.Complete();
            });
            return operation;
        }
    }
}
