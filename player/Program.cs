using System;
using System.Diagnostics;
using System.Threading;
using StandIn;

namespace Player
{
    /// <summary>
    /// Starts the game as Unity would: registers the scenes, loads "Init" and runs the frame loop.
    /// With --frames N it runs N frames and quits; without, it runs in real time until stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            for (int i = 0; i < args.Length - 1; ++i)
            {
                if (args[i] == "--frames")
                {
                    frames = int.Parse(args[i + 1]);
                }
            }

            bool stop = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };

            Scenes.Start();
            Stopwatch clock = Stopwatch.StartNew();
            while (!stop && (frames < 0 || Host.FrameCount < frames))
            {
                Host.Step();
                if (frames < 0)
                {
                    int wait = (int)(Host.FrameCount * Host.FrameStep * 1000 - clock.ElapsedMilliseconds);
                    if (wait > 0)
                    {
                        Thread.Sleep(wait);
                    }
                }
            }
            Host.Quit();
            return 0;
        }
    }
}
