/*
 * Checks that IsRegistered gives false both when the licence server refuses and when the call
 * fails. Settings are reloaded afterwards, so the changed serial number and address do not carry
 * over to other tests.
 */
using ActionRunner.ProductRegistration;
using ActionRunner.Properties;
using Xunit;

namespace ActionRunner.Tests
{
    [Collection("Settings")]
    public class RegistrationTests
    {
        [Fact]
        public void LicenceServerRefusalLeavesTheProgramUnregistered()
        {
            // Starts an in-process listener that answers every request with a refusal.
            var listener = LicenceServer.Program.Start("http://localhost:8731/");
            try
            {
                Assert.False(new RegistrationService().RegisterActionRunner("1234-5678"));
                Settings.Default.SerialNumber = "1234-5678";
                Assert.False(new Registration().IsRegistered);
            }
            finally
            {
                Settings.Default.Reload();
                listener.Close();
            }
        }

        [Fact]
        public void UnreachableLicenceServerGivesUnregistered()
        {
            Settings.Default.SerialNumber = "1234-5678";
            // The indexer replaces the service address for this process only, until Reload.
            Settings.Default["ActionRunner_ProductRegistration_RegistrationService"] = "http://localhost:1/RegistrationService.asmx";
            try
            {
                Assert.False(new Registration().IsRegistered);
            }
            finally
            {
                Settings.Default.Reload();
            }
        }
    }
}
