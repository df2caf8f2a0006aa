/*
 * Holds the validation configuration deserialized from an XML file and shares it through the
 * static Current. Load does not fill the instance it is called on. Instead it deserializes a new
 * ValidationManager from ConfigurationFile and stores that as Current, and Current's getter also
 * triggers this lazily.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Zeta.EnterpriseLibrary.Common;
namespace WeldaZo.Engine.Validators
{
	[Serializable]
	public class ValidationManager
	{
		#region To layout

		private static ValidationManager _currentValidationManager;
		
		private ValidationDirectory[] _validationDirectories;
		private string _configurationFile;
		private string _emailSubjectSummary;

		public void Load()
		{
			load(ConfigurationFile);
		}

		private static void load(string fileName)
		{
			Logger.LogInfo(string.Format("Loading from configuration file '{0}'.", fileName), true);

			// A null, empty or missing file name throws, with the name shown as empty when it is
			// null.
			if (string.IsNullOrEmpty(fileName) == false && File.Exists(fileName))
			{
				using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					var serializer = new XmlSerializer(typeof(ValidationManager));

					// DTDs are rejected and no resolver is set, so the reader fetches no external
					// entities or documents.
					var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
					using (var reader = XmlReader.Create(fileStream, readerSettings))
					{
						_currentValidationManager = (ValidationManager)serializer.Deserialize(reader);
					}
				}
			}
			else
			{
				throw new Exception(string.Format("Configuration file '{0}' does not exist.", fileName ?? string.Empty));
			}
		}

		public static ValidationManager Current
		{
			get
			{
				if (_currentValidationManager == null)
				{
					// This new instance has no ConfigurationFile, so the lazy load throws unless
					// Current was set or loaded earlier.
					new ValidationManager().Load();
				}

				return _currentValidationManager;
			}
			set { _currentValidationManager = value; }
		}
		#endregion

		public ValidationDirectory[] ValidationDirectories
		{
			get { return _validationDirectories; }
			set { _validationDirectories = value; }
		}

		/// <summary>
		/// Because this property is public and writable, it is also serialized, so the loaded
		/// Current holds whatever value the XML file contains here.
		/// </summary>
		public string ConfigurationFile
		{
			get { return _configurationFile; }
			set { _configurationFile = value; }
		}

		public string EMailSubjectSummary
		{
			get { return _emailSubjectSummary; }
			set { _emailSubjectSummary = value; }
		}
	}
}
