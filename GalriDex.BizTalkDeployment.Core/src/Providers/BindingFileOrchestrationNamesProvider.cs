using System.Collections.Generic;
using System.Xml;

namespace GalriDex.BizTalkDeployment.Core.Providers
{
    // The full names of the orchestrations a binding file binds.
    public class BindingFileOrchestrationNamesProvider
    {
        private string bindingFilePath;

        public BindingFileOrchestrationNamesProvider(string bindingFilePath)
        {
            this.bindingFilePath = bindingFilePath;
        }

        public string[] GetOrchestrationNames()
        {
            return SelectNames(bindingFilePath, "/BindingInfo/ModuleRefCollection/ModuleRef/Services/Service/@Name");
        }

        // The values a binding file holds at xPath; ports are read through it too.
        internal static string[] SelectNames(string bindingFilePath, string xPath)
        {
            var bindingFile = new XmlDocument();
            bindingFile.Load(bindingFilePath);
            var names = new List<string>();
            foreach (XmlNode node in bindingFile.SelectNodes(xPath))
                names.Add(node.Value);
            return names.ToArray();
        }
    }
}
