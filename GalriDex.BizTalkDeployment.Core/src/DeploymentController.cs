/*
 * Drives a whole deployment or undeployment and raises begin and end events to any subscribers. It
 * runs the assembly, port and orchestration managers in a fixed order, between stopping and
 * restarting the BizTalk in-process hosts. Each manager is created for its step with the same
 * parameters and log that the controller holds. Deploy goes from assemblies to port binding, then
 * port readying, then orchestration start, and Undeploy runs roughly in reverse.
 */
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    public class DeploymentController
    {
        public delegate void DeployEventHandler(object sender, DeploymentEventArgs args);

        /// <summary>
        /// Subscribers receive the controller as sender and a new DeploymentEventArgs carrying the
        /// same parameters and log.
        /// </summary>
        public event DeployEventHandler BeginDeploy;
        public event DeployEventHandler EndDeploy;
        public event DeployEventHandler BeginUndeploy;
        public event DeployEventHandler EndUndeploy;

        /// <summary>
        /// Both fields are set once in the constructor and passed unchanged to every manager and
        /// event.
        /// </summary>
        private DeploymentParameters deploymentParameters;
        private LogBase log;

	    /// <summary>
	    /// Falls back to logging to the console when no log is given.
	    /// </summary>
	    public DeploymentController(DeploymentParameters deploymentParameters)
		    : this(deploymentParameters, new ConsoleLog())
	    {
	    }

	    public DeploymentController(DeploymentParameters deploymentParameters, LogBase log) 
		{
            this.deploymentParameters = deploymentParameters;
            this.log = log;
        }

        public void Deploy()
        {
            // An exception from any step propagates, after the hosts are started again and
            // EndDeploy is raised.
            OnBeginDeploy(new DeploymentEventArgs(deploymentParameters, log));

            // In-process hosts are stopped before any change and started again after the last.
            var hosts = new BizTalkServerHosts(log);
            try
            {
                hosts.StopAllInProcessHosts();

                var assembliesDeploymentManager = new AssembliesDeploymentManager(deploymentParameters, log);
                assembliesDeploymentManager.Deploy();

                var portsDeploymentManager = new PortsDeploymentManager(deploymentParameters, log);
                // One ports manager binds all ports first and then readies them, in that order.
                portsDeploymentManager.BindAllPorts();

                portsDeploymentManager.ReadyAllPorts();

                var orchestrationsDeploymentManager = new OrchestrationsDeploymentManager(deploymentParameters, log);
                // Orchestrations are started last, once the ports are bound and readied.
                orchestrationsDeploymentManager.StartAllOrchestrations();
            }
            finally
            {
                // Runs whether or not a step threw, and asks the same hosts object that stopped
                // the hosts to start them again.
                hosts.StartStoppedHosts();
                OnEndDeploy(new DeploymentEventArgs(deploymentParameters, log));
            }
        }

        private void OnBeginDeploy(DeploymentEventArgs args)
        {
            // Raising is skipped when no handler is subscribed.
            if (BeginDeploy != null)
                BeginDeploy(this, args);
        }

        private void OnEndDeploy(DeploymentEventArgs args)
        {
            if (EndDeploy != null)
                EndDeploy(this, args);
        }

        private void OnBeginUndeploy(DeploymentEventArgs args)
        {
            if (BeginUndeploy != null)
                BeginUndeploy(this, args);
        }

        private void OnEndUndeploy(DeploymentEventArgs args)
        {
            if (EndUndeploy != null)
                EndUndeploy(this, args);
        }

        public void Undeploy()
        {
            OnBeginUndeploy(new DeploymentEventArgs(deploymentParameters, log));

            // Teardown order is orchestrations first, then non-assembly ports, then assemblies;
            // the hosts stopped are started again, and EndUndeploy raised, however it ends.
            var hosts = new BizTalkServerHosts(log);
            try
            {
                hosts.StopAllInProcessHosts();

                var orchestrationsDeploymentManager = new OrchestrationsDeploymentManager(deploymentParameters, log);
                orchestrationsDeploymentManager.UnenlistAllOrchestrations();

                var portsDeploymentManager = new PortsDeploymentManager(deploymentParameters, log);
                portsDeploymentManager.UnbindNonAssemblyPorts();

                var assembliesDeploymentManager = new AssembliesDeploymentManager(deploymentParameters, log);
                assembliesDeploymentManager.Undeploy();

                // Assembly port unbinding comes last, after the assemblies themselves are
                // undeployed, and reuses the ports manager created above.
                portsDeploymentManager.UnbindAssemblyPorts();
            }
            finally
            {
                hosts.StartStoppedHosts();
                OnEndUndeploy(new DeploymentEventArgs(deploymentParameters, log));
            }
        }
    }
}
