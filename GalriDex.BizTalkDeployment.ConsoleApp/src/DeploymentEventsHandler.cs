using System;
using System.Collections;
using System.IO;

using GalriDex.BizTalkDeployment.Core;
using GalriDex.BizTalkDeployment.Core.Providers;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Handles the events fired by the deployment.
	/// </summary>
	public class DeploymentEventsHandler
	{
		private DeploymentEventArgs deploymentEventArgs;
		private ArrayList backedUpBindingFiles;

		#region Start/End Deployment Events
		/// <summary>
		/// Defines the method to handle the beginning of the deployment process.
		/// </summary>
		/// <param name="sender">DeploymentController object</param>
		/// <param name="args">Deployment parameters</param>
		public void BeginDeploymentEventHandler(object sender, DeploymentEventArgs args) 
		{
			deploymentEventArgs = args;
			backedUpBindingFiles = new ArrayList();
			// The backup must come before the update so it holds the placeholders, not substituted
			// values.
			BackupOriginalBindingFiles();
			UpdateAllBindingFiles();
		}

		/// <summary>
		/// Defines the method to handle the end of the deployment process.
		/// </summary>
		/// <param name="sender">DeploymentController object</param>
		/// <param name="args">Deployment parameters</param>
		public void EndDeploymentEventHandler(object sender, DeploymentEventArgs args) 
		{
			deploymentEventArgs = args;
			// Restoring puts the placeholders back so the same binding files can be reused on the
			// next run.
			RestoreOriginalBindingFiles();
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Saves original binding file contents so the source can be
		/// re-used in subsequent runs.
		/// </summary>
		private void BackupOriginalBindingFiles() 
		{
			deploymentEventArgs.DeploymentParameters.EnumerateAllBindingFiles(new DeploymentParameters.EnumerateParameterHandler(BackupBindingFile));
		}

		/// <summary>
		/// Restores backed-up binding files back to their original contents with placeholders.
		/// </summary>
		private void RestoreOriginalBindingFiles() 
		{
			// A file whose backup failed was left as it was, and another run's backup may stand there.
			foreach (string bindingFilePath in backedUpBindingFiles)
			{
				RestoreBindingFile(bindingFilePath);
			}
		}

		/// <summary>
		/// Backs up the supplied binding file.
		/// </summary>
		/// <param name="bindingFilePath">Binding file to back up</param>
		private void BackupBindingFile(string bindingFilePath) 
		{
			try 
			{
				// The backup sits beside the file with its extension changed, for example
				// "Ports.xml" becomes "Ports.backup". Two binding files that differ only by
				// extension would share one backup. An existing backup is overwritten.
				File.Copy(bindingFilePath, Path.ChangeExtension(bindingFilePath, ".backup"), true);
				backedUpBindingFiles.Add(bindingFilePath);
			}
			catch (Exception ex) 
			{
				// Errors are logged and the run goes on, so one failing file does not stop the
				// others.
				deploymentEventArgs.Log.LogError(string.Format("Error backing up binding file: {0}{1}{2}", bindingFilePath, Environment.NewLine, ex));
			}
		}

		/// <summary>
		/// Restores the supplied binding file.
		/// </summary>
		/// <param name="bindingFilePath">Binding file to restore</param>
		private void RestoreBindingFile(string bindingFilePath) 
		{
			try 
			{
				string backupFile = Path.ChangeExtension(bindingFilePath, ".backup");
				// The backup is deleted only after the copy succeeds; if the copy fails, the
				// backup is kept for manual recovery.
				File.Copy(backupFile, bindingFilePath, true);
				File.Delete(backupFile);
			}
			catch (Exception ex) 
			{
				deploymentEventArgs.Log.LogError(string.Format("Error restoring binding file: {0}{1}{2}", bindingFilePath, Environment.NewLine, ex));
			}
		}

		/// <summary>
		/// Loops through each backed-up binding file and updates the placeholders.
		/// </summary>
		private void UpdateAllBindingFiles() 
		{
			// A file whose backup failed keeps its placeholders, as the restore could not bring
			// them back.
			foreach (string bindingFilePath in backedUpBindingFiles)
			{
				UpdateBindingFile(bindingFilePath);
			}
		}

		/// <summary>
		/// Updates the placeholders in the supplied binding file.
		/// </summary>
		/// <param name="bindingFilePath">Binding file path</param>
		private void UpdateBindingFile(string bindingFilePath) 
		{
			BindingFileUpdater bindingFile = new BindingFileUpdater();
			// Each file gets a new updater, so no contents carry over between files.
			bindingFile.Initialize(new FileStreamProvider(bindingFilePath), deploymentEventArgs.Log);
			bindingFile.Update();
		}
		#endregion
	}
}
