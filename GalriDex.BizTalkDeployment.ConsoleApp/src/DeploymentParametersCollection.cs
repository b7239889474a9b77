using System;
using System.Collections;

using GalriDex.BizTalkDeployment.Core;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Provides a mechanism for containing a collection of DeploymentParameters
	/// objects by name.
	/// </summary>
	public class DeploymentParametersCollection
	{
		private Hashtable deploymentParametersCollection;

		/// <summary>
		/// Initializes a new instance of the DeploymentParametersCollection class.
		/// </summary>
		public DeploymentParametersCollection() 
		{
			this.deploymentParametersCollection = new Hashtable();
		}

		/// <summary>
		/// Adds the specified DeploymentParameters object to the collection.
		/// </summary>
		/// <param name="key">Name of the DeploymentParameters object</param>
		/// <param name="deploymentParameters">DeploymentParameters object</param>
		public void Add(string key, DeploymentParameters deploymentParameters) 
		{
			// The indexer is used instead of Hashtable.Add, so a duplicate name overwrites the
			// earlier entry rather than throwing.
			this.deploymentParametersCollection[key] = deploymentParameters;
		}

		/// <summary>
		/// Gets the specified DeploymentParameters object from the collection.
		/// </summary>
		public DeploymentParameters this[string key] 
		{
			get 
			{
				// ArgumentException is thrown so the entry point prints this message with the
				// usage text. Lookups are case-sensitive.
				if (!this.deploymentParametersCollection.Contains(key)) throw new ArgumentException(string.Format("Invalid configuration file section name: '{0}'. Valid names are: {1}.", key, ValidKeys));
				return (DeploymentParameters)this.deploymentParametersCollection[key];
			}
		}

		/// <summary>
		/// Gets a comma-delimited string of valid keys in the collection.
		/// </summary>
		private string ValidKeys
		{
			get 
			{
				string[] keys = new string[this.deploymentParametersCollection.Keys.Count];
				this.deploymentParametersCollection.Keys.CopyTo(keys, 0);
				// Keys appear in Hashtable order, which is unspecified.
				return string.Join(", ", keys);
			}
		}
	}
}
