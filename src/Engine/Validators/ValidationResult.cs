using System;
using System.Collections.Generic;

namespace WeldaZo.Engine.Validators
{
	/// <summary>
	/// Represents the result of a validation of all <see cref="ValidationDirectory"/>s using the added <see cref="ValidationMethodResult"/>s
	/// </summary>
	public class ValidationResult
	{
		#region Constructors
		#region ValidationResult
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationResult"/> with a specified <see cref="ValidationDirectory"/>
		/// the validation has been performed on.
		/// </summary>
		/// <param name="validationDirectory">ValidationDirectory the validation has been performed on.</param>
		public ValidationResult( ValidationDirectory validationDirectory )
		{
			// Details stays null until it is set, so the Log column and $validationresult$ then
			// get empty text.
			ValidationDirectory = validationDirectory;
		}
		#endregion

		#region ValidationResult
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationResult"/> with a specified <see cref="ValidationDirectory"/>
		/// the validation has been performed on and validation result details.
		/// </summary>
		/// <param name="validationDirectory">ValidationDirectory the validation has been performed on.</param>
		/// <param name="details">Validation result details.</param>
		public ValidationResult( ValidationDirectory validationDirectory, string details )
		{
			ValidationDirectory = validationDirectory;
			_details = details;
		}
		#endregion
		#endregion

		#region Methods (2)
		// Adds a new ValidationMethodResult with the specified values to all method results.
		#region AddValidationMethodResult
		/// <summary>
		/// Adds a new <see cref="ValidationMethodResult"/> with the specified values to all method results.
		/// </summary>
		/// <param name="validationMethod"></param>
		/// <param name="success"></param>
		/// <param name="details"></param>
		public void AddValidationMethodResult( ValidationMethod validationMethod, bool success, string details )
		{
			// Builds a new array on every call instead of growing the old one, so an array read
			// earlier from ValidationMethodResults keeps its old length. A null array counts as
			// empty.
			List<ValidationMethodResult> validationMethodResults = new List<ValidationMethodResult>();
			if( _validationMethodResults != null )
				validationMethodResults.AddRange( _validationMethodResults );
			validationMethodResults.Add( new ValidationMethodResult( validationMethod, success, details ) );
			_validationMethodResults = validationMethodResults.ToArray();
		}
		#endregion

		#region AddValidationMethodResult
		/// <summary>
		/// Adds a new <see cref="ValidationMethodResult"/> to the list of method results.
		/// </summary>
		/// <param name="validationMethodResult"></param>
		public void AddValidationMethodResult( ValidationMethodResult validationMethodResult )
		{
			// Uses the same copy-and-replace as the other overload. The result is appended as
			// given.
			List<ValidationMethodResult> validationMethodResults = new List<ValidationMethodResult>();
			if( _validationMethodResults != null )
				validationMethodResults.AddRange( _validationMethodResults );
			validationMethodResults.Add( validationMethodResult );
			_validationMethodResults = validationMethodResults.ToArray();			
		}
		#endregion
		#endregion

		#region Properties (8)
		// The validation directory the validation has been performed on. 
		#region ValidationDirectory
		private ValidationDirectory _validationDirectory;
		/// <summary>
		/// The validation directory the validation has been performed on. 
		/// </summary>
		public ValidationDirectory ValidationDirectory
		{
			get { return _validationDirectory; }
			set { _validationDirectory = value; }
		}
		#endregion

		// Validation result details.
		#region Details
		private string _details;
		/// <summary>
		/// Validation result details.
		/// </summary>
		public string Details
		{
			get { return _details; }
			set { _details = value; }
		}
		#endregion

		// Validation result details including all validation method details
		#region DetailsIncludingMethodResultsDetails
		/// <summary>
		/// Validation result details including all validation method details
		/// </summary>
		public string DetailsIncludingMethodResultsDetails
		{
			get
			{
				// Only failed methods add to the text, each on a new line after the result's own
				// details. Example: details "Checked" with failures "A" and "B" gives "Checked",
				// "A" and "B" on three lines. If details is null, the text starts with a line
				// break.
				string detailsincludingmethodresultsdetails = _details;

				// Add all details if validation method failed
				if( _validationMethodResults != null )
					foreach( ValidationMethodResult validationmethodresult in _validationMethodResults )
						if( !validationmethodresult.SuccessfullyValidated )
							detailsincludingmethodresultsdetails += Environment.NewLine + validationmethodresult.Details;

				return detailsincludingmethodresultsdetails;
			}
			// The setter writes plain Details, so reading the property back returns the set value
			// plus the failed methods' details.
			set { _details = value; }
		}
		#endregion

		// The results of the individual validation methods operated on the validation directory. 
		#region ValidationMethodResults
		private ValidationMethodResult[] _validationMethodResults;
		/// <summary>
		/// The results of the individual validation methods operated on the validation directory. 
		/// </summary>
		public ValidationMethodResult[] ValidationMethodResults
		{
			get
			{
				return _validationMethodResults;
			}
			set
			{
				_validationMethodResults = value;
			}
		}
		#endregion

		// Other errors occured which couldn't be attached to any validation method. (e.g. missing validation method)
		#region OtherErrors
		private bool _otherErrors;
		/// <summary>
		/// Other errors occured which couldn't be attached to any validation method. (e.g. missing validation method)
		/// </summary>
		public bool OtherErrors
		{
			get { return _otherErrors; }
			set { _otherErrors = value; }
		}
		#endregion

