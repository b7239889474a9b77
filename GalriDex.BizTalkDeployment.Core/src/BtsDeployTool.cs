/*
 * Builds a BTSDeploy.exe command line from a deployment block and runs the tool, logging its
 * output. The server and database are pulled out of the management-database connection string and
 * passed as Server= and Database= ahead of the caller's target text. A non-zero exit code is only
 * logged as an error, not thrown, so callers carry on.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    // Runs BTSDeploy.exe of the BizTalk installation against the management database.
    internal static class BtsDeployTool
    {
        public static void Run(DeploymentParameters deploymentParameters, string command, string target, LogBase log)
        {
            // DbConnectionStringBuilder keys are case-insensitive, so SERVER also matches Server.
            // For example, 'SERVER=db1;Database=Mgmt' with the remove command gives 'remove
            // Server=db1 Database=Mgmt Assembly=...'.
            var connection = new DbConnectionStringBuilder { ConnectionString = deploymentParameters.BizTalkManagementDatabaseConnectionString };
            string arguments = string.Format("{0} Server={1} Database={2} {3}", command,
                GetValue(connection, "SERVER", "Data Source"), GetValue(connection, "Initial Catalog", "Database"), target);

            var startInfo = new ProcessStartInfo(Path.Combine(deploymentParameters.BizTalkInstallationDirectory, "BTSDeploy.exe"), arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, so a full redirect pipe cannot
                // block the child while the parent waits.
                log.LogMessage(process.StandardOutput.ReadToEnd().TrimEnd());
                process.WaitForExit();
                if (process.ExitCode != 0)
                    log.LogError(string.Format("BTSDeploy.exe {0} exited with code {1}.", arguments, process.ExitCode));
            }
        }

        /// <summary>
        /// Returns the value under key, or else the value under otherKey. If neither is present,
        /// value stays null and Convert.ToString gives an empty string, which makes an argument
        /// like 'Server= '.
        /// </summary>
        private static string GetValue(DbConnectionStringBuilder connection, string key, string otherKey)
        {
            object value;
            if (!connection.TryGetValue(key, out value))
                connection.TryGetValue(otherKey, out value);
            return Convert.ToString(value);
        }
    }
}
