// Stands in for the Unity player: it opens the start scene (a GameObject holding the game's
// loader behaviour), runs one frame after another, and ends after the given number of frames,
// on Ctrl+C, or when the game quits. Debug.Log prints the game's log to the console.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// The loader behaviour the start scene holds, bound by name as a scene binds its scripts.
        /// </summary>
        private const string cLoaderType = "EVVONEX.Core.Loader.RTSLoader, Game";

        private const int cFrameMilliseconds = 33;

        /// <summary>
        /// host [frames]: without a number of frames it runs until asked to stop.
        /// </summary>
        public static int Main(string[] args)
        {
            int frames = 0;
            if (args.Length > 0 && (!int.TryParse(args[0], out frames) || frames < 0))
            {
                Console.Error.WriteLine("usage: host [frames]");
                return 2;
            }

            Type loader = Type.GetType(cLoaderType);
            if (loader == null)
            {
                Console.Error.WriteLine("The game's loader " + cLoaderType + " is not in the build (see Game.csproj).");
                return 1;
            }

            bool stop = false;
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop = true;
            };

            new GameObject("Loader").AddComponent(loader);

            Stopwatch clock = Stopwatch.StartNew();
            float last = 0f;
            for (int frame = 0; (frames == 0 || frame < frames) && !stop && !Application.quitRequested; frame++)
            {
                Thread.Sleep(cFrameMilliseconds);
                float now = (float)clock.Elapsed.TotalSeconds;
                EngineLoop.Step(now - last);
                last = now;
            }

            // The player quits: Unity writes the settings (the device's player id among them) for the next start.
            PlayerPrefs.Save();
            return 0;
        }
    }
}
