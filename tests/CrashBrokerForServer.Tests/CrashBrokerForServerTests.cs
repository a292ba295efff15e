/*
 * Exercises CrashBrokerForServer against servers run on loopback by LocalServer: pyftpdlib for PC
 * logs and a Python script for the crash-report path. Each test fills a log folder with files
 * whose content is their own name and runs a send through Plugin.Send. It then checks what reached
 * the server's logs folder, what moved to the backup folder, what stayed behind, and what the
 * observer recorded. The plug-in finds the servers through the host's registry settings or the
 * default web proxy, and both are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Kies.Common.Util;
using Microsoft.Win32;
using Xunit;

namespace Kies.Plugin.CrashBroker.Tests
{
    public class CrashBrokerForServerTests
    {
        /// <summary>
        /// Arguments for python3: LocalServer.Start fills {0} with its port and {1} with its root,
        /// and -d serves that root, whose logs subfolder is where the tests look for uploaded
        /// files.
        /// </summary>
        const string FTP_SERVER = "-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u <FTP_USER_ID> -P <FTP_PASSWORD>";

        // PCMgr reads the region once: it starts empty in the host's settings, for the plug-in to fill.
        static CrashBrokerForServerTests()
        {
            // Runs once before the class's first test; the crash-report test later expects the
            // plug-in to have put the current region's two-letter code here.
            RegistryManager.SetValue<string>(string.Empty, "Region", string.Empty, RegistryValueKind.String);
        }

        /// <summary>
        /// The script is looked up next to the test assembly and gets the port and its server
        /// root's logs folder as arguments.
        /// </summary>
        static readonly string CCR_SERVER = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ccr_server.py") + " {0} {1}/logs";

        static void PointFtpAt(int port)
        {
            // Stored as host:port on loopback in the host's settings, where the plug-in reads the
            // FTP address.
            RegistryManager.SetValue<string>(string.Empty, "FTPAddress", "127.0.0.1:" + port, RegistryValueKind.String);
        }

        [Fact]
        public void CountsTheLogsWaitingOnThePC()
        {
            // PutLogsOnPC empties the PC folder first, so exactly these two files are counted.
            Plugin.PutLogsOnPC("a.log", "b.log");

            Assert.Equal(2, new CrashBrokerForServer().GetLogCountFromPC());
        }

        [Fact]
        public void SendsEveryPCLogOverFtpAndBacksItUp()
        {
            using (LocalServer ftp = new LocalServer().Start(FTP_SERVER))
            {
                PointFtpAt(ftp.Port);
                string[] logs = Plugin.PutLogsOnPC("one.log", "two.log");

                RecordingObserver observer = Plugin.Send(plugin => plugin.SendLogToServer());

                foreach (string log in logs)
                {
                    string name = Path.GetFileName(log);
                    Assert.Equal(name, File.ReadAllText(Path.Combine(ftp.Root, "logs", name)));
                    Assert.True(File.Exists(Path.Combine(RegistryMgr.GetPathPCBackup(), name)));
                    Assert.False(File.Exists(log));
                }
                // Two files give one update each, as 50 and then 100 percent.
                Assert.Equal(new[] { 50, 100 }, observer.Percents);
                Assert.Equal(1, observer.Finishes);
            }
        }

        [Fact]
        public void StopLeavesTheFilesNotYetStarted()
        {
            using (LocalServer ftp = new LocalServer().Start(FTP_SERVER))
            {
                PointFtpAt(ftp.Port);
                Plugin.PutLogsOnPC("one.log", "two.log");

                // The second action runs from the observer's first update, so the stop is asked
                // for once the first file is reported at 50 percent.
                RecordingObserver observer = Plugin.Send(plugin => plugin.SendLogToServer(), plugin => plugin.StopSendLogToServer());

                // Only the first file arrived; the second remains on the PC, and the finish is
                // still reported once.
                Assert.Single(Directory.GetFiles(Path.Combine(ftp.Root, "logs")));
                Assert.Equal(1, new CrashBrokerForServer().GetLogCountFromPC());
                Assert.Equal(new[] { 50 }, observer.Percents);
                Assert.Equal(1, observer.Finishes);
            }
        }

        [Fact]
        public void LogsStayOnThePCWhenNoFtpServerAnswers()
        {
            // FreePort closes its listener before returning, so nothing answers on this port and
            // the upload fails.
            PointFtpAt(LocalServer.FreePort());
            Plugin.PutLogsOnPC("one.log", "two.log");

            RecordingObserver observer = Plugin.Send(plugin => plugin.SendLogToServer());

            Assert.Equal(2, new CrashBrokerForServer().GetLogCountFromPC());
            Assert.Equal(1, observer.Finishes);
        }

        [Fact]
        public void GivesTheBadaAddressForBadaAndTheSlpAddressForEveryOtherType()
        {
            var plugin = new CrashBrokerForServer();

            Assert.Equal("http://updates.example/crash/BadaCrashLogUpload.jsp", plugin.GetServerAddress(RegistryMgr.DeviceType.Bada));
            foreach (RegistryMgr.DeviceType type in new[] { RegistryMgr.DeviceType.Aquila, RegistryMgr.DeviceType.SLP, RegistryMgr.DeviceType.Android, RegistryMgr.DeviceType.UNKNOWN })
                Assert.Equal("http://updates.example/crash/CrashLogUpload.jsp", plugin.GetServerAddress(type));
        }

        [Fact]
        public void SendsADevicesLogsToTheCrashReportServerAndBacksThemUp()
        {
            using (LocalServer ccr = new LocalServer().Start(CCR_SERVER))
            {
                // Makes the local script the default proxy, so it receives the plug-in's HTTP
                // requests whatever host the address names.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ccr.Port);
                var logFiles = new TransferCCRFileInfo { IMEI = "356938035643809", modelName = "GT-I9000" };
                // Device logs sit under the server root, so Dispose removes them with it.
                string[] logs = Plugin.PutLogs(Path.Combine(ccr.Root, "device"), "one.log", "two.log");
                logFiles.logFiles.AddRange(logs);

                RecordingObserver observer = Plugin.Send(plugin => plugin.SendLogToServer(logFiles));

                string region = RegistryManager.GetRegionTwoLetter();
                Assert.Equal(region, RegistryManager.GetValue(string.Empty, "Region", null));
                foreach (string log in logs)
                {
                    string kept = Path.Combine(ccr.Root, "logs", Path.GetFileName(log));
                    Assert.Equal(Path.GetFileName(log), File.ReadAllText(kept));
                    // The first set is the file's lines and the second must be a subset of it, so
                    // these four field lines must appear, and other fields are allowed.
                    Assert.Subset(new HashSet<string>(File.ReadAllLines(kept + ".fields")),
                        new HashSet<string> { "deviceID=356938035643809", "modelName=GT-I9000", "regionCode=" + region, "exceptionMessage=exceptionMessage" });
                    Assert.True(File.Exists(Path.Combine(RegistryMgr.GetPathPCBackup(), Path.GetFileName(log))));
                    Assert.False(File.Exists(log));
                }
                Assert.Equal(new[] { 50, 100 }, observer.Percents);
                Assert.Equal(1, observer.Finishes);
            }
        }

        [Fact]
        public void DeviceLogStaysWhenNoCrashReportServerAnswers()
        {
            // No server listens on this port, so the request through the proxy fails.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + LocalServer.FreePort());
            var logFiles = new TransferCCRFileInfo { IMEI = "356938035643809", modelName = "GT-I9000" };
            // A fresh temporary folder, removed at the end of the test because no LocalServer owns
            // it.
            string[] logs = Plugin.PutLogs(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), "one.log");
            logFiles.logFiles.AddRange(logs);

            RecordingObserver observer = Plugin.Send(plugin => plugin.SendLogToServer(logFiles));

            // A failed upload leaves the device log where it was.
            Assert.True(File.Exists(logs[0]));
            Assert.Equal(1, observer.Finishes);
            Directory.Delete(Path.GetDirectoryName(logs[0]), true);
        }
    }
}
