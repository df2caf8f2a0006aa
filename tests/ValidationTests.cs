/*
 * Checks the age and size rules directly through Validation.ValidateDirectory, on a folder holding
 * old.bak (100 bytes, 30 hours), mid.bak (50 bytes, 10 hours) and sub/new.log (3000 bytes, 1
 * hour). validate wraps the given methods into a ValidationDirectory named Backups. validateOne
 * runs a single method over this folder and returns its one method result. The last tests cover
 * the folder-level result text and how Analyzer renders results into the mail that the shared
 * SmtpListener receives.
 */
using System;
using WeldaZo.Engine;
using WeldaZo.Engine.Validators;
using Xunit;
using Domain = WeldaZo.Engine.Validators.ValidationMethod.ValidationDomainType;
using Level = WeldaZo.Engine.Validators.ValidationMethod.ValidationSignificanceLevelType;
using Rule = WeldaZo.Engine.Validators.ValidationMethod.ValidationMethodType;

namespace BackupValidator.Tests
{
	/// <summary>
	/// The age and size rules over each domain, the folder checks, and how results read in the mail.
	/// </summary>
	public class ValidationTests : IDisposable
	{
		private readonly TempFolder _folder = new TempFolder();

		public ValidationTests()
		{
			_folder.File("old.bak", 100, 30);
			_folder.File("mid.bak", 50, 10);
			_folder.File("sub/new.log", 3000, 1);
		}

		public void Dispose()
		{
			_folder.Dispose();
		}

		private ValidationResult validate(string path, params ValidationMethod[] methods)
		{
			return Validation.ValidateDirectory(new ValidationDirectory("Backups", path, methods));
		}

		private ValidationResult.ValidationMethodResult validateOne(Rule rule, Domain domain, string domainName, string value, Level level = Level.ErrorLevel)
		{
			return validate(_folder.Path, new ValidationMethod(domain, domainName, rule, value, level)).ValidationMethodResults[0];
		}

		/// <summary>
		/// A file passes MaxAge when its age in hours stays within the value: mid.bak at 10 hours
		/// passes 11 and fails 9. The *.bak group takes in old.bak at 30 hours, so a limit of 24
		/// fails.
		/// </summary>
		[Theory]
		[InlineData(Domain.Directory, "", "24", false)] // the oldest file of the folder, 30 hours
		[InlineData(Domain.NewestFile, "", "2", true)] // found in the subfolder, 1 hour
		[InlineData(Domain.OldestFile, "", "31", true)]
		[InlineData(Domain.SingleFile, "mid.bak", "11", true)]
		[InlineData(Domain.SingleFile, "mid.bak", "9", false)]
		[InlineData(Domain.FileGroup, "*.bak", "24", false)]
		public void MaxAgeComparesHoursAgainstTheFileOfTheDomain(Domain domain, string domainName, string hours, bool passes)
		{
			Assert.Equal(passes, validateOne(Rule.MaxAge, domain, domainName, hours).SuccessfullyValidated);
		}

		/// <summary>
		/// Directory sums 100 + 50 + 3000 = 3150 bytes. NewestFile is new.log at 3000 bytes, and
		/// OldestFile is old.bak at 100 bytes, below 101.
		/// </summary>
		[Theory]
		[InlineData(Domain.Directory, "", "3150", true)] // every file, the subfolder's too; the minimum is inclusive
		[InlineData(Domain.Directory, "", "3151", false)]
		[InlineData(Domain.NewestFile, "", "3000", true)]
		[InlineData(Domain.OldestFile, "", "101", false)]
		[InlineData(Domain.SingleFile, "mid.bak", "50", true)]
		[InlineData(Domain.FileGroup, "*.bak", "100", true)]
		public void MinSizeComparesBytesAgainstTheDomain(Domain domain, string domainName, string bytes, bool passes)
		{
			var result = validateOne(Rule.MinSize, domain, domainName, bytes);

			Assert.Equal(passes, result.SuccessfullyValidated);
		}

		[Fact]
		public void AMissingSingleFileFailsBothRules()
		{
			// A missing file fails both rules, and the age rule reports its detected value as
			// NULL.
			var age = validateOne(Rule.MaxAge, Domain.SingleFile, "missing.bak", "24");
			var size = validateOne(Rule.MinSize, Domain.SingleFile, "missing.bak", "1");

			Assert.False(age.SuccessfullyValidated);
			Assert.Equal("NULL", age.DetectedValue);
			Assert.Contains("does not exist.", age.Details);
			Assert.False(size.SuccessfullyValidated);
			Assert.Contains("does not exist.", size.Details);
		}

