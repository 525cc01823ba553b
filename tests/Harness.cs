using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh engine (own data folder, no objects left from another test) and, when it boots,
    /// the start's own boot: the backend stand-in, EnvironmentConfig.json and the first scene's objects.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataFolder;

        protected GameTest()
        {
            EngineLoop.Reset();
            EngineLoop.LogToConsole = false;
            ResetProcessState();
            DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            EngineLoop.SetDataFolder(DataFolder);
        }

        /// <summary>
        /// What lives for the whole process in the game and its stand-ins and would carry one test's state into
        /// the next: loading tasks queued while no loading screen existed, the pub/sub hub, the signed-in
        /// Galaxy user and the keys held down.
        /// </summary>
        private static void ResetProcessState()
        {
            var pending = typeof(LansaLix.Loading.LoadingScreen).GetField("_pendingQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            pending.SetValue(null, Activator.CreateInstance(pending.FieldType, "Pending"));
            PubNubAPI.PubNubHub.Reset();
            Galaxy.Api.GalaxyStandIn.Reset();
            Input.ResetForTest();
        }

        /// <summary>Boots as the start does and runs the first frames.</summary>
        protected void Boot(int frames = 5)
        {
            Start.Program.Boot();
            Frames(frames);
        }

        protected static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        protected static void Frames(int count)
        {
            EngineLoop.RunFrames(count, 1f / 60f);
        }

        /// <summary>Steps frames until the condition holds, waiting real time for the backend stand-in's answers.</summary>
        protected static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                EngineLoop.Step(1f / 60f);
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            BackendStandIn.Stop();
            // The boot's log file is in the data folder: a record logged late must not make the folder again.
            LansaLix.Logging.Log.LogPath = null;
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
