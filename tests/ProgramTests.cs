/*
 * Runs the whole program in this process through ProgramRun.Start. Each test checks the console
 * output, the mail the local SMTP listener catches, the log file or the static data objects the
 * run leaves behind. The constructor lays out a folder with a good and a bad backup subfolder and
 * a configuration.xml that validates both. It also sets an environment variable naming the folder,
 * so configured paths can refer to it as a macro.
 */
using System;
using System.Configuration;
using System.IO;
using WeldaZo.AppHost;
using WeldaZo.Data;
using WeldaZo.Data.VistaDB;
using Xunit;
using Zeta.EnterpriseLibrary.Data.Base;

namespace BackupValidator.Tests
{
	/// <summary>
	/// The program as it starts: configuration, validation, mail, log, wait and data access.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		private readonly TempFolder _folder = new TempFolder();

		public ProgramTests()
		{
			// full.bak, 2048 bytes and an hour old, meets MaxAge 24 and MinSize 1024. stale.bak,
			// 48 hours old, breaks Bad's WarningLevel MaxAge of 24 on the oldest file, so only Bad
			// fails, and only as a warning.
			_folder.File("good/full.bak", 2048, 1);
			_folder.File("bad/stale.bak", 10, 48);
			File.WriteAllText(Path.Combine(_folder.Path, "configuration.xml"), string.Format(@"<ValidationManager><ValidationDirectories>
  <ValidationDirectory Name=""Good"" Path=""{0}/good""><ValidationMethods>
    <ValidationMethod Type=""MaxAge"" Domain=""NewestFile"" Value=""24"" SignificanceLevel=""ErrorLevel"" />
    <ValidationMethod Type=""MinSize"" Domain=""Directory"" Value=""1024"" SignificanceLevel=""ErrorLevel"" />
  </ValidationMethods></ValidationDirectory>
  <ValidationDirectory Name=""Bad"" Path=""{0}/bad""><ValidationMethods>
    <ValidationMethod Type=""MaxAge"" Domain=""OldestFile"" Value=""24"" SignificanceLevel=""WarningLevel"" />
  </ValidationMethods></ValidationDirectory>
</ValidationDirectories></ValidationManager>", _folder.Path));
			// The runs without arguments expect the configured path to expand to this same folder.
			Environment.SetEnvironmentVariable("BACKUPVALIDATOR_TEST_FOLDER", _folder.Path);
			// Reading Current starts the listener before any run sends mail, and the call drains
			// mails an earlier test left behind.
			SmtpListener.Current.TakeMails();
		}

		public void Dispose()
		{
			_folder.Dispose();
		}

		[Fact]
		public void ValidatesEachFolderOfTheConfigurationGivenWithAMacro()
		{
			string output;
			// Another reader sharing the file for reading only: the configuration is only read.
			using (new FileStream(Path.Combine(_folder.Path, "configuration.xml"), FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// The program expands the macro, here to the folder's configuration.xml.
				output = ProgramRun.Start("%BACKUPVALIDATOR_TEST_FOLDER%/configuration.xml");
			}

			Assert.Contains("Validation will be executed. 2 directories to validate.", output);
			Assert.Contains("Validating 'Good'", output);
			Assert.Contains("Validation of 'Bad' failed.", output);
			Assert.DoesNotContain("Validation of 'Good' failed.", output);
			Assert.Contains("Validation process completed.", output);
		}

		[Fact]
		public void TakesTheConfigurationFromTheAppSettingsWithoutArgument()
		{
			var output = ProgramRun.Start();

			Assert.Contains(string.Format("Loading from configuration file '{0}/configuration.xml'.", _folder.Path), output);
			Assert.Contains("Validation of 'Bad' failed.", output);
		}

		[Fact]
		public void MailsOneSummaryHoldingTheDetailOfEachFailedFolder()
		{
			ProgramRun.Start();

			// One run sends one summary mail, and its subject counts the failed folders; only Bad
			// failed.
			var mail = Assert.Single(SmtpListener.Current.TakeMails());
			Assert.Contains("Subject: Validation on " + Environment.MachineName + ": 1 failed", mail);
			Assert.Contains("<td nowrap>Good</td>", mail);
			Assert.Contains("<td class=\"success\">Successful</td>", mail);
			Assert.Contains("<td nowrap>Bad</td>", mail);
			// Bad's only method is WarningLevel, so its row reads Warning rather than Failed.
			Assert.Contains("<td class=\"warning\">Warning</td>", mail);
			Assert.Contains("1 folder(s) failed.", mail);
			Assert.Contains("<h2>Warning: Bad</h2>", mail);
			Assert.Contains("is older than 24 hours.", mail);
			Assert.DoesNotContain("<h2>Warning: Good</h2>", mail);
		}

		[Fact]
		public void LogsStartFinishAndApplicationErrors()
		{
			// The log file persists across runs in this process, so its length beforehand marks
			// where this run's lines start.
			var logged = File.Exists(ProgramRun.LogFile) ? new FileInfo(ProgramRun.LogFile).Length : 0;

			ProgramRun.Start("missing.xml");

			string log;
			// ReadWrite sharing lets this read open the file even while another handle still has
			// it open for writing.
			using (var stream = new FileStream(ProgramRun.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
			{
				stream.Seek(logged, SeekOrigin.Begin);
				log = reader.ReadToEnd();
			}
			Assert.Contains("INFO Backup Validator application version 1.0.0.0 started.", log);
			Assert.Contains("ERROR Application error occurred.", log);
			// missing.xml does not exist; the run logs the error and still logs that it finished.
			Assert.Contains("File not found!", log);
			Assert.Contains("INFO Backup Validator application version 1.0.0.0 finished.", log);
		}

		[Fact]
		public void WaitsForAKeyOnlyWhenAsked()
		{
			// A second argument of wait adds the key prompt.
			Assert.Contains("Press any key to continue...", ProgramRun.Start("%BACKUPVALIDATOR_TEST_FOLDER%/configuration.xml", "wait"));
			Assert.DoesNotContain("Press any key to continue...", ProgramRun.Start());
		}

		[Fact]
		public void SetsUpTheVistaDBQuerierOnTheMainConnectionString()
		{
			ProgramRun.Start();

			Assert.IsType<AdoNetVistaDBQuerier>(Program.DataQuerier);
			// The querier runs on the main connection string and shares the program's cache
			// manager.
			Assert.Equal(ConfigurationManager.ConnectionStrings["main"].ConnectionString, Program.DataQuerier.ConnectionString.ConnectionString);
			Assert.Same(Program.CacheManager, Program.DataQuerier.CacheManager);
		}

		[Fact]
		public void TakesVistaDBForAnEmptyOrVistaDBProviderAndRefusesOthers()
		{
			// Builds a querier from a named App.config connection string, as the DataTests
			// constructor does.
			Func<string, IAdoNetQuerier> querierFor = name => new FennonorConnectionStringInfo(
				new SmartConnectionString(ConfigurationManager.ConnectionStrings[name].ConnectionString)).CreateQuerierInstance();

			Assert.IsType<AdoNetVistaDBQuerier>(querierFor("main"));
			Assert.IsType<AdoNetVistaDBQuerier>(querierFor("named"));
			var refusal = Assert.Throws<NotSupportedException>(() => querierFor("other"));
			// The refusal message names the provider that is not supported.
			Assert.Contains("System.Data.SqlClient", refusal.Message);
		}
	}
}
