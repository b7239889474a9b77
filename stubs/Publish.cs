// Stand-in for System.EnterpriseServices.Internal.Publish, with only the members the Core calls:
// the GAC is the folder GAC/ of the working directory.
using System.IO;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        public void GacInstall(string assemblyPath)
        {
            Directory.CreateDirectory("GAC");
            File.Copy(assemblyPath, Path.Combine("GAC", Path.GetFileName(assemblyPath)), true);
        }

        public void GacRemove(string assemblyPath)
        {
            File.Delete(Path.Combine("GAC", Path.GetFileName(assemblyPath)));
        }
    }
}
