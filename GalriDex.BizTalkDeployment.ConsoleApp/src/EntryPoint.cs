/*
 * Parses the command line, optionally sends console output to a log file opened for appending,
 * then either prints usage or loads the named parameter block from the bizTalkDeploymentParameters
 * section and deploys or undeploys it. RunDeployment hooks one DeploymentEventsHandler to the
 * begin and end events of both runs, so binding files are backed up and filled in first and
 * restored afterwards. Bad arguments or an unknown section name print the message and usage.
 */
using System;
using System.Configuration;
using System.IO;

using GalriDex.BizTalkDeployment.Core;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Provides the application entry point.
	/// </summary>
	class EntryPoint
	{
		/// <summary>
		/// Entry point for the application.  All logic for deploying
		/// artifacts to BizTalk starts here.
		/// </summary>
		/// <param name="args">Command line arguments</param>
		[STAThread]
		static void Main(string[] args)
		{
			StreamWriter fileLogger = null;

			// Captured before any redirect, so the original console writer can be put back when an
			// IOException escapes.
			using (TextWriter consoleOut = Console.Out)
			{
				try
				{
					Arguments commandLine = Arguments.Parse(args);

					// Redirect output to a log file
					if (commandLine.LogFile != string.Empty)
					{
						// True appends, so repeated runs add to one log.
						fileLogger = new StreamWriter(commandLine.LogFile, true);
						Console.SetOut(fileLogger);
					}

					if (commandLine.Help)
					{
						Console.WriteLine(Arguments.Usage());
					}
					else
					{
						// The cast expects the DeploymentParametersCollection that
						// BizTalkDeploymentConfigSectionHandler.Create returns.
						DeploymentParametersCollection parameters = (DeploymentParametersCollection)ConfigurationSettings.GetConfig("bizTalkDeploymentParameters");
						// An unknown name throws ArgumentException listing the valid names, which
						// the handler below prints.
						DeploymentParameters deploymentParameters = parameters[commandLine.ConfigSectionName];

						Console.Write(deploymentParameters.ToString());
						RunDeployment(deploymentParameters, commandLine);
					}
				}
				catch (IOException)
				{
					// fileLogger is closed in finally, so output after this must go to the
					// original console.
					Console.SetOut(consoleOut);
					throw;
				}
				catch (ArgumentException ex)
				{
					Console.WriteLine(ex.Message);
					Console.WriteLine();
					Console.WriteLine(Arguments.Usage());
				}
				finally
				{
					// Runs on every path; closing flushes the log.
					if (fileLogger != null) fileLogger.Close();
				}
			}
		}

		/// <summary>
		/// Runs the deployment or undeployment process on the supplied
		/// deploymentParameters.
		/// </summary>
		/// <param name="deploymentParameters">Deployment parameters</param>
		/// <param name="arguments">Command line arguments</param>
		private static void RunDeployment(DeploymentParameters deploymentParameters, Arguments arguments)
		{
			DeploymentEventsHandler deploymentEvents = new DeploymentEventsHandler();

			DeploymentController controller = new DeploymentController(deploymentParameters);
			controller.BeginDeploy += new DeploymentController.DeployEventHandler(deploymentEvents.BeginDeploymentEventHandler);
			controller.EndDeploy += new DeploymentController.DeployEventHandler(deploymentEvents.EndDeploymentEventHandler);
			// Undeploy uses the same backup, update and restore handlers as deploy.
			controller.BeginUndeploy += new DeploymentController.DeployEventHandler(deploymentEvents.BeginDeploymentEventHandler);
			controller.EndUndeploy += new DeploymentController.DeployEventHandler(deploymentEvents.EndDeploymentEventHandler);

			if (arguments.Deploy)
				controller.Deploy();
			else
				controller.Undeploy();

			// A new delegate removes the earlier one because delegates compare equal by target and
			// method.
			controller.EndUndeploy -= new DeploymentController.DeployEventHandler(deploymentEvents.EndDeploymentEventHandler);
			controller.BeginUndeploy -= new DeploymentController.DeployEventHandler(deploymentEvents.BeginDeploymentEventHandler);
			controller.EndDeploy -= new DeploymentController.DeployEventHandler(deploymentEvents.EndDeploymentEventHandler);
			controller.BeginDeploy -= new DeploymentController.DeployEventHandler(deploymentEvents.BeginDeploymentEventHandler);
		}
	}
}
