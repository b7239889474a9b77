// Stand-in for BizTalk Server's Microsoft.BizTalk.ExplorerOM, with only the members the Core calls.
// The catalog is the file <Initial Catalog>.xml of the working directory, read when the connection
// string is set and written by SaveChanges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml;

namespace Microsoft.BizTalk.ExplorerOM
{
    public enum OrchestrationStatus { Unenlisted, Enlisted, Started }

    public enum PortStatus { Bound, Stopped, Started }

    public class BtsCatalogExplorer
    {
        private string catalogFile;
        private XmlDocument catalog;

        /// <summary>
        /// This stub's ConnectionString is write-only, whereas ExplorerOM's ConnectionString can
        /// also be read.
        /// </summary>
        public string ConnectionString
        {
            set
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = value };
                object database;
                if (!builder.TryGetValue("Initial Catalog", out database)) builder.TryGetValue("Database", out database);
                catalogFile = database + ".xml";
                catalog = new XmlDocument();
                catalog.Load(catalogFile);
            }
        }

        public CatalogCollection<BtsAssembly> Assemblies
        {
            get { return new CatalogCollection<BtsAssembly>(catalog.DocumentElement, "Assembly", "Name", e => new BtsAssembly(e)); }
        }

        public CatalogCollection<SendPort> SendPorts
        {
            get { return new CatalogCollection<SendPort>(catalog.DocumentElement, "SendPort", "Name", e => new SendPort(e)); }
        }

        public CatalogCollection<ReceivePort> ReceivePorts
        {
            get { return new CatalogCollection<ReceivePort>(catalog.DocumentElement, "ReceivePort", "Name", e => new ReceivePort(e)); }
        }

        public void RemoveSendPort(SendPort port)
        {
            catalog.DocumentElement.RemoveChild(port.Element);
        }

        public void RemoveReceivePort(ReceivePort port)
        {
            catalog.DocumentElement.RemoveChild(port.Element);
        }

        public void SaveChanges()
        {
            catalog.Save(catalogFile);
        }
    }

    // The catalog objects of one kind below an element, looked up by their key attribute.
    public class CatalogCollection<T> : IEnumerable<T> where T : CatalogObject
    {
        private List<T> items = new List<T>();
        private string keyAttribute;

        internal CatalogCollection(XmlElement parent, string elementName, string keyAttribute, Func<XmlElement, T> create)
        {
            this.keyAttribute = keyAttribute;
            foreach (XmlElement element in parent.SelectNodes(elementName))
                items.Add(create(element));
        }

        public T this[string name]
        {
            get { return items.Find(item => item.Element.GetAttribute(keyAttribute) == name); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class CatalogObject
    {
        internal CatalogObject(XmlElement element)
        {
            Element = element;
        }

        internal XmlElement Element { get; private set; }
    }

    public class BtsAssembly : CatalogObject
    {
        internal BtsAssembly(XmlElement element) : base(element) { }

        public CatalogCollection<BtsOrchestration> Orchestrations
        {
            get { return new CatalogCollection<BtsOrchestration>(Element, "Orchestration", "FullName", e => new BtsOrchestration(e)); }
        }
    }

    public class BtsOrchestration : CatalogObject
    {
        internal BtsOrchestration(XmlElement element) : base(element) { }

        /// <summary>
        /// In this stub, Status, SendPort.Status and ReceiveLocation.Enable have only setters,
        /// whereas in ExplorerOM these properties can also be read.
        /// </summary>
        public OrchestrationStatus Status
        {
            set { Element.SetAttribute("Status", value.ToString()); }
        }
    }

    public class SendPort : CatalogObject
    {
        internal SendPort(XmlElement element) : base(element) { }

        public PortStatus Status
        {
            set { Element.SetAttribute("Status", value.ToString()); }
        }
    }

    public class ReceivePort : CatalogObject
    {
        internal ReceivePort(XmlElement element) : base(element) { }

        public CatalogCollection<ReceiveLocation> ReceiveLocations
        {
            get { return new CatalogCollection<ReceiveLocation>(Element, "ReceiveLocation", "Name", e => new ReceiveLocation(e)); }
        }
    }

    public class ReceiveLocation : CatalogObject
    {
        internal ReceiveLocation(XmlElement element) : base(element) { }

        public bool Enable
        {
            set { Element.SetAttribute("Enable", value ? "true" : "false"); }
        }
    }
}
