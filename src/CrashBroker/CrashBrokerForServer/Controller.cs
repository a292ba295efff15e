/*
 * Forwards crash-log counting, the start and stop of uploads, and observer registration to the
 * shared PCMgr instance, and server address lookup to RegistryMgr. Callers only go through this
 * class.
 */
using Kies.Interface.DeviceDataService;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Kies.Plugin.CrashBroker
{
    public class CrashBrokerForServer : ICrashBrokerForServer
    {
        #region Constructor
        public CrashBrokerForServer()
        {
        }
        #endregion

        #region function
        public int GetLogCountFromPC()
        {
            return PCMgr.GetInstance().CountLogFile();
        }

        /// <summary>
        /// Starts the FTP upload of the files at the top of the log folder on a background thread
        /// and returns at once.
        /// </summary>
        public void SendLogToServer()
        {
            PCMgr.GetInstance().startTransmitLogFileThread();
        }

        /// <summary>
        /// Starts the HTTP upload of the listed paths on a background thread instead.
        /// </summary>
        public void SendLogToServer(TransferCCRFileInfo logFiles)
        {
            PCMgr.GetInstance().startTransmitLogFileThread(logFiles);
        }

        /// <summary>
        /// Clears the send flag, so the worker finishes its current file and stops before the next
        /// one.
        /// </summary>
        public void StopSendLogToServer()
        {
            PCMgr.GetInstance().setFlag(false);
        }

        public void RegisterObserver(IObserver observer)
        {
            PCMgr.GetInstance().registerObserver(observer);
        }

        public void RemoveObserver(IObserver observer)
        {
            PCMgr.GetInstance().removeObserver(observer);
        }
        #endregion
        public string GetServerAddress(RegistryMgr.DeviceType deviceType)
        {
            return RegistryMgr.GetServerAddress(deviceType);
        }

    }

}
