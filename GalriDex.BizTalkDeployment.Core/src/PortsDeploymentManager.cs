/*
 * Drives the port stage of a deployment from the binding files of one block. BindAllPorts imports
 * every binding file through BTSDeploy.exe. ReadyAllPorts starts the send ports and enables the
 * receive locations those files name. The two Unbind methods delete the send and receive ports
 * named by either the non-assembly or the assembly binding files. All the catalog-changing methods
 * share ChangeCatalog. ReadyAllPorts only reaches ports already in the catalog and logs the rest
 * as missing, so the import has to run first.
 */
using System;
using GalriDex.BizTalkDeployment.Core.Logging;
using GalriDex.BizTalkDeployment.Core.Providers;
using Microsoft.BizTalk.ExplorerOM;

namespace GalriDex.BizTalkDeployment.Core
{
    /// <summary>
    /// Imports the binding files, then readies or removes the ports they name.
    /// </summary>
    public class PortsDeploymentManager : DeploymentManagerBase
    {
        /// <summary>
        /// XPaths into a binding file. Removal reads send and receive port names, while readying
        /// reads receive location names instead of receive ports.
        /// </summary>
        private const string SendPortNames = "/BindingInfo/SendPortCollection/SendPort/@Name";
        private const string ReceivePortNames = "/BindingInfo/ReceivePortCollection/ReceivePort/@Name";
        private const string ReceiveLocationNames = "/BindingInfo/ReceivePortCollection/ReceivePort/ReceiveLocations/ReceiveLocation/@Name";

        public PortsDeploymentManager(DeploymentParameters deploymentParameters, LogBase log)
            : base(deploymentParameters, log) { }

        /// <summary>
        /// Imports follow EnumerateAllBindingFiles order: assembly bindings first, then
        /// non-assembly ones. A failing import is only logged by BtsDeployTool, and the next file
        /// is still imported.
        /// </summary>
        public void BindAllPorts()
        {
            deploymentParameters.EnumerateAllBindingFiles(ImportBindingFile);
        }

        private void ImportBindingFile(string bindingFilePath)
        {
            BtsDeployTool.Run(deploymentParameters, "import", "Binding=\"" + bindingFilePath + "\"", log);
        }

        public void ReadyAllPorts()
        {
            ChangeCatalog(deploymentParameters.EnumerateAllBindingFiles, ReadyPortsInBindingFile);
        }

        public void UnbindNonAssemblyPorts()
        {
            ChangeCatalog(deploymentParameters.EnumerateNonAssemblyBindingFiles, RemovePortsInBindingFile);
        }

        public void UnbindAssemblyPorts()
        {
            ChangeCatalog(deploymentParameters.EnumerateAssemblyBindingFiles, RemovePortsInBindingFile);
        }

        // Each binding file's failure is logged and the rest still go on; the changes are saved once.
        private void ChangeCatalog(Action<DeploymentParameters.EnumerateParameterHandler> enumerateBindingFiles,
            Action<BtsCatalogExplorer, string> change)
        {
            var explorer = new BtsCatalogExplorer { ConnectionString = deploymentParameters.BizTalkManagementDatabaseConnectionString };
            // The delegate runs once per binding file path. Each file gets its own try, so one
            // unreadable file does not stop the others.
            enumerateBindingFiles(delegate(string bindingFilePath)
            {
                try
                {
                    change(explorer, bindingFilePath);
                }
                catch (Exception ex)
                {
                    // Any changes the file made before the exception stay in the explorer and are
                    // saved along with the rest.
                    log.LogError(ex.Message);
                }
            });
            // Saving runs even when some files failed, so changes from the files that worked are
            // kept. An exception from SaveChanges itself is not caught.
            explorer.SaveChanges();
        }

        private void ReadyPortsInBindingFile(BtsCatalogExplorer explorer, string bindingFilePath)
        {
            foreach (string name in BindingFileOrchestrationNamesProvider.SelectNames(bindingFilePath, SendPortNames))
            {
                SendPort sendPort = explorer.SendPorts[name];
                if (Found(sendPort, "Send port", name))
                {
                    sendPort.Status = PortStatus.Started;
                    log.LogMessage("Started send port: " + name);
                }
            }
            foreach (string name in BindingFileOrchestrationNamesProvider.SelectNames(bindingFilePath, ReceiveLocationNames))
            {
                // Receive locations sit under receive ports, so every port is searched and the
                // first match wins. If two ports hold a location with the same name, only the
                // first port's location is enabled.
                ReceiveLocation location = null;
                foreach (ReceivePort receivePort in explorer.ReceivePorts)
                    location = location ?? receivePort.ReceiveLocations[name];
                if (Found(location, "Receive location", name))
                {
                    location.Enable = true;
                    log.LogMessage("Enabled receive location: " + name);
                }
            }
        }

        /// <summary>
        /// Receive locations are not looked up here; only the send ports and receive ports named in
        /// the file are removed.
        /// </summary>
        private void RemovePortsInBindingFile(BtsCatalogExplorer explorer, string bindingFilePath)
        {
            foreach (string name in BindingFileOrchestrationNamesProvider.SelectNames(bindingFilePath, SendPortNames))
            {
                SendPort sendPort = explorer.SendPorts[name];
                if (Found(sendPort, "Send port", name))
                {
                    explorer.RemoveSendPort(sendPort);
                    log.LogMessage("Removed send port: " + name);
                }
            }
            foreach (string name in BindingFileOrchestrationNamesProvider.SelectNames(bindingFilePath, ReceivePortNames))
            {
                ReceivePort receivePort = explorer.ReceivePorts[name];
                if (Found(receivePort, "Receive port", name))
                {
                    explorer.RemoveReceivePort(receivePort);
                    log.LogMessage("Removed receive port: " + name);
                }
            }
        }

        /// <summary>
        /// Logs an error and returns false for null, so callers skip the name and move on. For
        /// example, ('Send port', 'X') logs 'Send port not found in the catalog: X'.
        /// </summary>
        private bool Found(object catalogObject, string kind, string name)
        {
            if (catalogObject == null)
                log.LogError(kind + " not found in the catalog: " + name);
            return catalogObject != null;
        }
    }
}
