// The start: does what Unity does when the first scene opens, runs the player loop, then quits as Unity does.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var frames = args.Length > 0 ? int.Parse(args[0]) : 1800;
            var game = typeof(GameCode.Game).Assembly;

            Player.Reset();
            Player.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.BeforeSceneLoad, game);
            LoadFirstScene();
            Player.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.AfterSceneLoad, game);

            Player.RunFrames(frames);
            Player.Quit();
            return 0;
        }

        /// <summary>The first scene holds one object, "Game", with the Game component and its dontDestroyOnLoad flag set.</summary>
        private static void LoadFirstScene()
        {
            var sceneObject = new GameObject("Game");
            sceneObject.SetActive(false);
            var component = sceneObject.AddComponent<GameCode.Game>();
            typeof(Core.Singleton<GameCode.Game>)
                .GetField("dontDestroyOnLoad", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(component, true);
            sceneObject.SetActive(true);
        }
    }
}
