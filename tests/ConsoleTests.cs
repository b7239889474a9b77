/*
 * xUnit tests for the console program's arguments and output, the configuration section handler,
 * path expansion in DeploymentParameters, and the deployment event handler that fills binding
 * files before a run and restores them after. Most tests run inside a Scratch scope. Its Run takes
 * console arguments and returns the printed text, and its Output collects console output. File
 * paths are relative, such as Bindings/..., so the tests rely on the current directory holding the
 * sample binding files while the scope is open.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using GalriDex.BizTalkDeployment.ConsoleApp;
using GalriDex.BizTalkDeployment.Core;
using GalriDex.BizTalkDeployment.Core.Logging;
using GalriDex.BizTalkDeployment.Core.Providers;
using Xunit;

namespace GalriDex.BizTalkDeployment.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Relative paths of two sample binding files, used both to read the files and as expected
        /// enumeration output.
        /// </summary>
        private const string OrchestrationsBinding = "Bindings/GalriDex.Sample.Orchestrations.BindingInfo.xml";
        private const string PaymentsBinding = "Bindings/Ports/Payments.BindingInfo.xml";

        [Fact]
        public void HelpPrintsTheUsage()
        {
            using (var scratch = new Scratch())
            {
                // The output must be the usage text plus exactly one trailing newline.
                Assert.Equal(Arguments.Usage() + Environment.NewLine, scratch.Run("/?"));
            }
        }

        [Fact]
        public void WrongArgumentsPrintTheMessageThenTheUsage()
        {
            using (var scratch = new Scratch())
            {
                // Each error message is followed by a blank line, the usage text and a newline. An
                // unknown section name also lists the valid names.
                string usage = Environment.NewLine + Environment.NewLine + Arguments.Usage() + Environment.NewLine;
                Assert.Equal("Invalid list of arguments." + usage, scratch.Run());
                Assert.Equal("Invalid parameter: '-x'." + usage, scratch.Run("Sample", "-x"));
                Assert.Equal("Invalid configuration file section name: 'Nope'. Valid names are: Sample." + usage, scratch.Run("Nope"));
            }
        }

        [Fact]
        public void LogFileOptionAppendsTheOutputToTheFile()
        {
            using (var scratch = new Scratch())
            {
                File.WriteAllText("run.log", "earlier run" + Environment.NewLine);
                // With -LogFile the console shows nothing. The help text goes to run.log after the
                // text already there, so the file is appended to rather than replaced.
                Assert.Equal(string.Empty, scratch.Run("-?", "-LogFile:run.log"));
                Assert.Equal("earlier run" + Environment.NewLine + Arguments.Usage() + Environment.NewLine, File.ReadAllText("run.log"));
            }
        }

        [Fact]
        public void ParseReadsTheSectionNameAndOptions()
        {
            // Option letters are case-insensitive, and the log file path comes back lower-cased:
            // '-logfile:Logs/Run.txt' gives 'logs/run.txt'. /U turns Deploy off.
            Arguments parsed = Arguments.Parse(new[] { "Sample", "/U", "-logfile:Logs/Run.txt" });
            Assert.Equal("Sample", parsed.ConfigSectionName);
            Assert.False(parsed.Deploy);
            Assert.False(parsed.Help);
            Assert.Equal("logs/run.txt", parsed.LogFile);

            // When '-u' is the first argument, it is read as the section name, not as the undeploy
            // option.
            Assert.Equal("-u", Arguments.Parse(new[] { "-u" }).ConfigSectionName);
            // Without /U or -u, Deploy defaults to true.
            Assert.True(Arguments.Parse(new[] { "Sample" }).Deploy);
            // Parse throws for an empty log file name, for help combined with a section, and for
            // '-u' given three times after the section.
            Assert.Throws<ArgumentException>(() => Arguments.Parse(new[] { "Sample", "-logfile:" }));
            Assert.Throws<ArgumentException>(() => Arguments.Parse(new[] { "Sample", "-?" }));
            Assert.Throws<ArgumentException>(() => Arguments.Parse(new[] { "Sample", "-u", "-u", "-u" }));
        }

        [Fact]
        public void BlockWithoutItsOwnConnectionStringTakesTheAppSettingsOne()
        {
            var section = new XmlDocument();
            section.LoadXml(
                "<bizTalkDeploymentParameters>" +
                "<section name='Own'><RootPath>/P &amp; P</RootPath><add key='BizTalkManagementDatabaseConnectionString' value='SERVER=own;Database=OwnDb' /></section>" +
                "<section name='Shared'><Assemblies><Assembly bizTalkAssembly='true'>B&amp;C.dll</Assembly><Assembly bizTalkAssembly='false'>G.dll</Assembly><Assembly>None.dll</Assembly></Assemblies></section>" +
                "</bizTalkDeploymentParameters>");
            // Create receives the raw section element with null parent and context. Its result is
            // cast to the collection indexed by section name.
            var blocks = (DeploymentParametersCollection)new BizTalkDeploymentConfigSectionHandler().Create(null, null, section.DocumentElement);

            Assert.Equal("SERVER=own;Database=OwnDb", blocks["Own"].BizTalkManagementDatabaseConnectionString);
            Assert.Equal("/P & P", blocks["Own"].RootPath);
            // 'Shared' has no add key of its own, so it takes the value from the test host's
            // appSettings.
            Assert.Equal(ConfigurationSettings.AppSettings["BizTalkManagementDatabaseConnectionString"], blocks["Shared"].BizTalkManagementDatabaseConnectionString);
            // Both lines must sit next to each other, so B&C.dll is the only BizTalk assembly,
            // G.dll the only GAC-only one, and None.dll, having no attribute, is in neither list.
            // The &amp; escapes come back decoded.
            Assert.Contains("BizTalkAssemblies: B&C.dll" + Environment.NewLine + "GacOnlyAssemblies: G.dll" + Environment.NewLine, blocks["Shared"].ToString());
        }

        [Fact]
        public void EntriesExpandFromTheRootPathAndRecursivePaths()
        {
            using (var scratch = new Scratch())
            {
                string root = Directory.GetCurrentDirectory();
                // A non-XML file under the recursive folder shows that the *.xml filter excludes
                // it. The HIS folder has to exist already, since WriteAllText does not create
                // folders.
                File.WriteAllText("Bindings/Ports/HIS/notes.txt", "not a binding file");
                // An empty connection string and '..' as the install folder are enough, because
                // only path enumeration is exercised.
                var parameters = new DeploymentParameters(root, "..", "", new[] { "a.dll", "b.dll", "/abs/c.dll" }, new string[0],
                    new[] { OrchestrationsBinding }, new[] { "<RecursivePath filter=\"*.xml\">Bindings/Ports</RecursivePath>" });

                string seen = "";
                parameters.EnumerateBizTalkAssembliesInReverse(path => seen += path + ";");
                // The order is reversed. The rooted /abs/c.dll keeps its path, while a.dll and
                // b.dll are combined with the root.
                Assert.Equal("/abs/c.dll;" + Path.Combine(root, "b.dll") + ";" + Path.Combine(root, "a.dll") + ";", seen);

                seen = "";
                parameters.EnumerateAllBindingFiles(path => seen += Path.GetRelativePath(root, path) + ";");
                // The assembly binding file comes first, then the RecursivePath expansion in
                // ordinal order (HIS before Payments). notes.txt is filtered out.
                Assert.Equal(OrchestrationsBinding + ";Bindings/Ports/HIS/HISGateway.BindingInfo.xml;" + PaymentsBinding + ";", seen);
            }
        }

        [Fact]
        public void BindingFilesAreFilledForTheRunAndRestoredAfter()
        {
            using (var scratch = new Scratch())
            {
                var parameters = ((DeploymentParametersCollection)ConfigurationSettings.GetConfig("bizTalkDeploymentParameters"))["Sample"];
                var args = new DeploymentEventArgs(parameters, new ConsoleLog());
                string original = File.ReadAllText(OrchestrationsBinding);
                var handler = new DeploymentEventsHandler();

                // Begin writes a .backup copy of each binding file. It also fills placeholders
                // such as {ExecutePaymentsServerName} directly in the binding files themselves.
                handler.BeginDeploymentEventHandler(null, args);
                Assert.Equal(original, File.ReadAllText(Path.ChangeExtension(OrchestrationsBinding, ".backup")));
                // The &amp; in the expected text shows that the filled value is XML-escaped in the
                // file.
                Assert.Contains(@"<Address>C:\Program Files\Microsoft Patterns &amp; Practices\GalriDex Integration\", File.ReadAllText(OrchestrationsBinding));
                Assert.Contains("http://localhost/Broker/Payments.asmx", File.ReadAllText(PaymentsBinding));
                Assert.Contains("http://payments.galridex.local/Confirmations", File.ReadAllText(PaymentsBinding));

                // End must bring back the original contents and remove every .backup file. An
                // empty Output shows that neither step logged anything.
                handler.EndDeploymentEventHandler(null, args);
                Assert.Equal(original, File.ReadAllText(OrchestrationsBinding));
                Assert.Contains("{ExecutePaymentsServerName}", File.ReadAllText(PaymentsBinding));
                Assert.Empty(Directory.GetFiles(".", "*.backup", SearchOption.AllDirectories));
                Assert.Equal(string.Empty, scratch.Output.ToString());
            }
        }

        [Fact]
        public void BindingFilesThatCannotBeBackedUpOrReadAreLeftAsTheyAre()
        {
            using (var scratch = new Scratch())
            {
                var parameters = new DeploymentParameters(".", "..", "", new string[0], new string[0], new[] { PaymentsBinding }, new string[0]);
                var args = new DeploymentEventArgs(parameters, new ConsoleLog());
                string original = File.ReadAllText(PaymentsBinding);
                var handler = new DeploymentEventsHandler();
                // The backup path is held open with FileShare.None during Begin, so writing the
                // backup fails. The binding file must then stay untouched, and only an error is
                // logged.
                using (File.Open(Path.ChangeExtension(PaymentsBinding, ".backup"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    handler.BeginDeploymentEventHandler(null, args);
                }
                // End runs after the handle is closed, with an empty .backup file left behind by
                // FileMode.Create. The binding file must still equal the original.
                handler.EndDeploymentEventHandler(null, args);
                Assert.Equal(original, File.ReadAllText(PaymentsBinding));
                Assert.Contains("Error backing up binding file: ", scratch.Output.ToString());

                // Update on a provider whose file does not exist must neither throw nor create
                // Missing.xml.
                var updater = new BindingFileUpdater();
                updater.Initialize(new FileStreamProvider("Missing.xml"), new ConsoleLog());
                updater.Update();
                Assert.False(File.Exists("Missing.xml"));
            }
        }
    }
}
