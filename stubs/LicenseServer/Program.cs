// Stand-in for the Dorvara license server, which is another product and not part of this project.
// It answers the Manager's requests (requestSessionsInfo, endSession, requestUpdate) on 127.0.0.1:39373
// from a licence file of lines "<projectName> <licenseCount> <expiry yyyy-MM-dd> [<sessionAddress> ...]",
// and refuses everything else: it grants no licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dorvara.Licensing.LicenseServer.Stub
{
	public static class Program
	{
		private class License
		{
			public string ProjectName;
			public string LicenseCount;
			public string Expiry;
			public List<string> Sessions;
		}

		private static List<License> licenses;

		private static void Main(string[] arguments)
		{
			if (arguments.Length != 1)
			{
				Console.WriteLine("Usage: LicenseServer.exe <licenseFile>");
				return;
			}

			licenses = ReadLicenses(arguments[0]);
			var listener = new TcpListener(IPAddress.Loopback, 39373);
			listener.Start();
			Console.WriteLine("Listening on 127.0.0.1:39373");

			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (NetworkStream stream = client.GetStream())
				{
					var buffer = new byte[4096];
					string request = Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
					Console.WriteLine(request);

					byte[] answer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(Answer(request, arguments[0]))));
					stream.Write(answer, 0, answer.Length);
				}
			}
		}

		private static string Answer(string request, string licenseFile)
		{
			if (request == "requestSessionsInfo")
			{
				List<License> inUse = licenses.Where(license => license.Sessions.Count > 0).ToList();
				return String.Join(":", new[] { licenses.Count.ToString() }
					.Concat(licenses.SelectMany(license => new[] { license.ProjectName, license.LicenseCount, license.Expiry }))
					.Concat(new[] { inUse.Count.ToString() })
					.Concat(inUse.SelectMany(license => new[] { license.ProjectName, license.Sessions.Count.ToString() }.Concat(license.Sessions))));
			}

			if (request == "requestUpdate")
			{
				licenses = ReadLicenses(licenseFile);
				return "success";
			}

			string[] parts = request.Split(new[] { ':' }, 4);
			if (parts.Length == 4 && parts[0] == "endSession")
			{
				License license = licenses.FirstOrDefault(l => l.ProjectName == parts[1]);
				if (license != null && license.Sessions.Remove(parts[2]))
					return "success";
			}

			return "failure";
		}

		private static List<License> ReadLicenses(string licenseFile)
		{
			return File.ReadAllLines(licenseFile)
				.Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				.Where(fields => fields.Length >= 3)
				.Select(fields => new License { ProjectName = fields[0], LicenseCount = fields[1], Expiry = fields[2], Sessions = fields.Skip(3).ToList() })
				.ToList();
		}
	}
}
