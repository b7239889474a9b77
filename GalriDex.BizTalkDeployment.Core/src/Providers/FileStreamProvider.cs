/*
 * Opens a file by path: for reading by default, or created anew and truncated when overwrite is
 * true.
 */
using System.IO;

namespace GalriDex.BizTalkDeployment.Core.Providers
{
    public class FileStreamProvider : IStreamProvider
    {
        private string path;

        public FileStreamProvider(string path)
        {
            this.path = path;
        }

        public Stream GetStream(bool overwrite = false)
        {
            return overwrite ? File.Create(path) : File.OpenRead(path);
        }
    }
}
