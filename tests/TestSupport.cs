using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The program keeps its state in statics and the console, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupValidator.Tests
{
	/// <summary>
	/// Starts the program in the test's process, with the test's App.config, and returns what it printed.
	/// </summary>
	internal static class ProgramRun
	{
		public static string Start(params string[] args)
		{
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			try
			{
				AppDomain.CurrentDomain.ExecuteAssembly(typeof(WeldaZo.Engine.Analyzer).Assembly.Location, args);
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		public static string LogFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackupValidator.Tests.log"); }
		}
	}

	/// <summary>
	/// A fresh folder with files of a given size and age.
	/// </summary>
	internal sealed class TempFolder : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bv-" + Guid.NewGuid().ToString("N"));

		public TempFolder()
		{
			Directory.CreateDirectory(Path);
		}

		public string File(string name, int size, double hoursOld)
		{
			var file = System.IO.Path.Combine(Path, name);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			System.IO.File.WriteAllBytes(file, new byte[size]);
			System.IO.File.SetLastWriteTime(file, DateTime.Now.AddHours(-hoursOld));
			return file;
		}

		public void Dispose()
		{
			Directory.Delete(Path, true);
		}
	}

	/// <summary>
	/// An SMTP server on 127.0.0.1:2525 (the tests' App.config) that keeps every mail, its body decoded.
	/// </summary>
	internal sealed class SmtpListener
	{
		public static readonly SmtpListener Current = new SmtpListener();
		private readonly List<string> _mails = new List<string>();

		private SmtpListener()
		{
			var listener = new TcpListener(IPAddress.Loopback, 2525);
			listener.Start();
			new Thread(() => { while (true) using (var client = listener.AcceptTcpClient()) converse(client.GetStream()); }) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The mails received since the last call.
		/// </summary>
		public List<string> TakeMails()
		{
			lock (_mails)
			{
				var mails = new List<string>(_mails);
				_mails.Clear();
				return mails;
			}
		}

		private void converse(Stream stream)
		{
			var reader = new StreamReader(stream, Encoding.ASCII);
			var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
			writer.WriteLine("220 localhost");
			string line;
			while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
			{
				if (!line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
				{
					writer.WriteLine("250 OK");
					continue;
				}
				writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
				var mail = new StringBuilder();
				while ((line = reader.ReadLine()) != ".")
					mail.AppendLine(line.StartsWith(".") ? line.Substring(1) : line);
				lock (_mails)
					_mails.Add(decode(mail.ToString()));
				writer.WriteLine("250 OK");
			}
			writer.WriteLine("221 Bye");
		}

		private static string decode(string mail)
		{
			var headerEnd = mail.IndexOf(Environment.NewLine + Environment.NewLine, StringComparison.Ordinal);
			var headers = mail.Substring(0, headerEnd);
			var body = mail.Substring(headerEnd).Trim();
			return headers + Environment.NewLine + Environment.NewLine +
				(headers.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body);
		}
	}
}
