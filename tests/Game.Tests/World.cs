using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>A fresh stand-in world per test: its own save folder, frame 0, a seeded Random.</summary>
    public static class World
    {
        public static string Start(int seed = 1, string folder = null)
        {
            Player.Reset();
            folder ??= Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, folder);
            UnityEngine.Random.InitState(seed);
            return folder;
        }
    }
}
