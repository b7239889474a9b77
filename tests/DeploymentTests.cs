/*
 * Runs the Sample block's deployment and undeployment against a scratch copy of stubs/sample and
 * checks the console log and the state files left behind. Tests that use Scratch run in a fresh
 * temporary working directory with the console captured. They call the controller directly, or the
 * program's Main through Scratch.Run. AssertInOrder checks that log lines appear in sequence, and
 * the XML files show the final state of the hosts, catalog, GAC folder and binding files.
 */
using System.ComponentModel;
using System.Configuration;
using System.IO;
using GalriDex.BizTalkDeployment.ConsoleApp;
using GalriDex.BizTalkDeployment.Core;
using GalriDex.BizTalkDeployment.Core.Providers;
using Xunit;

namespace GalriDex.BizTalkDeployment.Tests
{
    public class DeploymentTests
    {
        // The Sample block's controller, with the binding file handlers attached as EntryPoint does.
        private static DeploymentController SampleController(DeploymentParameters parameters)
        {
            // The same handler is attached to the undeploy events too, so binding files are
            // handled the same way in both directions.
            var handler = new DeploymentEventsHandler();
            var controller = new DeploymentController(parameters);
            controller.BeginDeploy += handler.BeginDeploymentEventHandler;
            controller.EndDeploy += handler.EndDeploymentEventHandler;
            controller.BeginUndeploy += handler.BeginDeploymentEventHandler;
            controller.EndUndeploy += handler.EndDeploymentEventHandler;
            return controller;
        }

        /// <summary>
        /// Reads the bizTalkDeploymentParameters section again on every get and returns its entry
        /// keyed "Sample".
        /// </summary>
        private static DeploymentParameters Sample
        {
            get { return ((DeploymentParametersCollection)ConfigurationSettings.GetConfig("bizTalkDeploymentParameters"))["Sample"]; }
        }

