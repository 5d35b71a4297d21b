/*
 * Holds the license server's shared constants and helpers. Tools provides a timed busy-wait,
 * Base64 decoding, a TCP request that fetches session data, a parser that turns that data into
 * per-project license counts, expiry dates and active addresses, an HTTPS check, and a size-capped
 * log file. Log picks and trims its file lazily under a lock, and Decrypt reports failures through
 * it. Encrypt and Decrypt wrap RijndaelSimple with one fixed set of settings, so their outputs
 * round-trip.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Dorvara.Licensing.LicenseServer
{
	internal static class Constants
	{
		internal const string CompanyName = "Dorvara";
		internal const string LicenseServerProcessName = "Dorvara.Licensing.LicenseServer";
		internal const string UnknownUserRoleToken = "unknown";
		internal const string LocalServerNameAddress    = "localhost";
		internal const string LocalServerIpAddress		= "127.0.0.1";
		internal const string RequestDataMessageHeader  = "requestSessionsInfo";
		internal const string RequestUpdateMessageHeader= "requestUpdate";
		internal const string PingMessage               = "ping";
		internal const string PongMessage               = "pong";
		internal static string CentralServerAddress = "dorvara.example";
		internal static int LocalServerPort           = 39373;
		internal static int CentralServerPort         = 39374;
	}

	internal static class Tools
	{
		internal class ProjectInfo
		{
			public int      LicenseCount;
			public DateTime DateExpire;
			public System.Collections.Generic.List<string> ActiveIps;
		}

		private static readonly object LogFileLock = new object();
		private static string LogFilePath;

		internal static string GetTimeStamp()
		{
			// The format is year, day, abbreviated month name, then hour, minute and second, with
			// the current culture naming the month.
			return DateTime.Now.ToString("yyyy-dd-MMM-HH-mm-ss");
		}

		internal static void Sleep(int seconds)
		{
			var start = DateTime.Now;

			// Polls the clock and yields with Thread.Sleep(0), so the thread stays busy for the
			// whole period; 0 or negative seconds return at once.
			while( DateTime.Now - start < new TimeSpan(0, 0, seconds))
			{
				// block thread independently from current platform since sleep isn't supported on all platforms!
				Thread.Sleep(0);
			}
		}

		internal static string Base64Decode(string data)
		{
			var decoder = new UTF8Encoding().GetDecoder();
			var bytes = Convert.FromBase64String(data);
			var charCount = decoder.GetCharCount(bytes, 0, bytes.Length);
			var decodedChar = new char[charCount];
			decoder.GetChars(bytes, 0, bytes.Length, decodedChar, 0);

			return new string(decodedChar);
		}
		
		internal static string GetWritableTemporaryDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dorvara", "__temp");
		}

		internal static bool IsLicenseServerRunning()
		{
			var processes = Process.GetProcessesByName(Constants.LicenseServerProcessName);

			return processes.Length > 0;
		}
		
		internal static Tuple<string /*info*/, string /*error*/> ReadSessionInfo(TcpClient tcpClient)
		{
			using (var networkStream = tcpClient.GetStream())
			{
				using (var writer = new StreamWriter(networkStream))
				{
					writer.Write(Constants.RequestDataMessageHeader);
					writer.Flush();

					var data = new byte[500];
					string information = string.Empty;
					
					try
					{
						int bytesRead;
						// Reading continues until the server closes the connection and Read
						// returns 0; chunks are decoded one at a time, which suits the ASCII text
						// of a Base64 payload.
						while( (bytesRead = networkStream.Read(data, 0, data.Length)) != 0)
						{
							information += Encoding.UTF8.GetString(data, 0, bytesRead);
						}
						// Invalid Base64 throws a FormatException that leaves the method; only an
						// IOException becomes an error tuple.
						information = Base64Decode(information);
					}
					catch (IOException ex)
					{
						return Tuple.Create(string.Empty, ex.Message);
					}

					return Tuple.Create(information, string.Empty);
				}
			}
		}

		internal static System.Collections.Generic.Dictionary<string, ProjectInfo> GetSessionInfoFromString(string information)
		{
			// Expects colon-separated fields: a project count, then name, license count and expiry
			// per project, then a count of projects with sessions, each given as name, address
			// count and addresses. For "1:P:5:D:1:P:2:a:b", with D a date, P gets LicenseCount 5
			// and ActiveIps a and b. No field may contain a colon; a repeated project name throws
			// from Add, and an unknown name in the second part throws KeyNotFoundException.
			var tokens = information.Split(':');
			var index  = 0;
			var projectCount = int.Parse(tokens[index++]);

			var projectSessions = new System.Collections.Generic.Dictionary<string, ProjectInfo>();
			for (var i = 0; i < projectCount; ++i)
			{
				var projectName = tokens[index++];
				var info        = new ProjectInfo()
				{
					LicenseCount = int.Parse(tokens[index++]),
					DateExpire = DateTime.Parse(tokens[index++]),
					ActiveIps = new System.Collections.Generic.List<string>()
				};

				projectSessions.Add(projectName, info);
			}

			var concurrencyCount = int.Parse(tokens[index++]);
			for (var i = 0; i < concurrencyCount; ++i)
			{
				var projectName = tokens[index++];
				var ipCount     = int.Parse(tokens[index++]);
				for (var j = 0; j < ipCount; ++j)
				{
					var ip = tokens[index++];
					projectSessions[projectName].ActiveIps.Add(ip);
				}
			}

			return projectSessions;
		}

		internal static bool TryDeleteFile(string filePath)
		{
			try
			{
				File.Delete(filePath);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		internal static bool TestSsl(out string error)
		{
			using (var client = new WebClient())
			{
				const string endPoint = @"https://dorvara.example/rpc.aspx?func=GetLicensingHash&w=";
				// The hardware id is appended to the query; any exception becomes error text and a
				// false result, and the text is "Success" when the call succeeds.
				var uniqueId = HardwareInfo.GetUniqueId();

				try
				{
					client.DownloadString(endPoint + uniqueId);
					error = "Success";
					return true;
				}
				catch (WebException ex)
				{
					error = string.Format("WebException status: {0}, full exception:{1}{2}", ex.Status, Environment.NewLine, ex);
				}
				catch (Exception ex)
				{
					error = string.Format("Exception:{0}{1}", Environment.NewLine, ex);
				}
				return false;
			}
		}

		internal static void InstallSslCertificateHandler()
		{
			if (HardwareInfo.Os == HardwareInfo.OsType.Linux)
			{
				// .Net Core doesn't support some root certificates, but a certificate is only taken when its chain and name check out
				ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
			}
		}

		static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
				return true;

			return false;
		}

		internal static string PrintAllEnvironmentVariables()
		{
			try
			{
				var variables = Environment.GetEnvironmentVariables();
				var builder = new StringBuilder();
				// Keys are sorted by name and written one per line as "key = value".
				foreach (var key in variables.Keys.OfType<string>().OrderBy(x => x).ToArray())
				{
					builder.Append($"{key} = {variables[key]}{Environment.NewLine}");
				}
				return builder.ToString();
			}
			catch
			{
				return string.Empty;
			}
		}

		internal static void Log(LogLevel level, string message)
		{
			lock (LogFileLock)
			{
				// The path is stored only after a first write succeeds, so a failed attempt is
				// retried on the next call; PrepareLogFile trims the file at most once per
				// process, here.
				if (LogFilePath == null)
				{
					var path = PrepareLogFile();
					try
					{
						File.AppendAllText(path, Environment.NewLine);
						LogFilePath = path;
					}
					catch
					{
						// Really nothing we can do...  
						return;
					}
				}

				try
				{
					// An empty message writes a bare newline; other lines start with the process
					// id right-aligned in six characters and a sortable local time, and errors get
					// an ERROR: prefix.
					if (message == string.Empty)
					{
						File.AppendAllText(LogFilePath, Environment.NewLine);
					}
					else
					{
						message = level == LogLevel.Error ? "ERROR: " + message : message;
						File.AppendAllText(LogFilePath, $"{Process.GetCurrentProcess().Id,6} {DateTime.Now:s} {message}" + Environment.NewLine);
					}
				}
				catch
				{
				}
			}
		}

		private static string PrepareLogFile(int maxFileSize = -1)
		{
			maxFileSize = maxFileSize < 0 ? 1024*1024 : maxFileSize;
			var halfMaxFileSize = maxFileSize / 2;

			// On Unix the log sits directly in the local application data folder, elsewhere in a
			// subfolder of common application data.
			var folderPath = HardwareInfo.OsIsUnix ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorvara");
			var filePath = Path.Combine(folderPath, @"DorvaraLicensingLog.txt");

			var length = FileSize(filePath);
			// With the default 1 MiB cap, a 1,500,000-byte file is read from offset 975,712 and
			// cut to its last 524,288 bytes, minus the partial line before the first newline.
			if( maxFileSize > 0 && length > maxFileSize )
			{
				var buf = new byte[halfMaxFileSize];
				try
				{
					int n;
					using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						stream.Seek(length - halfMaxFileSize, SeekOrigin.Begin);
						n = stream.Read(buf, 0, halfMaxFileSize);
					}

					if (n > 0)
					{
						var i = Array.IndexOf(buf, (byte) '\n');
						// With no newline in the buffer, IndexOf gives -1, so i becomes 0 and all
						// n bytes are kept.
						++i;

						using( var stream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.Read) )
							stream.Write(buf, i, n-i);
					}
				}
				catch
				{
				}
			}

			return filePath;
		}

		private static long FileSize(string filePath)
		{
			try 
			{
				var fi = new FileInfo(filePath);
				return fi.Length;
			} 
			catch {}
			// A missing or unreadable file counts as size 0, so it is never trimmed.
			return 0;
		}

		internal static string Encrypt(string text)
		{
			// keySize 128 yields a 16-byte AES key from one SHA1 round, and Decrypt below must
			// pass the same arguments to read this output.
			return RijndaelSimple.Encrypt(text, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 1, "IV_PLACEHOLDER16", 128);
		}

		internal static string Decrypt(string encrypted)
		{
			try
			{
				return RijndaelSimple.Decrypt(encrypted, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 1, "IV_PLACEHOLDER16", 128);
			}
			catch (Exception ex)
			{
				// Any failure, such as bad Base64 or bad padding, is logged with the input and
				// returns an empty string, which callers cannot tell apart from an encrypted empty
				// string.
				Log(LogLevel.Error, "Decryption failed: " + ex.Message+ ", message: " + encrypted);
				return string.Empty;
			}
		}
	}
}
