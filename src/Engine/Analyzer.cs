/*
 * Turns directory validation results into one HTML status e-mail. Analyze collects an HTML
 * fragment for each failed result, taken from the warning or error template, and then always sends
 * a single summary mail. That mail fills the summary template with a table of all results and
 * embeds every fragment. Placeholders are plain "$name$" string replacements. Macros are expanded
 * last, after all placeholders are filled in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using WeldaZo.AppHost;
using WeldaZo.Engine.Validators;
using WeldaZo.Helper;

namespace WeldaZo.Engine
{
	/// <summary>
	/// Analyzes the <see cref="ValidationResult"/>s.
	/// </summary>
	public class Analyzer
	{
		#region Methods (9) 

		// Public Methods (1) 

		/// <summary>
		/// Analyzes the specified <see cref="ValidationResult"/>s.
		/// </summary>
		/// <param name="validationResults"></param>
		public static void Analyze( ValidationResult[] validationResults )
		{
			// E-mail message details for each failed validation result.
			List<string> mailDetailFragments = new List<string>();

			// With a null array no fragments are collected, but the summary mail is still sent,
			// showing a header-only table and a count of 0.
			if( validationResults != null )
			{
				foreach( ValidationResult validationResult in validationResults )
				{
					// Null entries are skipped only here; the summary table later goes through the
					// full array again.
					if( validationResult != null )
					{
						// If validation failed or errors occured send a detailed validation status e-mail.
						if( !validationResult.SuccessfullyValidated || validationResult.OtherErrors )
						{
							// A result counts as failed when any method result failed or
							// OtherErrors is set.
							Logger.LogInfo( string.Format( "Validation of '{0}' failed. Sending detailed validation result e-mail message.", validationResult.ValidationDirectory.Name ), true );
							// The fragment is only collected here and is sent later inside the
							// summary mail. Fragments keep the order of the input array.
							mailDetailFragments.Add( generateDetailedValidationResultEmailFragment( validationResult ) );
						}
					}
				}
			}

			// After processing and sending all detail (error) messages send a general validation summary e-mail.
			Logger.LogInfo( "Sending summary validation result e-mail message.", true );
			// Runs every time, even when nothing failed, so a summary goes out on each analysis.
			sendSummaryEmail( validationResults, mailDetailFragments );
		}

		// Private Methods (8) 

		#region sendSummaryEmail
		/// <summary>
		/// Send a validation summary e-mail including detail e-mail messages for errors.
		/// </summary>
		/// <param name="validationResults"></param>
		/// <param name="detailFragments"></param>
		private static void sendSummaryEmail( IEnumerable<ValidationResult> validationResults, ICollection<string> detailFragments )
		{
			// When the template is missing, the only result is a log entry and no mail is sent.
			if( File.Exists( Settings.MailTemplateSummaryFilePath ) )
			{
				using( StreamReader templateReader = new StreamReader( Settings.MailTemplateSummaryFilePath ) )
				{
					string content = templateReader.ReadToEnd();
					templateReader.Close();

					// The summary placeholders ($machine$, $validationdate$, $summarytable$) are
					// replaced before the fragments are inserted, so text inside the fragments is
					// not scanned for these placeholders.
					content = replacePlaceholders( content, validationResults );

					string subject;
					// A non-empty subject from ValidationManager.Current overrides the configured
					// one. "@ServerName" is replaced only in the configured subject.
					if( string.IsNullOrEmpty( ValidationManager.Current.EMailSubjectSummary ) )
					{
						subject = Settings.MailSubjectSummary;
						subject = subject.Replace( "@ServerName", Environment.MachineName );
					}
					else
					{
						subject = ValidationManager.Current.EMailSubjectSummary;
					}

					// Each fragment is followed by a line break when joined.
					StringBuilder detailfragments = new StringBuilder();
					foreach( string detailFragment in detailFragments )
						detailfragments.AppendLine( detailFragment );

					subject = subject.Replace( "$detailfragments$", detailfragments.ToString() );
					// The count is the number of collected fragments, including empty ones from
					// missing templates. For example, 5 results with 2 failed give "2".
					subject = subject.Replace( "$errorandwarningcount$", detailFragments.Count.ToString() );
					
					content = content.Replace( "$detailfragments$", detailfragments.ToString() );
					content = content.Replace( "$errorandwarningcount$", detailFragments.Count.ToString() );
					
					// Runs after all placeholders are replaced, so macros inside the inserted
					// fragments and tables are expanded too.
					subject = Zeta.EnterpriseLibrary.Logging.LogCentral.ExpandFilePathMacros(subject);
					content = Zeta.EnterpriseLibrary.Logging.LogCentral.ExpandFilePathMacros(content);
					
					// Sender and recipient are read from the configuration at send time.
					WeldaZo.Helper.MailHelper.SendMail( Settings.MailFrom,Settings.MailTo,subject,content);
				}
			}
			else
				Logger.LogInfo( string.Format( "Error sending validation summary e-mail message. Template file '{0}' does not exist.", Settings.MailTemplateSummaryFilePath ), true );
		}
		#endregion

		#region generateDetailedValidationResultEmailFragment
		/// <summary>
		/// Generates an HTML e-mail fragment for a validation result.
		/// </summary>
		/// <param name="validationResult"></param>
		/// <returns></returns>
		private static string generateDetailedValidationResultEmailFragment( ValidationResult validationResult )
		{
			// Validation successful and no other errors -> return empty string.
			if( !validationResult.SuccessfullyValidated || validationResult.OtherErrors )
			{
				// Open email warning fragment template file.
				string detailMailTemplateFilePath;

				// Warnings use the warning template. Errors and None use the error template. None
				// occurs when only OtherErrors is set, because the highest level is taken from
				// failed method results alone.
				switch( validationResult.HighestUnsuccessfulValidationMethodSignificance )
				{
					case ValidationMethod.ValidationSignificanceLevelType.WarningLevel:
						detailMailTemplateFilePath = Settings.MailTemplateWarningFilePath;
						break;
					case ValidationMethod.ValidationSignificanceLevelType.ErrorLevel:
						detailMailTemplateFilePath = Settings.MailTemplateErrorFilePath;
						break;
					case ValidationMethod.ValidationSignificanceLevelType.None:
						detailMailTemplateFilePath = Settings.MailTemplateErrorFilePath;
						break;
					default:
						detailMailTemplateFilePath = null;
						break;
				}

				// A null path (an unlisted level) or a missing file is logged, and an empty
				// fragment is returned. The caller still adds it to the list and counts it.
				if( detailMailTemplateFilePath != null && File.Exists( detailMailTemplateFilePath ) )
				{
					using( StreamReader templateReader = new StreamReader( detailMailTemplateFilePath ) )
					{
						string content = templateReader.ReadToEnd();
						// Uses the single-result overload, which also fills in the method table.
						return replacePlaceholders( content, validationResult );
					}
				}
				else
				{
					Logger.LogInfo( string.Format( "Error sending detailed validation result e-mail message. Template file '{0}' does not exist.", detailMailTemplateFilePath ), true );
					return string.Empty;
				}
			}
			// Reached only for a result with no failed methods and no other errors; Analyze
			// already filters these out.
			return string.Empty;
		}
		#endregion

		#region generateValidationResultsTable
		/// <summary>
		/// Generates an HTML fragment with all validation results.
		/// </summary>
		/// <param name="validationResults"></param>
		/// <returns></returns>
		private static string generateValidationResultsTable( IEnumerable<ValidationResult> validationResults )
		{
			// Builds the summary table row by row; each result adds one row with four cells.
			StringBuilder table = new StringBuilder();
			
			table.Append("<table>");
			table.Append("<tr>");
			table.Append("<th>Name</th>");
			table.Append("<th>Path</th>");
			table.Append("<th>Validation</th>");
			table.Append("<th>Log</th>");
			table.Append("</tr>");

			// A null sequence gives a table with only the header row.
			if( validationResults != null )
				foreach( ValidationResult validationResult in validationResults )
				{
					table.Append("<tr>");
					
					table.Append(string.Format("<td nowrap>{0}</td>", validationResult.ValidationDirectory.Name));
					// The directory path is used both as the link target and as the link text.
					table.Append(string.Format("<td><a href=\"{0}\">{0}</a></td>", validationResult.ValidationDirectory.Path));
					// The CSS class and the result text follow the same mapping: Warning gives
					// warning, any other failure gives error or Failed.
					table.Append(string.Format("<td class=\"{0}\">{1}</td>", getCellStyle(validationResult), validationResult.ValidationResultString));

					// Failed results show their own details, with each failed method's details
					// added on new lines. Successful results show only their own details.
					if( !validationResult.SuccessfullyValidated )
						table.Append(string.Format("<td>{0}</td>", validationResult.DetailsIncludingMethodResultsDetails));
					else
						table.Append(string.Format("<td>{0}</td>", validationResult.Details));

					table.Append("</tr>");
				}

			table.Append("</table>");
			return table.ToString();
		}
		#endregion

		#region generateValidationMethodResultsTable
		/// <summary>
		/// Generates an HTML fragment with all validation method results.
		/// </summary>
		/// <param name="validationMethodResults"></param>
		/// <returns></returns>
		private static string generateValidationMethodResultsTable( IEnumerable<ValidationResult.ValidationMethodResult> validationMethodResults )
		{
			// Builds the per-method table for one directory; each method result adds one row with
			// seven cells.
			StringBuilder table = new StringBuilder();
			
			table.Append("<table>");
			table.Append("<tr>");
			table.Append("<th>Type</th>");
			table.Append("<th>Domain</th>");
			table.Append("<th>Domain name</th>");
			table.Append("<th>Desired value</th>");
			table.Append("<th>Detected value</th>");
			table.Append("<th>Result</th>");
			table.Append("<th>Log</th>");
			table.Append("</tr>");

			// A result with no method results added has a null array here, which gives a
			// header-only table.
			if( validationMethodResults != null )
				foreach( ValidationResult.ValidationMethodResult validationMethod in validationMethodResults )
				{
					table.Append("<tr>");

					table.Append(string.Format("<td>{0}</td>", validationMethod.ValidationMethod.Type));
					table.Append(string.Format("<td nowrap>{0}</td>", validationMethod.ValidationMethod.Domain));
					table.Append(string.Format("<td>{0}</td>", validationMethod.ValidationMethod.DomainName));
					
					table.Append(string.Format("<td>{0}</td>", validationMethod.ValidationMethod.Value));
					table.Append(string.Format("<td>{0}</td>", validationMethod.DetectedValue));
					// The class comes from the method's own significance level, not from the
					// directory's highest level.
					table.Append(string.Format("<td class=\"{0}\">{1}</td>", getCellStyleMethodResult(validationMethod), validationMethod.ValidationMethodResultString));
					
					table.Append(string.Format("<td>{0}</td>", validationMethod.Details));

					table.Append("</tr>");
				}

			table.Append("</table>");
			
			return table.ToString();
		}
		#endregion

		#region replacePlaceholders (multiple)
		/// <summary>
		/// Replace placeholders of the summary email template.
		/// </summary>
		/// <param name="content"></param>
		/// <param name="validationResults"></param>
		/// <returns></returns>
		private static string replacePlaceholders( string content, IEnumerable<ValidationResult> validationResults )
		{
			// The "f" format gives the full date with the short time in the current culture, read
			// at the moment of replacement.
			content = content.Replace( "$machine$", Environment.MachineName );
			content = content.Replace( "$validationdate$", string.Format( "{0:f}", DateTime.Now ) );
			
			// The table is built here, so $summarytable$ is replaced even when no result failed.
			content = content.Replace( "$summarytable$", generateValidationResultsTable( validationResults ) );
			return content;
		}

		/// <summary>
		/// Replace placeholders of the detail email template.
		/// </summary>
		/// <param name="content"></param>
		/// <param name="validationResult"></param>
		/// <returns></returns>
		private static string replacePlaceholders( string content, ValidationResult validationResult )
		{
			// Fills in the placeholders for one result. The date is read again, so a fragment and
			// the summary can show different minutes.
			content = content.Replace( "$machine$", Environment.MachineName );
			content = content.Replace( "$validationdirectoryname$", validationResult.ValidationDirectory.Name );
			content = content.Replace( "$validationdirectorypath$", validationResult.ValidationDirectory.Path );
			content = content.Replace( "$validationresult$", validationResult.Details );
			content = content.Replace( "$validationdate$", string.Format( "{0:f}", DateTime.Now ) );
			
			// Method results are added in order, so rows appear in the order the methods were
			// recorded.
			content = content.Replace( "$validationmethodstable$", generateValidationMethodResultsTable( validationResult.ValidationMethodResults ) );
			return content;
		}
		#endregion

		#region getCellStyle
		/// <summary>
		/// Returns CSS class reference.
		/// </summary>
		/// <param name="validationResult"></param>
		/// <returns></returns>
		private static string getCellStyle(ValidationResult validationResult)
		{
			// "success" requires that every method passed and that OtherErrors is false. For
			// example, OtherErrors with no failed method gives None, which falls to "error".
			if ( validationResult.SuccessfullyValidated && !validationResult.OtherErrors )
				return "success";
			else
			{
				switch( validationResult.HighestUnsuccessfulValidationMethodSignificance )
				{
					case ValidationMethod.ValidationSignificanceLevelType.ErrorLevel:
						return "error";
					case ValidationMethod.ValidationSignificanceLevelType.WarningLevel:
						return "warning";
					default:
						return "error";
				}
			}
		}
		#endregion

		#region getCellStyleMethodResult
		/// <summary>
		/// Returns CSS class reference.
		/// </summary>
		/// <param name="validationMethodResult"></param>
		/// <returns></returns>
		private static string getCellStyleMethodResult( ValidationResult.ValidationMethodResult validationMethodResult )
		{
			// Only this method result's own flag and level are used.
			if( validationMethodResult.SuccessfullyValidated )
				return "success";
			else
			{
				// Levels other than Error and Warning, including None, map to "error".
				switch( validationMethodResult.ValidationMethod.SignificanceLevel )
				{
					case ValidationMethod.ValidationSignificanceLevelType.ErrorLevel:
						return "error";
					case ValidationMethod.ValidationSignificanceLevelType.WarningLevel:
						return "warning";
					default:
						return "error";
				}
			}
		}
		#endregion
		#endregion
	}
}
