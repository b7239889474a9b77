using System.IO;

namespace GalriDex.BizTalkDeployment.Core.Providers
{
    public interface IStreamProvider
    {
        // GetStream() reads; GetStream(true) writes the contents anew.
        Stream GetStream(bool overwrite = false);
    }
}