		#region SuccessfullyValidated
		/// <summary>
		/// Indicates if the directory is successfully validated.
		/// </summary>
		public bool SuccessfullyValidated
		{
			// No method results, whether null or empty, counts as success. OtherErrors is not
			// checked here, so callers test it separately.
			get
			{
				// Check for successful validation
				if( _validationMethodResults != null )
					foreach( ValidationMethodResult m in _validationMethodResults )
						if( !m.SuccessfullyValidated )
							return false;
				return true;
			}
		}
		#endregion

		#region HighestUnsuccessfulValidationMethodSignificance
		/// <summary>
		/// Returns the highest significance level of all unsuccessful validation methods.
		/// </summary>
		public ValidationMethod.ValidationSignificanceLevelType HighestUnsuccessfulValidationMethodSignificance
		{
			get
			{
				// Starts at None, so it stays None when no method failed. The < comparison uses
				// the enum's underlying values, so reordering ValidationSignificanceLevelType
				// changes which level counts as highest.
				ValidationMethod.ValidationSignificanceLevelType highestSignificanceLevel = ValidationMethod.ValidationSignificanceLevelType.None;
				if( _validationMethodResults != null )
					foreach( ValidationMethodResult m in _validationMethodResults )
						if( !m.SuccessfullyValidated )
							if( highestSignificanceLevel < m.ValidationMethod.SignificanceLevel )
								highestSignificanceLevel = m.ValidationMethod.SignificanceLevel;
				return highestSignificanceLevel;
			}
		}
		#endregion

		#region ValidationResultString
		/// <summary>
		/// A validation result string (successful, warning, failed) representing the validation result state in a human readable format.
		/// </summary>
		public string ValidationResultString
		{
			get
			{
				// OtherErrors alone forces this branch. With no failed method the level is None,
				// and the text is "Failed".
				if( SuccessfullyValidated && !OtherErrors )
					return "Successful";
				else
				{
					switch( HighestUnsuccessfulValidationMethodSignificance )
					{
						case ValidationMethod.ValidationSignificanceLevelType.ErrorLevel:
							return "Failed";
						case ValidationMethod.ValidationSignificanceLevelType.WarningLevel:
							return "Warning";
						default:
							return "Failed";
					}
				}
			}
		}
		#endregion
		#endregion

		#region Nested Types for ValidationResult (1)

		/// <summary>
		/// Represents the validation result of one validation method.
		/// </summary>
		public class ValidationMethodResult
		{
			#region Constructors
			#region ValidationMethodResult
			/// <summary>
			/// Initializes the <see cref="ValidationMethodResult"/> with a specified <see cref="ValidationMethod"/>.
			/// </summary>
			/// <param name="validationMethod">Validation method related to the result.</param>
			public ValidationMethodResult( ValidationMethod validationMethod )
			{
				// Success defaults to false, so a result built with this constructor counts as
				// failed until SuccessfullyValidated is set.
				ValidationMethod = validationMethod;
			}
			#endregion

			#region ValidationMethodResult
			/// <summary>
			/// Initializes the <see cref="ValidationMethodResult"/> with a specified <see cref="ValidationMethod"/>,
			/// it's validation state and details.
			/// </summary>
			/// <param name="validationMethod">Validation method related to the result.</param>
			/// <param name="success">Validation success state.</param>
			/// <param name="details">Validation method details.</param>
			public ValidationMethodResult( ValidationMethod validationMethod, bool success, string details )
			{
				ValidationMethod = validationMethod;
				SuccessfullyValidated = success;
				Details = details;
			}
			#endregion
			#endregion

			#region Properties (5)
			// Get or sets the validation method related to this validation method result.
			#region ValidationMethod
			private ValidationMethod _validationMethod;
			/// <summary>
			/// Get or sets the validation method related to this validation method result.
			/// </summary>
			public ValidationMethod ValidationMethod
			{
				get { return _validationMethod; }
				set { _validationMethod = value; }
			}
			#endregion

			// Validation success state.
			#region SuccessfullyValidated
			private bool _success;
			/// <summary>
			/// Validation success state.
			/// </summary>
			public bool SuccessfullyValidated
			{
				get { return _success; }
				set { _success = value; }
			}
			#endregion

			#region DetectedValue
			/// <summary>
			/// Neither constructor sets this. It stays null unless assigned and then shows as an
			/// empty Detected value cell.
			/// </summary>
			private string _detectedValue;

			public string DetectedValue
			{
				get { return _detectedValue; }
				set { _detectedValue = value; }
			}
			#endregion

			// Validation method result details.
			#region Details
			private string _details;
			/// <summary>
			/// Validation method result details.
			/// </summary>
			public string Details
			{
				get { return _details; }
				set { _details = value; }
			}
			#endregion

			#region ValidationMethodResultString
			/// <summary>
			/// Gets a string representing the result of the validation method in a human readable format.
			/// </summary>
			public string ValidationMethodResultString
			{
				get
				{
					if( SuccessfullyValidated )
						return "Successful";
					else
					{
						switch( ValidationMethod.SignificanceLevel )
						{
							case WeldaZo.Engine.Validators.ValidationMethod.ValidationSignificanceLevelType.ErrorLevel:
								return "Failed";
							case WeldaZo.Engine.Validators.ValidationMethod.ValidationSignificanceLevelType.WarningLevel:
								return "Warning";
							default:
								return "Failed";
						}
					}
				}
			}
			#endregion
			#endregion
		}

		#endregion
	}
}
