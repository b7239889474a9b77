/*
 * Unenlists or starts orchestrations one assembly binding file at a time. Each binding file
 * supplies the orchestration names, and the management database connection string from the
 * parameters is used to reach BizTalk. A failure on one binding file is logged and swallowed, so
 * the enumeration goes on to the next file and the caller sees no exception.
 */
using System;
using GalriDex.BizTalkDeployment.Core.Logging;
using GalriDex.BizTalkDeployment.Core.Providers;

namespace GalriDex.BizTalkDeployment.Core
{
    public class OrchestrationsDeploymentManager : DeploymentManagerBase
    {
        public OrchestrationsDeploymentManager(DeploymentParameters deploymentParameters, LogBase log)
            : base(deploymentParameters, log) { }

        public void UnenlistAllOrchestrations()
        {
            deploymentParameters.EnumerateAssemblyBindingFiles(UnenlistOrchestrationsInBindingFile);
        }

        private void UnenlistOrchestrationsInBindingFile(string bindingFilePath)
        {
            try
            {
                // The name provider and the Orchestrations object are built anew for each binding
                // file.
                var nameProvider = new BindingFileOrchestrationNamesProvider(bindingFilePath);
                var orchestrations = new Orchestrations(deploymentParameters.BizTalkManagementDatabaseConnectionString, nameProvider, log);
                orchestrations.Unenlist();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so the stack trace and any inner exception
                // are dropped.
                log.LogError(ex.Message);
            }
        }

        public void StartAllOrchestrations()
        {
        	deploymentParameters.EnumerateAssemblyBindingFiles(StartOrchestrationsInBindingFile);
        }

        private void StartOrchestrationsInBindingFile(string bindingFilePath)
        {
        	try
        	{
        		var nameProvider = new BindingFileOrchestrationNamesProvider(bindingFilePath);
        		var orchestrations = new Orchestrations(deploymentParameters.BizTalkManagementDatabaseConnectionString, nameProvider, log);
        		orchestrations.Start();
        	}
        	catch (Exception ex)
        	{
        		log.LogError(ex.Message);
        	}
        }
    }
}
