/*
 * Helpers for the plug-in tests: RecordingObserver keeps what the plug-in reports, and LocalServer
 * runs a python3 server on a free loopback port with a temporary root of its own. Plugin prepares
 * log folders and runs one send to its end. Send registers the observer, starts the send, waits up
 * to two minutes for the finish signal, and removes the observer in a finally block, so it is
 * removed even when the wait fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Kies.Plugin.CrashBroker.Tests
{
    /// <summary>
    /// Keeps every reported percent in order and counts finishes; Finished stays set after the
    /// first finish, so waiting on it also returns when the finish came before the wait.
    /// </summary>
    class RecordingObserver : IObserver
    {
        public readonly List<int> Percents = new List<int>();
        public int Finishes;
        public readonly ManualResetEvent Finished = new ManualResetEvent(false);
        /// <summary>
        /// An empty delegate by default, so update can call it without a null check.
        /// </summary>
        public Action OnUpdate = delegate { };

        public void update(int PercentOfSend, string LogPath)
        {
            Percents.Add(PercentOfSend);
            OnUpdate();
        }

        public void updateObserversOfFinish()
        {
            Finishes++;
            Finished.Set();
        }
    }

    // A server the test starts on 127.0.0.1 on a free port, with a folder of its own, and ends.
    class LocalServer : IDisposable
    {
        /// <summary>
        /// The port is chosen when the object is built, before Start passes it to the server on its
        /// command line.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Process process;

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 lets the system choose a free port; reading the endpoint gives
            // that number, and stopping the listener frees it for the server.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public LocalServer Start(string arguments)
        {
            // Created before the server starts, so uploads have somewhere to go and tests can list
            // the folder even when nothing arrived.
            Directory.CreateDirectory(Path.Combine(Root, "logs"));
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format(arguments, Port, Root)) { UseShellExecute = false });
            // Tries to connect up to 100 times, 100 ms apart (about 10 seconds); returning this
            // lets callers write new LocalServer().Start(...) inside a using.
            for (int wait = 0; wait < 100; wait++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return this; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("server did not start: " + arguments);
        }

        public void Dispose()
        {
            process.Kill();
            // Waits for the process to end before its root folder is deleted.
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    static class Plugin
    {
        public static string[] PutLogsOnPC(params string[] names)
        {
            return PutLogs(new RegistryMgr().PATH_PC, names);
        }

        // Empties the folder and today's backup folder, then puts logs named after their content in the folder.
        public static string[] PutLogs(string folder, params string[] names)
        {
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(folder))
                File.Delete(file);
            // Clears the backup folder as well, so the backup checks only see files from the
            // current test.
            foreach (string file in Directory.GetFiles(RegistryMgr.GetPathPCBackup()))
                File.Delete(file);
            var logs = new List<string>();
            foreach (string name in names)
            {
                logs.Add(Path.Combine(folder, name));
                // Each file's content is its own name, which tests compare with the copy that
                // reached the server.
                File.WriteAllText(logs[logs.Count - 1], name);
            }
            return logs.ToArray();
        }

        // Starts a send through the plug-in with a recording observer and waits for its finish.
        public static RecordingObserver Send(Action<CrashBrokerForServer> send, Action<CrashBrokerForServer> onUpdate = null)
        {
            var plugin = new CrashBrokerForServer();
            var observer = new RecordingObserver();
            if (onUpdate != null)
                observer.OnUpdate = () => onUpdate(plugin);
            plugin.RegisterObserver(observer);
            try
            {
                send(plugin);
                // Fails the test if no finish arrives within 120 seconds.
                Assert.True(observer.Finished.WaitOne(TimeSpan.FromSeconds(120)), "the send did not finish");
            }
            finally
            {
                plugin.RemoveObserver(observer);
            }
            return observer;
        }
    }
}
