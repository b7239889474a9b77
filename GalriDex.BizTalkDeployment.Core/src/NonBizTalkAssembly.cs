/*
 * Installs one assembly file into the GAC or removes it, reporting the result through the given
 * log; a new Publish is made on each call, so nothing is shared between calls.
 */
using System;
using System.EnterpriseServices.Internal;
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    // An assembly that only goes into the GAC.
    public class NonBizTalkAssembly
    {
        private string assemblyFilePath;
        private LogBase log;

        public NonBizTalkAssembly(string assemblyFilePath, LogBase log)
        {
            this.assemblyFilePath = assemblyFilePath;
            this.log = log;
        }

        public void Deploy()
        {
            // A failure is logged and the next assembly is still processed.
            try
            {
                new Publish().GacInstall(assemblyFilePath);
                log.LogMessage("Installed in the GAC: " + assemblyFilePath);
            }
            catch (Exception ex)
            {
                log.LogError(ex.Message);
            }
        }

        public void Undeploy()
        {
            // Unlike Deploy, nothing is caught here: a failure reaches the caller and the message
            // below is not logged.
            new Publish().GacRemove(assemblyFilePath);
            log.LogMessage("Removed from the GAC: " + assemblyFilePath);
        }
    }
}
