using System;
using System.IO;
using System.Runtime.CompilerServices;
using GalriDex.BizTalkDeployment.ConsoleApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalriDex.BizTalkDeployment.Tests
{
    // A copy of stubs/sample and BTSDeploy.exe in a temporary folder, made the working directory
    // with the console captured, as a user runs the Sample block from stubs/sample.
    internal sealed class Scratch : IDisposable
    {
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        private readonly TextWriter previousOut = Console.Out;
        private readonly string root = Directory.CreateTempSubdirectory().FullName;

        // The tests read the console's own App.config, as the program does.
        [ModuleInitializer]
        internal static void UseConsoleConfig()
        {
            AppContext.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "BizTalkDeployment.dll.config"));
        }

        public Scratch()
        {
            File.Copy(Path.Combine(Stubs, "BTSDeploy.exe"), Path.Combine(root, "BTSDeploy.exe"));
            foreach (string file in Directory.GetFiles(Path.Combine(Stubs, "sample"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(root, Path.GetRelativePath(Stubs, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.SetCurrentDirectory(Path.Combine(root, "sample"));
            Output = new StringWriter();
            Console.SetOut(Output);
        }

        // The repository's stubs/ folder, found above the test's build output.
        public static string Stubs
        {
            get
            {
                string folder = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "stubs", "BTSDeploy.exe")))
                    folder = Path.GetDirectoryName(folder);
                return Path.Combine(folder, "stubs");
            }
        }

        public StringWriter Output { get; private set; }

        // Runs the program's Main as a user's command line does, and returns what it wrote.
        public string Run(params string[] args)
        {
            Output = new StringWriter();
            Console.SetOut(Output);
            typeof(Arguments).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return Output.ToString();
        }

        public void Dispose()
        {
            Console.SetOut(previousOut);
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(root, true);
        }
    }
}
