/*
 * Stops BizTalk host instances through WMI and later restarts only the ones it stopped.
 * StopAllInProcessHosts queries every MSBTS_HostInstance and stops each one that is both
 * in-process and running, recording it in stoppedHosts. StartStoppedHosts then starts the recorded
 * instances in the same order. The list is never cleared, so every later Start call starts all the
 * instances recorded so far.
 */
using System;
using System.Collections.Generic;
using System.Management;
using GalriDex.BizTalkDeployment.Core.Logging;

namespace GalriDex.BizTalkDeployment.Core
{
    public class BizTalkServerHosts
    {
        private const int InProcessHostType = 1;
        /// <summary>
        /// Only this ServiceState counts. An instance in any other state is skipped, so it is
        /// neither stopped nor restarted later.
        /// </summary>
        private const int RunningServiceState = 4;

        private LogBase log;
        private List<ManagementObject> stoppedHosts = new List<ManagementObject>();

        public BizTalkServerHosts(LogBase log)
        {
            this.log = log;
        }

        // Isolated host instances, and ones not running, are left as they are.
        public void StopAllInProcessHosts()
        {
            var searcher = new ManagementObjectSearcher(@"root\MicrosoftBizTalkServer", "SELECT * FROM MSBTS_HostInstance");
            foreach (ManagementObject hostInstance in searcher.Get())
            {
                if (Convert.ToInt32(hostInstance["HostType"]) == InProcessHostType
                    && Convert.ToInt32(hostInstance["ServiceState"]) == RunningServiceState)
                {
                    hostInstance.InvokeMethod("Stop", null);
                    // The instance is recorded only after Stop returned. If InvokeMethod throws,
                    // the instance is not recorded and the exception ends the loop.
                    stoppedHosts.Add(hostInstance);
                    log.LogMessage("Stopped host instance: " + hostInstance["HostName"]);
                }
            }
        }

        // Starts again the host instances that StopAllInProcessHosts stopped.
        public void StartStoppedHosts()
        {
            foreach (ManagementObject hostInstance in stoppedHosts)
            {
                hostInstance.InvokeMethod("Start", null);
                log.LogMessage("Started host instance: " + hostInstance["HostName"]);
            }
        }
    }
}
