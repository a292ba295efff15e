/*
 * Carries the file paths and device details for one HTTP upload batch.
 */
using System.Collections.Generic;

namespace Kies.Plugin.CrashBroker
{
    public class TransferCCRFileInfo
    {
        public List<string> logFiles = new List<string>();
        public string serverURL = string.Empty;
        public string IMEI = string.Empty;
        public string modelName = string.Empty;
    }
}
