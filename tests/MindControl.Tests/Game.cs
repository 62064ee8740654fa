// Test helper: a fresh player in an empty save folder, started as play/ starts it.
using System;
using System.IO;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MindControl.Tests
{
    public class Game : IDisposable
    {
        public readonly Host Host = new Host();
        /// <summary>
        /// Each Game gets its own new folder, so saves from one test never reach another.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "mindcontrol-tests-" + Guid.NewGuid().ToString("N"));

        public Game()
        {
            // The variable is process-wide, so only one Game may be live at a time; the assembly
            // attribute runs the tests one by one.
            Environment.SetEnvironmentVariable("MINDCONTROL_DATA", dataDir);
            Engine.Reset();
        }

        public void Run(params string[] lines) { foreach (string l in lines) Host.Run(l); }

        // The tutorial (scene 2, free and never locked), built through the start's scene code, its loading screen past.
        public void Tutorial(int frames = 300)
        {
            Scenes.RegisterLayers();
            Scenes.RegisterBuildList();
            SceneManager.Load(Scenes.Tutorial);
            Host.Frames(frames);
        }

        public void Dispose()
        {
            Engine.Reset();
            // Game never creates the folder itself, so it only exists if the game wrote to it.
            if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
        }
    }
}
