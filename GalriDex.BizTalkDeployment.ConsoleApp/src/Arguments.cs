using System;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Parses the command line passed into the application.
	/// </summary>
	internal class Arguments
	{
		private bool deploy;
		private string configSectionName;
		private bool help;
		private string logFile;

		public Arguments()
		{
			deploy = true;
			help = false;
			logFile = string.Empty;
		}

		/// <summary>
		/// Gets or sets whether to run the deploy sequence on BizTalk artifacts.
		/// True causes deployment, false causes undeployment.
		/// </summary>
		public bool Deploy
		{
			get {return deploy;}
			set {deploy = value;}
		}

		/// <summary>
		/// Gets or sets the name of the configuration file section that contains the
		/// DeploymentParameters needed to process the deployment.
		/// </summary>
		public string ConfigSectionName
		{
			get {return configSectionName;}
			set {configSectionName = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the user requested information about
		/// how to use the console application.
		/// </summary>
		public bool Help
		{
			get {return help;}
			set {help = value;}
		}

		/// <summary>
		/// Gets or sets the log file to which output will be redirected.
		/// </summary>
		public string LogFile
		{
			get {return logFile;}
			set {logFile = value;}
		}

		/// <summary>
		/// Parses the command line and returns an instance of the Arguments class.
		/// </summary>
		/// <param name="args">Command line arguments</param>
		/// <returns>Arguments class</returns>
		public static Arguments Parse(string[] args)
		{
			// Between one and three arguments are accepted: the section name or help switch, then
			// at most two options. An empty array throws here before args[0] is read.
			if (args.Length == 0 || args.Length > 3) throw new ArgumentException("Invalid list of arguments.");

			Arguments parsed = new Arguments();

			// The first argument is always either the help switch or the section name, so "-u"
			// alone is read as a section name. The help check is case-sensitive, unlike the
			// options below.
			if (args[0] == "-?" || args[0] == "/?")
				parsed.Help = true;
			else
				parsed.ConfigSectionName = args[0];

			if (args.Length > 1)
			{
				for (int index = 1; index < args.Length; index++)
				{
					// Options are lowered for matching, so the log file path taken from the same
					// string is lowered too.
					string arg = args[index].ToLower();
					if (arg.Equals("-u") || arg.Equals("/u"))
					{
						parsed.Deploy = false;
						continue;
					}

					// Requiring more than nine characters rejects "-logfile:" with an empty path;
					// nine is the length of the "-logfile:" prefix.
					if (arg.Length > 9)
					{
						if (arg.StartsWith("-logfile:") || arg.StartsWith("/logfile:"))
						{
							// For "/logfile:C:\Out.txt" this yields "c:\out.txt", with the prefix
							// removed and the path lowered.
							parsed.LogFile = arg.Substring(9);
							continue;
						}
					}

					// Anything not matched above, including a repeated help switch, is rejected so
					// typos are not silently ignored.
					throw new ArgumentException(string.Format("Invalid parameter: '{0}'.", args[index]));
				}
			}

			return parsed;
		}

		/// <summary>
		/// Gets a string representation of the options available to use the application.
		/// </summary>
		/// <returns>Usage information</returns>
		public static string Usage()
		{
			return "BizTalkDeployment <ConfigSectionName> [-u] [-logfile:<LogFilePath>]" +
				Environment.NewLine +
				Environment.NewLine +
				"Stops in-process hosts, then deploys assemblies and ports, binds and readies" + Environment.NewLine +
				"ports, and starts orchestrations." +
				Environment.NewLine +
				Environment.NewLine +
				"<ConfigSectionName>        Name of the configuration file section containing" + Environment.NewLine +
				"                           the deployment parameters. (Case sensitive)" +
				Environment.NewLine +
				"[-u]                       Undeploy assemblies and ports." +
				Environment.NewLine +
				"[-logfile:<LogFilePath>]   Redirect output to <LogFilePath>." +
				Environment.NewLine;
		}
	}
}