        /// <summary>
        /// Each search starts just past the end of the previous match, so the parts must appear in
        /// the given order without overlapping. For "ab ab" with parts "ab", "ab", the first is
        /// found at 0 and the next search starts at 2, finding the second at 3. With no parts,
        /// nothing is checked.
        /// </summary>
        private static void AssertInOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = text.IndexOf(part, at);
                // The failure message gives the search position, the missing part and the whole
                // text, so the gap can be found in the log.
                Assert.True(found >= 0, "Missing after " + at + ": " + part + "\n" + text);
                at = found + part.Length;
            }
        }

        [Fact]
        public void DeployStopsHostsDeploysAssembliesReadiesPortsAndStartsOrchestrations()
        {
            using (var scratch = new Scratch())
            {
                string bindingFiles = string.Empty;
                DeploymentController controller = SampleController(Sample);
                // Added after SampleController's handler, so it runs after
                // BeginDeploymentEventHandler and reads the binding file as deployment sees it.
                controller.BeginDeploy += (sender, args) => bindingFiles = File.ReadAllText("Bindings/Ports/HIS/HISGateway.BindingInfo.xml");

                controller.Deploy();

                // During the run the placeholder has been replaced by the service address, and
                // afterwards the file holds the placeholder again.
                Assert.Contains("<Address>http://localhost/Simulator.HISGatewayService/HISGateway.asmx</Address>", bindingFiles);
                Assert.Contains("{HISGatewayServiceUrl}", File.ReadAllText("Bindings/Ports/HIS/HISGateway.BindingInfo.xml"));
                AssertInOrder(scratch.Output.ToString(),
                    "Stopped host instance: BizTalkServerApplication", "Stopped host instance: PaymentsHost",
                    "Installed in the GAC: ", "deploy Server=(local) Database=BizTalkMgmtDb Assembly=" + Path.GetFullPath("Assemblies/GalriDex.Sample.Schemas.dll") + " Install=True",
                    "Assembly=" + Path.GetFullPath("Assemblies/GalriDex.Sample.Orchestrations.dll"),
                    "import Server=(local) Database=BizTalkMgmtDb Binding=" + Path.GetFullPath("Bindings/GalriDex.Sample.Orchestrations.BindingInfo.xml"),
                    "HISGateway.BindingInfo.xml", "Payments.BindingInfo.xml",
                    "Started send port: SendPaymentResponse", "Orchestration Started: GalriDex.Sample.Orchestrations.QueryAccount",
                    "Started host instance: BizTalkServerApplication", "Started host instance: PaymentsHost");
                Assert.DoesNotContain("Error", scratch.Output.ToString());
                // ArchiveHost must never appear in the log, so only the hosts the Sample block
                // uses are stopped and started.
                Assert.DoesNotContain("ArchiveHost", scratch.Output.ToString());
                Assert.True(File.Exists("GAC/GalriDex.Sample.Common.dll"));

                string hosts = File.ReadAllText("MicrosoftBizTalkServer.xml");
                Assert.Contains("HostName=\"PaymentsHost\" HostType=\"1\" ServiceState=\"4\"", hosts);
                Assert.Contains("HostName=\"BizTalkServerIsolatedHost\" HostType=\"2\" ServiceState=\"4\"", hosts);
                string catalog = File.ReadAllText("BizTalkMgmtDb.xml");
                // None of these words may remain in the catalog after a successful deploy.
                Assert.DoesNotContain("Enlisted", catalog);
                Assert.DoesNotContain("Bound", catalog);
                Assert.DoesNotContain("false", catalog);
            }
        }

        [Fact]
        public void UndeployUnenlistsOrchestrationsAndRemovesPortsAndAssembliesInReverse()
        {
            using (var scratch = new Scratch())
            {
                Directory.CreateDirectory("GAC");
                File.WriteAllText("GAC/GalriDex.Sample.Common.dll", "");
                // Goes through Main with the command line a user would type, not through
                // SampleController.
                string output = scratch.Run("Sample", "-u");

                // The log must start with the parameters' text followed directly by the first host
                // stop.
                Assert.StartsWith(Sample.ToString() + "Stopped host instance: ", output);
                Assert.DoesNotContain("Error", output);
                Assert.Contains("{ExecutePaymentsServerName}", File.ReadAllText("Bindings/Ports/Payments.BindingInfo.xml"));
                // No *.backup file may remain anywhere under the working directory.
                Assert.Empty(Directory.GetFiles(".", "*.backup", SearchOption.AllDirectories));
                AssertInOrder(output,
                    "Orchestration Unenlisted: GalriDex.Sample.Orchestrations.ProcessPayment",
                    "Removed send port: SendQueryToHISGateway", "Removed receive port: ReceivePaymentConfirmations",
                    "remove Server=(local) Database=BizTalkMgmtDb Assembly=" + Path.GetFullPath("Assemblies/GalriDex.Sample.Orchestrations.dll") + " Uninstall=True",
                    "Assembly=" + Path.GetFullPath("Assemblies/GalriDex.Sample.Schemas.dll"),
                    "Removed from the GAC: ", "Removed send port: SendPaymentResponse", "Removed receive port: ReceivePaymentRequests",
                    "Started host instance: PaymentsHost");
                Assert.False(File.Exists("GAC/GalriDex.Sample.Common.dll"));

                string catalog = File.ReadAllText("BizTalkMgmtDb.xml");
                Assert.Contains("Status=\"Unenlisted\"", catalog);
                // The capital E and closing quote keep this from matching the Unenlisted status
                // checked above.
                Assert.DoesNotContain("Enlisted\"", catalog);
                Assert.DoesNotContain("Port", catalog);
            }
        }

        [Fact]
        public void AFailedStepStillStartsTheHostsAndRestoresTheBindingFiles()
        {
            using (var scratch = new Scratch())
            {
                // The working directory is the sample folder, so this deletes the tool copy one
                // level up, and running it then throws.
                File.Delete("../BTSDeploy.exe");
                Assert.Throws<Win32Exception>(() => SampleController(Sample).Deploy());

                // Even after the exception, the host must be back in the same state that a
                // successful deploy leaves.
                Assert.Contains("HostName=\"PaymentsHost\" HostType=\"1\" ServiceState=\"4\"", File.ReadAllText("MicrosoftBizTalkServer.xml"));
                // The placeholder being present again shows that the binding file was restored
                // after the failure.
                Assert.Contains("{RootInstallDirectory}", File.ReadAllText("Bindings/GalriDex.Sample.Orchestrations.BindingInfo.xml"));
                Assert.Empty(Directory.GetFiles(".", "*.backup", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void OrchestrationNamesAreReadFromTheBindingFile()
        {
            // Reads the stub file in place, so no Scratch is needed.
            var provider = new BindingFileOrchestrationNamesProvider(Path.Combine(Scratch.Stubs, "sample/Bindings/GalriDex.Sample.Orchestrations.BindingInfo.xml"));
            Assert.Equal(new[] { "GalriDex.Sample.Orchestrations.ProcessPayment", "GalriDex.Sample.Orchestrations.QueryAccount" }, provider.GetOrchestrationNames());
        }

        [Fact]
        public void MissingFilesAndNamesAreLoggedAndTheRunGoesOn()
        {
            using (var scratch = new Scratch())
            {
                // A binding file whose orchestration and send port are not in the catalog.
                File.WriteAllText("Unknown.xml",
                    "<BindingInfo><ModuleRefCollection><ModuleRef><Services><Service Name='Unknown.Orchestration' /></Services></ModuleRef></ModuleRefCollection>" +
                    "<SendPortCollection><SendPort Name='UnknownSendPort' /></SendPortCollection></BindingInfo>");
                // Each list puts a missing or unknown entry ahead of a real one, so the test shows
                // that an error does not stop the later entries.
                var parameters = new DeploymentParameters(".", "..", Sample.BizTalkManagementDatabaseConnectionString,
                    new[] { "Assemblies/Missing.dll", "Assemblies/GalriDex.Sample.Orchestrations.dll" },
                    new[] { "Assemblies/MissingGacOnly.dll", "Assemblies/GalriDex.Sample.Common.dll" },
                    new[] { "Unknown.xml", "Missing.xml", "Bindings/GalriDex.Sample.Orchestrations.BindingInfo.xml" }, new string[0]);

                SampleController(parameters).Deploy();

                // The expected order has the GAC-only list handled before the deploy list, and the
                // failed tool call logs its exit code.
                AssertInOrder(scratch.Output.ToString(),
                    "Error: ", "MissingGacOnly.dll", "Installed in the GAC: ",
                    "Cannot find the file: " + Path.GetFullPath("Assemblies/Missing.dll"), "Error: BTSDeploy.exe deploy", "exited with code 1.",
                    "Assembly=" + Path.GetFullPath("Assemblies/GalriDex.Sample.Orchestrations.dll"),
                    "Error: Send port not found in the catalog: UnknownSendPort", "Started send port: SendPaymentResponse",
                    "Error: Orchestration not found in the catalog: Unknown.Orchestration", "Orchestration Started: GalriDex.Sample.Orchestrations.QueryAccount");
                // The real GAC entry is still installed after the missing one failed.
                Assert.True(File.Exists("GAC/GalriDex.Sample.Common.dll"));
            }
        }
    }
}
