/*
 * Sends each assembly path from the deployment parameters to a per-assembly object that does the
 * work: paths from the GAC-only enumeration go to NonBizTalkAssembly, and paths from the BizTalk
 * enumeration go to BizTalkAssembly. Deploy handles the GAC-only assemblies before the BizTalk
 * ones. Undeploy mirrors that, walking the BizTalk assemblies in reverse and then the GAC-only
 * ones.
 */
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    public class AssembliesDeploymentManager : DeploymentManagerBase // Deploys BizTalk assemblies and associated DLLs
    {
        public AssembliesDeploymentManager(DeploymentParameters deploymentParameters, LogBase log)
            : base(deploymentParameters, log)
        {}

        public void Deploy()
        {
            deploymentParameters.EnumerateGacOnlyAssemblies(DeployNonBizTalkAssembly);
            deploymentParameters.EnumerateBizTalkAssemblies(DeployBizTalkAssembly);
        }

        public void Undeploy()
        {
            deploymentParameters.EnumerateBizTalkAssembliesInReverse(UndeployBizTalkAssembly);
            deploymentParameters.EnumerateGacOnlyAssemblies(UndeployNonBizTalkAssembly);
        }

        private void DeployBizTalkAssembly(string assemblyFilePath)
        {
            // A new BizTalkAssembly is built for each path, so no state carries over from one
            // assembly to the next.
            new BizTalkAssembly(deploymentParameters, assemblyFilePath, log).Deploy();
        }

        private void UndeployBizTalkAssembly(string assemblyFilePath)
        {
            new BizTalkAssembly(deploymentParameters, assemblyFilePath, log).Undeploy();
        }

        private void DeployNonBizTalkAssembly(string assemblyFilePath)
        {
            new NonBizTalkAssembly(assemblyFilePath, log).Deploy();
        }

        private void UndeployNonBizTalkAssembly(string assemblyFilePath)
        {
            new NonBizTalkAssembly(assemblyFilePath, log).Undeploy();
        }
    }
}
