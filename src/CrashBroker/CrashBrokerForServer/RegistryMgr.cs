/*
 * Supplies upload endpoints, the FTP login and address, and local log paths. Server addresses are
 * chosen by device type.
 */
using System.IO;
using System;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Kies.Plugin.CrashBroker
{
	public class RegistryMgr
	{
        public enum DeviceType
        {
            UNKNOWN = 0,
            Aquila,
            SLP,
            Bada,
            Android,
            DEMO
        }

		public RegistryMgr()
		{
		}

		private const string SERVER_IP_SLP = "203.0.113.10";
        private const string SERVER_IP_BADA = "203.0.113.20";

        private const string Upload_SERVER_URL_SLP = @"http://updates.example/crash/CrashLogUpload.jsp";
        private const string Upload_SERVER_URL_BADA = @"http://updates.example/crash/BadaCrashLogUpload.jsp";

        public const string PATH_SETUP = "setup";

        internal static string GetFTPID()
		{
			return "<FTP_USER_ID>";
		}
		/// <summary>
		/// Uses the FTPAddress registry value when it is set, and otherwise the Aquila address.
		/// </summary>
		internal static string GetFTPAddress()
		{
            return Kies.Common.Util.RegistryManager.GetValue(string.Empty, "FTPAddress", GetFTPAddress(DeviceType.Aquila));
		}
		/// <summary>
		/// Aquila and SLP share one address and Bada has its own. Any other type falls back to a
		/// fixed literal.
		/// </summary>
		internal static string GetFTPAddress(DeviceType deviceType)
		{
            switch (deviceType)
            {
                case DeviceType.Aquila:
                case DeviceType.SLP:
                    return SERVER_IP_SLP;

                case DeviceType.Bada:
                    return SERVER_IP_BADA;

                default:
                    return "10.89.9.155";
            }
		}

  		/// <summary>
  		/// Builds a subfolder of the crash log folder named by today's date in yyyy-MM-dd form,
  		/// creating it if it is missing. Files sent on different days therefore land in separate
  		/// folders.
  		/// </summary>
  		internal static string GetPathPCBackup()
		{
            string ret = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Samsung\Kies\CrashBrokerLogs\" + DateTime.Today.ToString("yyyy-MM-dd");
			if(!Directory.Exists(ret))
			{
				Directory.CreateDirectory(ret);
			}
			return ret;
		}

        /// <summary>
        /// Only Bada gets its own upload URL. Every other type, including Android, DEMO and
        /// UNKNOWN, uses the SLP one.
        /// </summary>
        internal static string GetServerAddress(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.Aquila:
                case DeviceType.SLP:
                    return Upload_SERVER_URL_SLP;

                case DeviceType.Bada:
                    return Upload_SERVER_URL_BADA;

                default:
                    return Upload_SERVER_URL_SLP;
            }
        }

        /// <summary>
        /// Same folder as PCMgr.PATH_PC. The next two paths sit directly under the application data
        /// folder instead.
        /// </summary>
        public string PATH_PC = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Samsung\Kies\CrashBrokerLogs";
        public string PATH_PC_LOG = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CrashBrokerLogs\crashbroker_log";
        public string PATH_PC_BROKER = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CrashBrokerLogs\CrashBroker";
	}
}
