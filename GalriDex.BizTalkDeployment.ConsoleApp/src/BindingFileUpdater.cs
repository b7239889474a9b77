using System;
using System.Text;
using System.IO;
using System.Xml;

using GalriDex.BizTalkDeployment.Core.Logging;
using GalriDex.BizTalkDeployment.Core.Providers;
using IStreamProvider = GalriDex.BizTalkDeployment.Core.Providers.IStreamProvider;

namespace GalriDex.BizTalkDeployment.ConsoleApp
{
	/// <summary>
	/// Provides the mechanism for updating a binding file's placeholder values.
	/// </summary>
	public class BindingFileUpdater
	{
		private IStreamProvider streamProvider;
		private LogBase log;

		private string contents;

		/// <summary>
		/// Initializes the instance of the BindingFileUpdater class.
		/// </summary>
		/// <param name="streamProvider">Stream provider from which to read and write binding file contents</param>
		/// <param name="log">Logging mechanism</param>
		public void Initialize(IStreamProvider streamProvider, LogBase log) 
		{
			this.streamProvider = streamProvider;
			this.log = log;
		}

		/// <summary>
		/// Updates the binding file using the stream provider supplied when
		/// the Initialize method is called.
		/// </summary>
		public void Update() 
		{
			UpdatePlaceholderValues();
		}

		/// <summary>
		/// Reads the contents of the binding file and replaces the placeholders with their
		/// defined values.
		/// </summary>
		private void UpdatePlaceholderValues() 
		{
			BindingFilePlaceholderValues placeholderValues = new BindingFilePlaceholderValues();
			
			// Read, replace, and save run in that order on one shared contents field; if the read
			// fails, contents stays null, replacements are skipped, and the file is not written.
			GetBindingFileContents();
			placeholderValues.EnumerateSubstituteValues(new BindingFilePlaceholderValues.EnumeratePlaceholderValuesHandler(ReplacePlaceholderWithValue));
			if (contents != null) SaveBindingFileContents();
		}

		/// <summary>
		/// Gets the contents of the binding file from the streamProvider.
		/// </summary>
		private void GetBindingFileContents() 
		{
			try 
			{
				// Disposing the reader closes the provider's stream before the write-mode stream
				// is requested.
				using (StreamReader reader = new StreamReader(streamProvider.GetStream()))
				{
					contents = reader.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				// Failures are logged rather than thrown, so deployment continues with whatever
				// the file held.
				log.LogError(ex.Message);
			}
		}

		/// <summary>
		/// Replaces all placeholders with the specified actual value.
		/// </summary>
		/// <param name="placeholder">Placeholder to be replaced</param>
		/// <param name="value">Actual value</param>
		private void ReplacePlaceholderWithValue(string placeholder, string value) 
		{
			if (contents != null) 
			{
				// Braces are added here, so the key "DatabaseServerName" matches
				// "{DatabaseServerName}". Every occurrence is replaced.
				contents = contents.Replace("{" + placeholder + "}", XmlEncode(value));
			}
		}

		/// <summary>
		/// Saves the updated binding file contents.
		/// </summary>
		private void SaveBindingFileContents() 
		{
			try 
			{
				// GetStream(true) is the write-mode stream; disposing the writer flushes the text
				// before the file is used.
				using (StreamWriter writer = new StreamWriter(streamProvider.GetStream(true)))
				{
					writer.Write(contents);
				}
			}
			catch (Exception ex)
			{
				log.LogError(ex.Message);
			}
		}

		/// <summary>
		/// Replaces characters in the supplied value that would cause the file to become 
		/// invalid XML with their automatically generated escape sequences.
		/// </summary>
		/// <param name="value">String which may contain characters that would break the XML</param>
		/// <returns>XML friendly string</returns>
		private string XmlEncode(string value)
		{
			StringBuilder encodedStringBuilder = new StringBuilder();

			// XmlTextWriter handles the replacement of any invalid characters
			XmlTextWriter writer = new XmlTextWriter(new StringWriter(encodedStringBuilder));
			// WriteString escapes characters such as "&": the default root directory's "Patterns &
			// Practices" becomes "Patterns &amp; Practices".
			writer.WriteString(value);
			
			return encodedStringBuilder.ToString();
		}
	}
}
