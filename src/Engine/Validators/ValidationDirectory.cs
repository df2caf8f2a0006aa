using System;
using System.Xml.Serialization;

namespace WeldaZo.Engine.Validators
{
	[Serializable]
	public class ValidationDirectory
	{
		private string _name;
		private string _path;
		private ValidationMethod[] _validationMethods;

		/// <summary>
		/// Default constructor. Needed for deserialization.
		/// </summary>
		public ValidationDirectory()
		{
		}

		/// <summary>
		/// Constructor with all necessary parameters.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="path"></param>
		/// <param name="validationMethods"></param>
		public ValidationDirectory(string name, string path, ValidationMethod[] validationMethods)
		{
			_name = name;
			_path = path;
			_validationMethods = validationMethods;
		}

		/// <summary>
		/// Name and Path are XML attributes, not child elements, in the configuration file.
		/// </summary>
		[XmlAttribute]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlAttribute]
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		/// <summary>
		/// The validation methods array.
		/// </summary>
		public ValidationMethod[] ValidationMethods
		{
			get { return _validationMethods; }
			set { _validationMethods = value; }
		}
	}
}
