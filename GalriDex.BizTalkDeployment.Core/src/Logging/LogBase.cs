/*
 * Output sink with separate entries for messages and errors.
 */
namespace GalriDex.BizTalkDeployment.Core.Logging
{
    public abstract class LogBase
    {
        public abstract void LogMessage(string message);

        public abstract void LogError(string message);
    }
}
