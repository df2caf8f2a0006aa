/*
 * Checks backup directories against configured rules and produces one result per directory.
 * Validate walks the manager's directories, and ValidateDirectory rejects a missing, empty or
 * rule-less directory before running each method. assertValidationMethod dispatches by method type
 * to either a MaxAge check on a file's last write time or a MinSize check on a byte count. Every
 * step writes both to the log and to the Details text of the result it returns, so that text
 * mirrors the log.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Zeta.EnterpriseLibrary.Common;

namespace WeldaZo.Engine.Validators
{
	public static class Validation
	{
		public static ValidationResult[] Validate(ValidationManager validationManager)
		{
			Logger.LogInfo("Validation process call. Beginning with validation.", true);

			// Returns null, not an empty array, when the manager has no directories, so callers
			// receive null in that case.
			if (validationManager.ValidationDirectories != null && validationManager.ValidationDirectories.Length > 0)
			{
				var vDirs = validationManager.ValidationDirectories;
				Logger.LogInfo(string.Format("Validation will be executed. {0} directories to validate.", vDirs.Length), true);
				var valResults = new List<ValidationResult>();

				// Results keep the configured directory order, one per entry, even for directories
				// that fail.
				foreach (var vDir in vDirs)
				{
					var valResult = ValidateDirectory(vDir);
					valResults.Add(valResult);
				}

				Logger.LogInfo("Validation process completed.", true);
				return valResults.ToArray();
			}
			else
			{
				// nothing to validate
				Logger.LogInfo("Validation process exited. Nothing to validate, because no directories were specified.", true);
				return null;
			}
		}

		public static ValidationResult ValidateDirectory(ValidationDirectory vDir)
		{
			Logger.LogInfo(string.Format("ValidateDirectory-call. Validating '{0}'. Path '{1}'.",
				vDir.Name,
				vDir.Path),
				true);

			var result = new ValidationResult(vDir);

			var di = new Helper.ZetaDirectoryInfo(vDir.Path);
			// The checks run in order and stop at the first failure, so a missing directory is
			// never tested for files. Only when all three pass are the methods run, each adding
			// one method result.
			if (di.Exists == false)
			{
				result.Details += "Path does not exist!" + Environment.NewLine;
				result.OtherErrors = true;

				Logger.LogError(string.Format("Error validating directory '{0}'. Path '{1}'. Directory does not exist.",
				                              vDir.Name,
				                              vDir.Path),
				                true);
			}
			else if (di.GetFiles().Length == 0)
			{
				result.Details += "Directory does not contain any file!" + Environment.NewLine;
				result.OtherErrors = true;

				Logger.LogError(string.Format("Error validating directory '{0}'. Path '{1}'. Directory does not contain any file.",
				                              vDir.Name,
				                              vDir.Path),
				                true);
			}
			else if (vDir.ValidationMethods == null)
			{
				result.Details += "No validation methods specified!" + Environment.NewLine;
				result.OtherErrors = true;

				Logger.LogError(string.Format("Error validating directory '{0}'. Path '{1}'. No validation methods specified.",
				                              vDir.Name,
				                              vDir.Path),
				                true);
			}
			else
			{
				foreach (var vMethod in vDir.ValidationMethods)
				{
					var vMethodResult = assertValidationMethod(vDir, vMethod);
					result.AddValidationMethodResult(vMethodResult);
				}
			}

			return result;
		}

		private static ValidationResult.ValidationMethodResult assertValidationMethod(ValidationDirectory vDir, ValidationMethod vMethod)
		{
			Logger.LogInfo(string.Format("assertValidationMethod-call. Validating method '{0}'.",
				vMethod.Dump()),
				true);

			// The typed checks replace this default result. Only the invalid-type branch returns
			// it, marked as failed.
			var result = new ValidationResult.ValidationMethodResult(vMethod);

			switch (vMethod.Type)
			{
				case ValidationMethod.ValidationMethodType.MaxAge:
					result = assertValidationMethodTypeMaxAge(vDir, vMethod);
					break;
				case ValidationMethod.ValidationMethodType.MinSize:
					result = assertValidationMethodTypeMinSize(vDir, vMethod);
					break;

				default:
					Logger.LogError(string.Format("Error validating. Specified validation method type '{0}' is invalid.",
					                vMethod.Type),
					                true);
					result.Details += string.Format("Specified validation method type '{0}' is invalid.", vMethod.Type) + Environment.NewLine;
					result.SuccessfullyValidated = false;
					return result;
			}

			return result;
		}

		private static ValidationResult.ValidationMethodResult assertValidationMethodTypeMaxAge(ValidationDirectory vDir, ValidationMethod vMethod)
		{
			Logger.LogInfo(string.Format("assertValidationMethodTypeMaxAge-call. Validating..."),
				true);

			var result = new ValidationResult.ValidationMethodResult(vMethod);
			
			Helper.ZetaFileInfo fi = null;

			switch (vMethod.Domain)
			{
				case ValidationMethod.ValidationDomainType.Directory:
					Logger.LogInfo(string.Format("Validating with domain 'directory'."), true);
					// The Directory domain uses the oldest file, just as OldestFile does, so a
					// directory passes MaxAge only if its oldest file is recent enough.
					fi = Helper.FileSystemHelper.GetFile(vDir.Path, WeldaZo.Helper.FileSystemHelper.DesiredFileAge.Oldest, true);
					break;

				case ValidationMethod.ValidationDomainType.NewestFile:
					Logger.LogInfo(string.Format("Validating with domain 'NewestFile'."), true);
					fi = Helper.FileSystemHelper.GetFile(vDir.Path, WeldaZo.Helper.FileSystemHelper.DesiredFileAge.Newest, true);
					break;

				case ValidationMethod.ValidationDomainType.OldestFile:
					Logger.LogInfo(string.Format("Validating with domain 'OldestFile'."), true);
					fi = Helper.FileSystemHelper.GetFile(vDir.Path, WeldaZo.Helper.FileSystemHelper.DesiredFileAge.Oldest, true);
					break;

				case ValidationMethod.ValidationDomainType.SingleFile:
					Logger.LogInfo(string.Format("Validating with domain 'SingleFile'."), true);
					// The path is built with a backslash separator, whereas the MinSize check uses
					// Path.Combine.
					var filePath = string.Format(@"{0}\{1}", vDir.Path, vMethod.DomainName);
					if (Helper.ZetaIOHelper.FileExists(filePath))
					{
						fi = new WeldaZo.Helper.ZetaFileInfo(filePath);
					}
					else
					{
						// fi stays null here, so the age check below also fails and DetectedValue
						// becomes "NULL".
						result.SuccessfullyValidated = false;
						Logger.LogError(string.Format("Validation failed. File '{0}' does not exist.", filePath), true);
						result.Details += string.Format("Validation failed. File '{0}' does not exist.", filePath) + Environment.NewLine;
					}
					break;

				case ValidationMethod.ValidationDomainType.FileGroup:
					Logger.LogInfo(string.Format("Validating with domain 'FileGroup'."), true);
					fi = Helper.FileSystemHelper.GetFile(vDir.Path, vMethod.DomainName, WeldaZo.Helper.FileSystemHelper.DesiredFileAge.Oldest, true);
					break;

				default:
					Logger.LogError(string.Format("Error validating. Specified validation domain '{0}' is invalid.",
									vMethod.Domain),
									true);
					result.Details += string.Format("Specified validation method domain '{0}' is invalid.", vMethod.Domain) + Environment.NewLine;
					result.SuccessfullyValidated = false;
					return result;
			}

			// TimeSpan(days, hours, minutes, seconds) puts Value in the hours slot. With Value 24
			// the cutoff is now minus 24 hours, so a file written 10 hours ago passes and one
			// written 30 hours ago fails; a null file always fails.
			if (fi != null && DateTime.Now.Subtract(new TimeSpan(0, ConvertHelper.ToInt32(vMethod.Value), 0, 0)) < fi.LastWriteTime)
			{
				result.SuccessfullyValidated = true;
			}
			else
			{
				result.SuccessfullyValidated = false;
			}

			if (fi != null)
			{
				result.DetectedValue = fi.LastWriteTime.ToString();
			}
			else
			{
				result.DetectedValue = "NULL";
			}

			if (result.SuccessfullyValidated)
			{
				Logger.LogInfo(string.Format("Method successfully validated."), true);
				// The success text is appended without a trailing newline, unlike the failure
				// texts.
				result.Details += string.Format("Method successfully validated.");
			}
			else
			{
				if (fi != null)
				{
					Logger.LogError(string.Format("Validation failed. File '{0}' is older than {1} hours.", fi.FullName,
													vMethod.Value), true);
					result.Details += string.Format("Validation failed. File '{0}' is older than {1} hours.",
													fi.FullName,
													vMethod.Value) + Environment.NewLine;
				}
				else
				{
					Logger.LogError(string.Format("Validation failed."), true);
					result.Details += string.Format("Validation failed.") + Environment.NewLine;
				}
			}

			return result;
		}

		private static ValidationResult.ValidationMethodResult assertValidationMethodTypeMinSize(ValidationDirectory vDir, ValidationMethod vMethod)
		{
			Logger.LogInfo(string.Format("assertValidationMethodTypeMinSize-call. Validating..."),
				true);

			var result = new ValidationResult.ValidationMethodResult(vMethod);

			// Stays 0 unless a size is read, so a missing single file is compared as 0 bytes.
			long size = 0;

			switch (vMethod.Domain)
			{
				case ValidationMethod.ValidationDomainType.SingleFile:
					Logger.LogInfo(string.Format("Validating with domain 'SingleFile'."), true);

					var filePath = Path.Combine(vDir.Path, vMethod.DomainName);
					if (Helper.ZetaIOHelper.FileExists(filePath))
					{
						size = Helper.FileSystemHelper.GetBytesCountByValidationDomain(vDir, vMethod);
					}
					else
					{
						// The comparison below overwrites this flag using size 0, so the final
						// outcome then depends only on the configured minimum.
						result.SuccessfullyValidated = false;
						Logger.LogError(string.Format(@"Validation failed. File '{0}\{1}' does not exist.", vDir.Path, vMethod.DomainName), true);
						result.Details += string.Format(@"Validation failed. File '{0}\{1}' does not exist.", vDir.Path, vMethod.DomainName) + Environment.NewLine;
					}

					break;

				default:
					// normal code for retrieving FS size...
					size = Helper.FileSystemHelper.GetBytesCountByValidationDomain(vDir, vMethod);
					break;
			}

			// The check is inclusive: with Value 1048576, a size of exactly 1048576 bytes passes
			// and 1048575 fails.
			if (size >= ConvertHelper.ToInt64(vMethod.Value))
			{
				result.SuccessfullyValidated = true;
			}
			else
			{
				result.SuccessfullyValidated = false;
			}

			result.DetectedValue = size.ToString();

			if (result.SuccessfullyValidated)
			{
				Logger.LogInfo(string.Format("Method successfully validated."), true);
				result.Details += string.Format("Method successfully validated.");
			}
			else
			{
				// Both the detected and required sizes are formatted with GetPrettySizeUnit for
				// the log and the Details text.
				Logger.LogError(
					string.Format("Validation failed. Current size is {0}. Should be at least {1}.", Helper.FileSystemHelper.GetPrettySizeUnit(size),
					Helper.FileSystemHelper.GetPrettySizeUnit(ConvertHelper.ToInt64(vMethod.Value))), true);
				result.Details +=
					string.Format("Validation failed. Current size is {0}. Should be at least {1}.", Helper.FileSystemHelper.GetPrettySizeUnit(size),
					Helper.FileSystemHelper.GetPrettySizeUnit(ConvertHelper.ToInt64(vMethod.Value))) + Environment.NewLine;
			}

			return result;
		}
	}
}
