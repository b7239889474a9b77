// Stand-in for System.Management (WMI), with only the members the Core calls. The instances of a
// scope are the elements of <last part of the scope>.xml in the working directory, their attributes
// the properties.
using System;
using System.Collections.Generic;
using System.Xml;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string stateFile;
        private string className;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            stateFile = scope.Substring(scope.LastIndexOf('\\') + 1) + ".xml";
            // Every instance of the class after FROM; no WHERE is evaluated.
            string[] words = queryString.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            className = words[Array.FindIndex(words, word => word.Equals("FROM", StringComparison.OrdinalIgnoreCase)) + 1];
        }

        public ManagementObject[] Get()
        {
            var state = new XmlDocument();
            state.Load(stateFile);
            var instances = new List<ManagementObject>();
            foreach (XmlElement element in state.DocumentElement.SelectNodes(className))
                instances.Add(new ManagementObject(element, stateFile));
            return instances.ToArray();
        }
    }

    public class ManagementObject
    {
        private XmlElement element;
        private string stateFile;

        internal ManagementObject(XmlElement element, string stateFile)
        {
            this.element = element;
            this.stateFile = stateFile;
        }

        public object this[string propertyName]
        {
            get { return element.GetAttribute(propertyName); }
        }

        // Only a host instance's Stop and Start are known: they set ServiceState to 1 (stopped)
        // or 4 (running) and save.
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Stop" && methodName != "Start") throw new NotSupportedException(methodName);
            element.SetAttribute("ServiceState", methodName == "Stop" ? "1" : "4");
            element.OwnerDocument.Save(stateFile);
            return 0;
        }
    }
}
