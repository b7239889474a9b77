/*
 * Carries a deployment block and its log to deployment event handlers; both are set once in the
 * constructor and are read-only from outside.
 */
using System;
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    public class DeploymentEventArgs : EventArgs
    {
        public DeploymentEventArgs(DeploymentParameters deploymentParameters, LogBase log)
        {
            DeploymentParameters = deploymentParameters;
            Log = log;
        }

        public DeploymentParameters DeploymentParameters { get; private set; }
        public LogBase Log { get; private set; }
    }
}
