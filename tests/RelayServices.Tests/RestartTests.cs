/*
 * Runs the built restart program with the arguments the Services page uses and checks that
 * systemctl was asked to restart the relay service and that one log file records the restart.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace RelayServices.Tests
{
    public class RestartTests
    {
        [Fact]
        public void RestartFromServicesPageArgumentsReachesSystemctl()
        {
            var dir = Repo.NewTempDir();

            // The Services page starts the program as "relay restart <pid>".
            Repo.RunWithStubs(dir, "RelayServices.Restart.dll", "relay", "restart", "4242");

            Assert.Contains("restart lanvolix_relay.service", File.ReadAllLines(Path.Combine(dir, "systemctl", "requests.log")));
            var log = Directory.GetFiles(Path.Combine(dir, "logs")).Single();
            Assert.Contains("Restarting", File.ReadAllText(log));
        }
    }
}
