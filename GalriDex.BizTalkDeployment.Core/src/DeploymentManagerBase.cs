/*
 * Holds the deployment block and log that derived managers, such as PortsDeploymentManager, use
 * through the protected fields.
 */
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    public abstract class DeploymentManagerBase
    {
        protected DeploymentParameters deploymentParameters;
        protected LogBase log;

        protected DeploymentManagerBase(DeploymentParameters deploymentParameters, LogBase log)
        {
            this.deploymentParameters = deploymentParameters;
            this.log = log;
        }
    }
}
