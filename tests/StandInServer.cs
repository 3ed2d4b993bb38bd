// The stand-in server (stubs/Server) as a child process of the test run, on two free loopback
// ports and a temporary data file. The ports are chosen and the game's settings (PLAYLAB_URL,
// PHOTON_SERVER, PHOTON_PORT) set when this assembly loads, before any test can create
// PlayLab.Instance or touch PhotonNetwork; the process starts on first Start() and can be stopped
// and started again on the same ports and data.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace GunGodz.Tests
{
    public static class StandInServer
    {
        public static int PlayLabPort { get; private set; }
        public static int PhotonPort { get; private set; }
        /// <summary>The PlayLab data file the server keeps.</summary>
        public static string DataFile => s_dataFile;
        private static string s_dataFile;
        private static Process s_process;

        [ModuleInitializer]
        internal static void PointTheGameAtIt()
        {
            PlayLabPort = FreePort();
            PhotonPort = FreePort();
            s_dataFile = Path.Combine(Path.GetTempPath(), $"gungodz-playlab-{Guid.NewGuid():N}.json");
            Environment.SetEnvironmentVariable("PLAYLAB_URL", $"http://127.0.0.1:{PlayLabPort}/");
            Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1");
            Environment.SetEnvironmentVariable("PHOTON_PORT", PhotonPort.ToString());
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { Stop(); File.Delete(s_dataFile); };
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the server unless it runs; returns once both parts print "listening".</summary>
        public static void Start()
        {
            if (s_process != null && !s_process.HasExited) return;
            string folder = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var arg in new[] { Path.Combine(folder, "GunGodz.Server.dll"), "--playlab-port", PlayLabPort.ToString(),
                "--photon-port", PhotonPort.ToString(), "--data", s_dataFile })
                start.ArgumentList.Add(arg);

            int listening = 0;
            var ready = new ManualResetEventSlim();
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            s_process = new Process { StartInfo = start };
            s_process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                log.Enqueue(e.Data);
                if (e.Data.Contains(" listening on ") && Interlocked.Increment(ref listening) == 2) ready.Set();
            };
            s_process.ErrorDataReceived += (s, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            s_process.Start();
            s_process.BeginOutputReadLine();
            s_process.BeginErrorReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
            {
                Stop();
                throw new InvalidOperationException("the stand-in server did not start:\n" + string.Join("\n", log));
            }
        }

        /// <summary>Ends the server process this fixture started.</summary>
        public static void Stop()
        {
            if (s_process == null) return;
            try { if (!s_process.HasExited) s_process.Kill(); s_process.WaitForExit(10000); }
            catch (InvalidOperationException) { }
            s_process.Dispose();
            s_process = null;
        }

        /// <summary>Runs engine frames, in real time, until the condition holds (the network is real).</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Engine.Tick(1f / 60f);
                Thread.Sleep(2);
            }
            return true;
        }
    }
}
