/*
 * Holds one configured block: the root path, the BizTalk install folder, the management connection
 * string and four lists of file entries. Callers never see the lists directly. Instead they pass a
 * handler to an Enumerate method, which resolves each entry against RootPath, expands
 * RecursivePath entries into sorted file lists and calls the handler once per path. Resolution is
 * redone on every call, so files added to disk between calls show up. ToString prints the raw
 * entries, not the resolved paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace GalriDex.BizTalkDeployment.Core
{
    /// <summary>
    /// One block of deployment parameters; file entries are relative to RootPath.
    /// </summary>
    public class DeploymentParameters
    {
        /// <summary>
        /// Callback that receives one resolved full path per call.
        /// </summary>
        public delegate void EnumerateParameterHandler(string value);

        /// <summary>
        /// Raw entries as configured: plain relative or rooted paths, or RecursivePath XML
        /// snippets. A null array makes enumeration and ToString throw.
        /// </summary>
        private string[] bizTalkAssemblies;
        private string[] gacOnlyAssemblies;
        private string[] assemblyBindingFiles;
        private string[] nonAssemblyBindingFiles;

        public DeploymentParameters(string rootPath, string bizTalkInstallationDirectory, string bizTalkManagementDatabaseConnectionString,
            string[] bizTalkAssemblies, string[] gacOnlyAssemblies, string[] assemblyBindingFiles, string[] nonAssemblyBindingFiles)
        {
            RootPath = rootPath;
            BizTalkInstallationDirectory = bizTalkInstallationDirectory;
            BizTalkManagementDatabaseConnectionString = bizTalkManagementDatabaseConnectionString;
            this.bizTalkAssemblies = bizTalkAssemblies;
            this.gacOnlyAssemblies = gacOnlyAssemblies;
            this.assemblyBindingFiles = assemblyBindingFiles;
            this.nonAssemblyBindingFiles = nonAssemblyBindingFiles;
        }

        public string RootPath { get; private set; }
        public string BizTalkInstallationDirectory { get; private set; }
        public string BizTalkManagementDatabaseConnectionString { get; private set; }

        public void EnumerateBizTalkAssemblies(EnumerateParameterHandler handler)
        {
            Enumerate(GetFullPaths(bizTalkAssemblies), handler);
        }

        /// <summary>
        /// Reversal happens after RecursivePath expansion, so the last file found in a recursive
        /// folder comes first. For example, entries a, b give b, then a.
        /// </summary>
        public void EnumerateBizTalkAssembliesInReverse(EnumerateParameterHandler handler)
        {
            List<string> paths = GetFullPaths(bizTalkAssemblies);
            paths.Reverse();
            Enumerate(paths, handler);
        }

        public void EnumerateGacOnlyAssemblies(EnumerateParameterHandler handler)
        {
            Enumerate(GetFullPaths(gacOnlyAssemblies), handler);
        }

        public void EnumerateAssemblyBindingFiles(EnumerateParameterHandler handler)
        {
            Enumerate(GetFullPaths(assemblyBindingFiles), handler);
        }

        public void EnumerateNonAssemblyBindingFiles(EnumerateParameterHandler handler)
        {
            Enumerate(GetFullPaths(nonAssemblyBindingFiles), handler);
        }

        /// <summary>
        /// The handler sees the assembly binding files first, then the non-assembly ones, in a
        /// single pass.
        /// </summary>
        public void EnumerateAllBindingFiles(EnumerateParameterHandler handler)
        {
            EnumerateAssemblyBindingFiles(handler);
            EnumerateNonAssemblyBindingFiles(handler);
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine("RootPath: " + RootPath);
            text.AppendLine("BizTalkInstallationDirectory: " + BizTalkInstallationDirectory);
            text.AppendLine("BizTalkManagementDatabaseConnectionString: " + BizTalkManagementDatabaseConnectionString);
            text.AppendLine("BizTalkAssemblies: " + string.Join(", ", bizTalkAssemblies));
            text.AppendLine("GacOnlyAssemblies: " + string.Join(", ", gacOnlyAssemblies));
            text.AppendLine("AssemblyBindingFiles: " + string.Join(", ", assemblyBindingFiles));
            text.AppendLine("NonAssemblyBindingFiles: " + string.Join(", ", nonAssemblyBindingFiles));
            return text.ToString();
        }

        private static void Enumerate(List<string> paths, EnumerateParameterHandler handler)
        {
            foreach (string path in paths)
                handler(path);
        }

        // A <RecursivePath filter="..."> entry stands for every matching file below its folder.
        private List<string> GetFullPaths(string[] entries)
        {
            var paths = new List<string>();
            foreach (string entry in entries)
            {
                // Only entries that start exactly with '<RecursivePath' (case-sensitive) are
                // parsed as XML. A malformed snippet makes LoadXml throw.
                if (entry.StartsWith("<RecursivePath"))
                {
                    var recursivePath = new XmlDocument();
                    recursivePath.LoadXml(entry);
                    string filter = recursivePath.DocumentElement.GetAttribute("filter");
                    // The folder is the element's text, resolved like a plain entry. A missing or
                    // empty filter attribute means every file. All subfolders are searched, and a
                    // missing folder throws.
                    string[] files = Directory.GetFiles(FullPath(recursivePath.DocumentElement.InnerText),
                        filter.Length == 0 ? "*" : filter, SearchOption.AllDirectories);
                    // An ordinal sort makes the order independent of the file system. For example,
                    // 'Bindings/Ports/HIS/HISGateway...' comes before 'Bindings/Ports/Payments...'
                    // because 'H' precedes 'P'.
                    Array.Sort(files, StringComparer.Ordinal);
                    paths.AddRange(files);
                }
                else
                {
                    paths.Add(FullPath(entry));
                }
            }
            return paths;
        }

        private string FullPath(string entry)
        {
            // Path.Combine ignores RootPath when the entry is rooted, so '/abs/c.dll' stays apart
            // from the root. A relative RootPath is resolved against the current directory, and
            // GetFullPath normalises segments such as '..'.
            return Path.GetFullPath(Path.Combine(RootPath, entry));
        }
    }
}
