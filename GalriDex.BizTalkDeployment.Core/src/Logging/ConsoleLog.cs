using System;

namespace GalriDex.BizTalkDeployment.Core.Logging
{
    // Reads Console.Out at each call, so a redirected console (-logfile:) catches the output.
    public class ConsoleLog : LogBase
    {
        public override void LogMessage(string message)
        {
            Console.Out.WriteLine(message);
        }

        public override void LogError(string message)
        {
            Console.Out.WriteLine("Error: " + message);
        }
    }
}
