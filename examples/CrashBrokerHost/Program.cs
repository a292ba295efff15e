// Does the host's part and no more: creates the plug-in, hands it an observer, makes sure the PC log folder exists,
// and calls the plug-in once for each typed command.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Kies.Interface.DeviceDataService;
using Kies.Plugin.CrashBroker;

namespace CrashBrokerHost
{
    /// <summary>
    /// Program drives the plug-in from console commands and is also the observer that receives its
    /// progress and finish reports.
    /// </summary>
    class Program : IObserver
    {
        /// <summary>
        /// Starts signaled, so quitting without any send does not block at the final WaitOne; each
        /// send resets it and the finish report sets it again.
        /// </summary>
        readonly ManualResetEvent idle = new ManualResetEvent(true);

        public void update(int PercentOfSend, string LogPath)
        {
            Console.WriteLine("sent {0}%: {1}", PercentOfSend, LogPath);
        }

        public void updateObserversOfFinish()
        {
            Console.WriteLine("send finished");
            idle.Set();
        }

        static void Main()
        {
            // Creates the PC log folder before any command, so count and send find it present.
            Directory.CreateDirectory(new RegistryMgr().PATH_PC);
            var plugin = new CrashBrokerForServer();
            ICrashBrokerForServer host = plugin;
            var program = new Program();
            plugin.RegisterObserver(program);

            string line;
            // Stops at end of input, when ReadLine returns null, or at a line reading quit.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // A blank line gives an empty array, so FirstOrDefault returns null and the
                // default branch prints the help.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "count":
                        Console.WriteLine(host.GetLogCountFromPC());
                        break;
                    case "send":
                        // Reset comes before the send, so a finish reported during the call is not
                        // erased.
                        program.idle.Reset();
                        host.SendLogToServer();
                        break;
                    // Needs IMEI, model and at least one file, e.g. "send-files X Y a.log" splits
                    // into 4 words.
                    case "send-files" when words.Length > 3:
                        var logFiles = new TransferCCRFileInfo { IMEI = words[1], modelName = words[2] };
                        logFiles.logFiles.AddRange(words.Skip(3));
                        program.idle.Reset();
                        plugin.SendLogToServer(logFiles);
                        break;
                    case "stop":
                        host.StopSendLogToServer();
                        break;
                    case "address" when words.Length == 2:
                        // Parses the type ignoring case, so "address bada" gives DeviceType.Bada;
                        // an unknown name throws and ends the program because nothing catches it.
                        Console.WriteLine(plugin.GetServerAddress((RegistryMgr.DeviceType)Enum.Parse(typeof(RegistryMgr.DeviceType), words[1], true)));
                        break;
                    default:
                        Console.WriteLine("commands: count | send | send-files IMEI MODEL FILE... | stop | address DEVICETYPE | quit");
                        break;
                }
            }
            // Keeps the process alive until a started send reports its finish.
            program.idle.WaitOne();
        }
    }
}
