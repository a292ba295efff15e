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
            int logCount = -1;
            logCount = PCMgr.GetInstance().CountLogFile();
            return logCount;
        }

        public void SendLogToServer()
        {
            PCMgr.GetInstance().startTransmitLogFileThread();
        }

        public void SendLogToServer(TransferCCRFileInfo logFiles)
        {
            PCMgr.GetInstance().startTransmitLogFileThread(logFiles);
        }

        public void StopSendLogToServer()
        {
            PCMgr.GetInstance().setFlag(false);
        }
        #endregion
        public string GetServerAddress(RegistryMgr.DeviceType deviceType)
        {
            return RegistryMgr.GetServerAddress(deviceType);
        }

    }

}
