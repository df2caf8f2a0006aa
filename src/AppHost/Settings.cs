/*
 * Reads the application's e-mail settings from the appSettings section of the configuration file
 * and passes each value through LogCentral.ExpandFilePathMacros. Nothing is cached, so every
 * property get reads the configuration again. The three template-path properties also turn the
 * expanded value into an absolute path, so a relative template path depends on the process's
 * current directory.
 */
using System.Configuration;

using Zeta.EnterpriseLibrary.Logging;

namespace WeldaZo.AppHost
{
	internal static class Settings
	{
		#region Settings (6)
		#region MailFrom
		public static string MailFrom
		{
			get
			{
				return LogCentral.ExpandFilePathMacros( ConfigurationManager.AppSettings[ "mailFrom" ]);
			}
		}
		#endregion

		#region MailTo
		public static string MailTo
		{
			get
			{
				return LogCentral.ExpandFilePathMacros(ConfigurationManager.AppSettings["mailTo"]);
			}
		}
		#endregion

		#region MailSubjectSummary
		public static string MailSubjectSummary
		{
			get
			{
				return LogCentral.ExpandFilePathMacros(ConfigurationManager.AppSettings["mailSubjectValidationSummary"]);
			}
		}
		#endregion

		/// <summary>
		/// GetFullPath runs after macro expansion, so a macro may itself produce an absolute or a
		/// relative path.
		/// </summary>
		public static string MailTemplateWarningFilePath
		{
			get
			{
				return System.IO.Path.GetFullPath( LogCentral.ExpandFilePathMacros( ConfigurationManager.AppSettings[ "mailTemplateValidationWarning" ] ) );
			}
		}

		public static string MailTemplateErrorFilePath
		{
			get
			{
				return System.IO.Path.GetFullPath( LogCentral.ExpandFilePathMacros( ConfigurationManager.AppSettings[ "mailTemplateValidationError" ] ) );
			}
		}

		public static string MailTemplateSummaryFilePath
		{
			get
			{
				return System.IO.Path.GetFullPath( LogCentral.ExpandFilePathMacros( ConfigurationManager.AppSettings[ "mailTemplateValidationSummary" ] ) );
			}
		}
		#endregion
	}
}
