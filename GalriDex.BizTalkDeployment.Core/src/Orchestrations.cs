/*
 * Changes the status of every orchestration a binding file names, through the BizTalk ExplorerOM
 * catalog. Start and Unenlist both go through SetStatus. SetStatus opens one catalog explorer,
 * looks each name up across all assemblies, sets the status and saves everything with a single
 * SaveChanges at the end. Names missing from the catalog are logged as errors and skipped.
 */
using GalriDex.BizTalkDeployment.Core.Logging;
using GalriDex.BizTalkDeployment.Core.Providers;
using Microsoft.BizTalk.ExplorerOM;

namespace GalriDex.BizTalkDeployment.Core
{
    // The orchestrations a name provider names, as the catalog's assemblies hold them.
    public class Orchestrations
    {
        private string connectionString;
        private BindingFileOrchestrationNamesProvider nameProvider;
        private LogBase log;

        public Orchestrations(string connectionString, BindingFileOrchestrationNamesProvider nameProvider, LogBase log)
        {
            this.connectionString = connectionString;
            this.nameProvider = nameProvider;
            this.log = log;
        }

        public void Start()
        {
            SetStatus(OrchestrationStatus.Started);
        }

        public void Unenlist()
        {
            SetStatus(OrchestrationStatus.Unenlisted);
        }

        private void SetStatus(OrchestrationStatus status)
        {
            var explorer = new BtsCatalogExplorer { ConnectionString = connectionString };
            foreach (string name in nameProvider.GetOrchestrationNames())
            {
                BtsOrchestration orchestration = null;
                // The ?? keeps the first assembly that holds the name. Later assemblies are still
                // queried but cannot replace that match.
                foreach (BtsAssembly assembly in explorer.Assemblies)
                    orchestration = orchestration ?? assembly.Orchestrations[name];

                if (orchestration == null)
                {
                    log.LogError("Orchestration not found in the catalog: " + name);
                    continue;
                }
                orchestration.Status = status;
                log.LogMessage(string.Format("Orchestration {0}: {1}", status, name));
            }
            // Saving happens once, after the loop. An exception thrown inside the loop leaves all
            // the earlier status changes unsaved.
            explorer.SaveChanges();
        }
    }
}