		[Fact]
		public void AFileGroupMatchingNoFileFailsBothRules()
		{
			// No file matches *.zip, so age has nothing to measure and reports NULL, while size
			// counts 0 bytes, below the 10 required.
			var age = validateOne(Rule.MaxAge, Domain.FileGroup, "*.zip", "24");
			var size = validateOne(Rule.MinSize, Domain.FileGroup, "*.zip", "10");

			Assert.False(age.SuccessfullyValidated);
			Assert.Equal("NULL", age.DetectedValue);
			Assert.False(size.SuccessfullyValidated);
			Assert.Equal("0", size.DetectedValue);
			Assert.Contains("Current size is 0 Bytes", size.Details);
		}

		[Fact]
		public void AMissingOrEmptyFolderOrOneWithoutRulesIsAnOtherError()
		{
			// A second folder is left empty and disposed in finally, so it is deleted even when an
			// assertion fails.
			var empty = new TempFolder();
			try
			{
				// A default method is enough, since each of these cases is expected to fail on the
				// folder rather than on a rule.
				var missing = validate(_folder.Path + "/missing", new ValidationMethod());
				var noFiles = validate(empty.Path, new ValidationMethod());
				var noRules = validate(_folder.Path, null);

				Assert.True(missing.OtherErrors);
				Assert.Contains("Path does not exist!", missing.Details);
				Assert.True(noFiles.OtherErrors);
				Assert.Contains("Directory does not contain any file!", noFiles.Details);
				Assert.True(noRules.OtherErrors);
				Assert.Contains("No validation methods specified!", noRules.Details);
				// A folder with other errors reads as Failed.
				Assert.Equal("Failed", noFiles.ValidationResultString);
			}
			finally
			{
				empty.Dispose();
			}
		}

		[Fact]
		public void TheHighestFailedLevelDecidesTheFolderText()
		{
			// MinSize 0 passes for any size, while 999999 exceeds the folder's 3150 bytes and
			// fails.
			var passing = new ValidationMethod(Domain.Directory, "", Rule.MinSize, "0", Level.ErrorLevel);
			var warning = new ValidationMethod(Domain.Directory, "", Rule.MinSize, "999999", Level.WarningLevel);
			var error = new ValidationMethod(Domain.Directory, "", Rule.MinSize, "999999", Level.ErrorLevel);

			Assert.Equal("Successful", validate(_folder.Path, passing).ValidationResultString);
			Assert.Equal("Warning", validate(_folder.Path, passing, warning).ValidationResultString);
			// When both a warning and an error fail, the error decides the folder text.
			Assert.Equal("Failed", validate(_folder.Path, warning, error).ValidationResultString);
		}

		[Fact]
		public void TheMailShowsAFailedMethodWithoutLevelAsFailed()
		{
			// A fresh ValidationManager replaces whatever an earlier program run left in the
			// static Current.
			ValidationManager.Current = new ValidationManager();
			var noLevel = validate(_folder.Path, new ValidationMethod(Domain.Directory, "", Rule.MinSize, "999999", Level.None));
			var warning = validate(_folder.Path, new ValidationMethod(Domain.Directory, "", Rule.MinSize, "999999", Level.WarningLevel));
			// Drains mails from earlier tests, so the single-mail assertion sees only this
			// analysis.
			SmtpListener.Current.TakeMails();

			Analyzer.Analyze(new[] { noLevel, warning });

			var mail = Assert.Single(SmtpListener.Current.TakeMails());
			Assert.Equal("Failed", noLevel.ValidationMethodResults[0].ValidationMethodResultString);
			// A failed method with Level.None reads Failed and is reported under an Error heading,
			// and both folders count as failed.
			Assert.Contains("<h2>Error: Backups</h2>", mail);
			Assert.Contains("<td class=\"error\">Failed</td>", mail);
			Assert.Contains("<h2>Warning: Backups</h2>", mail);
			Assert.Contains("<td class=\"warning\">Warning</td>", mail);
			Assert.Contains("2 folder(s) failed.", mail);
		}
	}
}
