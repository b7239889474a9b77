using System.Configuration;
using System.Xml;

using GalriDex.BizTalkDeployment.Core;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Handles parsing the bizTalkDeploymentParameters configuration file section.
	/// </summary>
	/// <example>
	/// <bizTalkDeploymentParameters>
	/// &lt;section name="DeploymentParameterBlock">
	///		<RootPath></RootPath>
	///		<BizTalkInstallationDirectory></BizTalkInstallationDirectory>
	///		<Assemblies>
	///			<Assembly bizTalkAssembly="false"></Assembly>
	///		</Assemblies>
	///		<BindingFiles>
	///			<BindingFile assemblyBindingFile="false"><RecursivePath filter="*.xml"></RecursivePath></BindingFile>
	///		</BindingFiles>
	///		<add key="BizTalkManagementDatabaseConnectionString" value="SERVER=(local);Initial Catalog=BizTalkMgmtDb;Minimum Pool Size=1;Maximum Pool Size=50;Integrated Security=SSPI;" />
	///	</section>
	/// </bizTalkDeploymentParameters>
	/// </example>
	public class BizTalkDeploymentConfigSectionHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members

		/// <summary>
		/// Parses the bizTalkDeploymentParameters configuration file section and returns
		/// a collection of DeploymentParameters objects populated with the proper values.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			DeploymentParametersCollection parameters = new DeploymentParametersCollection();

			// The AppSettings connection string is the fallback for blocks that do not set their
			// own.
			string defaultConnectionString = ConfigurationSettings.AppSettings.Get("BizTalkManagementDatabaseConnectionString");

			// Every child element is a parameter block; comments and whitespace are passed over.
			foreach (XmlNode block in section.SelectNodes("*"))
			{
				// A block without a name attribute is stored under the empty string.
				string name = GetNodeValue(block, "./@name");
				string connString = GetNodeValue(block, "./add[@key='BizTalkManagementDatabaseConnectionString']/@value");

				// GetNodeValue never returns null, so an empty string marks a missing or empty
				// value.
				if (connString == string.Empty)
					connString = defaultConnectionString;

				DeploymentParameters parameterBlock = new DeploymentParameters(
					GetNodeValue(block, "./RootPath"),
					GetNodeValue(block, "./BizTalkInstallationDirectory"),
					connString,
					GetArrayFromNodes(block, "./Assemblies/Assembly[@bizTalkAssembly='true']"),
					GetArrayFromNodes(block, "./Assemblies/Assembly[@bizTalkAssembly='false']"),
					GetArrayFromNodes(block, "./BindingFiles/BindingFile[@assemblyBindingFile='true']"),
					GetArrayFromNodes(block, "./BindingFiles/BindingFile[@assemblyBindingFile='false']"));

				// A later block with the same name replaces an earlier one.
				parameters.Add(name, parameterBlock);
			}

			return parameters;
		}

		/// <summary>
		/// Gets the value from the specified XmlNode.
		/// </summary>
		/// <returns>Value of the specified XmlNode</returns>
		private string GetNodeValue(XmlNode section, string xPath)
		{
			XmlNode node = section.SelectSingleNode(xPath);
			// InnerText reads an escaped character as what it stands for: "&amp;" as "&".
			if (node == null || node.InnerText.Length == 0) return string.Empty;
			return node.InnerText;
		}

		/// <summary>
		/// Gets a list of string objects from the specified list of XmlNode objects.
		/// </summary>
		/// <returns>List of string objects</returns>
		private string[] GetArrayFromNodes(XmlNode section, string xPath)
		{
			// Assemblies or binding files whose flag attribute is absent, or not exactly "true" or
			// "false", match neither query and are ignored.
			XmlNodeList nodes = section.SelectNodes(xPath);

			string[] strings = new string[nodes.Count];
			for (int index = 0; index < nodes.Count; index++)
			{
				// A RecursivePath element is handed on as markup; a plain path as its text, so
				// "&amp;" reads as "&".
				strings[index] = nodes[index].FirstChild is XmlElement ? nodes[index].InnerXml : nodes[index].InnerText;
			}

			return strings;
		}

		#endregion
	}
}
