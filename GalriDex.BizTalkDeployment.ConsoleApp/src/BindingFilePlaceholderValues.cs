using System;
using System.Collections;
using System.Configuration;
using System.IO;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Returns values for binding file placeholders found in an instance of
	/// the BindingFilePlaceholders class.  The placeholders are defined by
	/// the {xxx} syntax.  If a value has been supplied for a placeholder in
	/// the application configuration file's AppSettings section, it will be
	/// used, otherwise the default value provided in this class will be returned.
	/// </summary>
	/// <example>
	/// This value: "D:\Projects\GalriDex.IntegrationPatternsSample\BizTalk"
	/// 
	/// can be represented as: "{RootInstallDirectory}\BizTalk"
	/// 
	/// Any occurrence of "{RootInstallDirectory}" will be replaced with the value
	/// supplied either by the application configuration file, or this class.
	/// </example>
	public class BindingFilePlaceholderValues
	{
		public const string KEY_DATABASE_SERVER_NAME = "DatabaseServerName";
		public const string KEY_ROOT_INSTALL_DIRECTORY = "RootInstallDirectory";
		public const string KEY_HISGATEWAY_SERVICE_URL = "HISGatewayServiceUrl";
		public const string KEY_EXECUTE_PAYMENTS_SERVER_NAME = "ExecutePaymentsServerName";
		public const string KEY_EXECUTE_PAYMENTS_BROKER_SERVER_NAME = "ExecutePaymentsBrokerServerName";

		private const string defaultDatabaseServerName = @"(local)";
		private const string defaultRootInstallDirectory = @"C:\Program Files\Microsoft Patterns & Practices\GalriDex Integration\";
		private const string defaultHISGatewayServiceUrl = @"http://localhost/Simulator.HISGatewayService/HISGateway.asmx";
		private const string defaultExecutePaymentsServerName = @"localhost";
		private const string defaultExecutePaymentsBrokerServerName = @"localhost";

		private Hashtable defaultReplacementValues;

		/// <summary>
		/// Initializes a new instance of the BindingFilePlaceholderValues class.
		/// </summary>
		public BindingFilePlaceholderValues()
		{
			// The initial capacity of three is only a hint; the Hashtable grows to hold all five
			// defaults.
			defaultReplacementValues = new Hashtable(3);
			// Only keys added here are ever substituted; a placeholder in a binding file without
			// an entry here is left untouched, even if AppSettings defines it.
			defaultReplacementValues.Add(KEY_DATABASE_SERVER_NAME, defaultDatabaseServerName);
			defaultReplacementValues.Add(KEY_ROOT_INSTALL_DIRECTORY, defaultRootInstallDirectory);
			defaultReplacementValues.Add(KEY_HISGATEWAY_SERVICE_URL, defaultHISGatewayServiceUrl);
			defaultReplacementValues.Add(KEY_EXECUTE_PAYMENTS_SERVER_NAME, defaultExecutePaymentsServerName);
			defaultReplacementValues.Add(KEY_EXECUTE_PAYMENTS_BROKER_SERVER_NAME, defaultExecutePaymentsBrokerServerName);
		}

		/// <summary>
		/// Defines the method to handle the event that notifies of the next placeholder value.
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="placeholderValue">Value</param>
		public delegate void EnumeratePlaceholderValuesHandler(string key, string placeholderValue);

		/// <summary>
		/// Provides a mechanism for enumerating placeholder values.
		/// </summary>
		/// <param name="handler">The enumerator method to handle the event that notifies of the next placeholder value.</param>
		public void EnumerateSubstituteValues(EnumeratePlaceholderValuesHandler handler) 
		{
			// Hashtable key order is unspecified, so replacements must not depend on each other's
			// order.
			foreach (string key in defaultReplacementValues.Keys)
			{
				handler(key, this[key]);
			}
		}

		/// <summary>
		/// Gets the value of the specified placeholder.  If a value has been supplied in the
		/// configuration file, it is returned, otherwise the default value is returned.
		/// </summary>
		/// <param name="placeholderKey">Placeholder from binding file</param>
		/// <param name="defaultValue">Default value if not found in configuration file</param>
		/// <returns>Replacement value</returns>
		private string GetPlaceholderValue(string placeholderKey, string defaultValue) 
		{
			// AppSettings overrides the default; a missing key or an empty value both fall back to
			// the default.
			string replacementValue = ConfigurationSettings.AppSettings[placeholderKey];
			if (replacementValue == null || replacementValue.Length == 0) 
			{
				replacementValue = defaultValue;
			}
			// The comparison ignores case, but the Hashtable lookup in the indexer is
			// case-sensitive, so only the exact key reaches here.
			if (placeholderKey.ToLower() == KEY_ROOT_INSTALL_DIRECTORY.ToLower()) 
			{
				// The trailing separator is stripped so templates like
				// "{RootInstallDirectory}\BizTalk" do not produce a doubled backslash; the
				// default, which ends in a separator, is stripped the same way.
				replacementValue = StripDirectorySeparatorFromEndOfPath(replacementValue);
			}
			return replacementValue;
		}

		/// <summary>
		/// Trims the directory separator from the end of the supplied path.
		/// </summary>
		/// <param name="path">Directory path</param>
		/// <example>C:\DirectoryName\ becomes C:\DirectoryName</example>
		/// <returns>Directory path w/o directory separator</returns>
		private string StripDirectorySeparatorFromEndOfPath(string path)
		{
			// Only one trailing separator is removed: "C:\Dir\\" becomes "C:\Dir\".
			if (path.EndsWith(Path.DirectorySeparatorChar.ToString())) 
			{
				return path.Substring(0, path.Length - 1);
			} 
			else 
			{
				return path;
			}
		}

		/// <summary>
		/// Gets the value for the specified placeholder.
		/// </summary>
		public string this[string key] 
		{
			get 
			{
				// An unknown key yields an empty string rather than throwing or returning null.
				if (!defaultReplacementValues.Contains(key)) return string.Empty;
				return GetPlaceholderValue(key, defaultReplacementValues[key].ToString());
			}
		}
	}
}
