using System.IO;
using Xunit;

namespace Kies.Plugin.CrashBroker.Tests
{
    public class JobTests
    {
        [Fact]
        public void CountsTheLogsWaitingOnThePC()
        {
            string pathPC = new RegistryMgr().PATH_PC;
            Directory.CreateDirectory(pathPC);
            foreach (string file in Directory.GetFiles(pathPC))
                File.Delete(file);
            File.WriteAllText(Path.Combine(pathPC, "a.log"), "a");
            File.WriteAllText(Path.Combine(pathPC, "b.log"), "b");

            Assert.Equal(2, new CrashBrokerForServer().GetLogCountFromPC());
        }
    }
}
