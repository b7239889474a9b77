/*
 * Wraps one assembly file so it can be deployed to or removed from BizTalk through
 * BtsDeployTool.Run, which launches BTSDeploy.exe with the block's server and database. Deploy
 * sends the deploy command with Install=True, and Undeploy sends remove with Uninstall=True. The
 * path is quoted so that spaces in it survive.
 */
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    // A BizTalk assembly, deployed to and removed from the management database by BTSDeploy.exe.
    public class BizTalkAssembly
    {
        private DeploymentParameters deploymentParameters;
        private string assemblyFilePath;
        private LogBase log;

        public BizTalkAssembly(DeploymentParameters deploymentParameters, string assemblyFilePath, LogBase log)
        {
            this.deploymentParameters = deploymentParameters;
            this.assemblyFilePath = assemblyFilePath;
            this.log = log;
        }

        public void Deploy()
        {
            BtsDeployTool.Run(deploymentParameters, "deploy", "Assembly=\"" + assemblyFilePath + "\" Install=True", log);
        }

        public void Undeploy()
        {
            BtsDeployTool.Run(deploymentParameters, "remove", "Assembly=\"" + assemblyFilePath + "\" Uninstall=True", log);
        }
    }
}
