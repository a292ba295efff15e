// Stand-in for the Kies host's assembly: the host's interface for the CrashBroker plug-in.
namespace Kies.Interface.DeviceDataService
{
    public interface ICrashBrokerForServer
    {
        int GetLogCountFromPC();
        void SendLogToServer();
        void StopSendLogToServer();
    }
}
