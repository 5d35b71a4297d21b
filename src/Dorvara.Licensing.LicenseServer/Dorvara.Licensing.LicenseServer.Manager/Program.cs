/*
 * Provides the entry point and the TCP helpers shared with the form. With no arguments it runs the
 * manager window. With one to three arguments it acts as a console tool that prints license
 * figures from the server named in the first argument. ReadSessionInfo returns an object that is
 * either an error tuple or the project dictionary, and callers tell them apart with an as-cast.
 * TryConnect returns null on socket failure, and every caller checks for that before using the
 * connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

using Dorvara.Licensing;

namespace Dorvara.Licensing.LicenseServer.Manager
{
	public static class Program
	{
		/// <summary>
		/// These are matched against the lower-cased third argument, so "/USED" works the same as
		/// "/used".
		/// </summary>
		private const string AvailableFlag = "/available";
		private const string UsedFlag = "/used";
		private const string TotalFlag = "/total";
		private const string UsersFlag = "/users";

		[STAThread]
		private static void Main(string[] arguments)
		{
			if (arguments.Length == 0)
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new DorvaraLicenseServerManager());
				return;
			}

			// More than three arguments is rejected; one to three are handled below.
			if (arguments.Length > 3)
			{
				Console.WriteLine("Invalid number of arguments");
				return;
			}

			// Help is printed when the single argument is "?", or starts with '/' or '-' followed
			// by '?' or 'h' in either case. Only the first two characters are checked, so "/?",
			// "-H" and "/help" all match.
			if (arguments.Length == 0 || (arguments.Length == 1 && (arguments[0] == "?" || 
					(arguments[0].Length >= 2 && 
					(arguments[0][0] == '/' || arguments[0][0] == '-') && 
					(arguments[0][1] == '?' || Char.ToLowerInvariant(arguments[0][1]) == 'h')))))
			{
				Console.WriteLine(
@"Usage:
Dorvara.Licensing.LicenseServer.Manager.exe <ServerAddress> [projectName [/available | /used | /users | /total]]

Examples:
Dorvara.Licensing.LicenseServer.Manager.exe localhost
Dorvara.Licensing.LicenseServer.Manager.exe 127.0.0.1 dorvara.plugins.autodesk.max.ornatrix.4
Dorvara.Licensing.LicenseServer.Manager.exe 127.0.0.1 dorvara.plugins.autodesk.maya.ornatrix.1 /used

Flags:
/available Will output unused licenses contained within the license server
/used Will output only licenses which are currently in use
/users Will output the IP addresses of clients which are currently using the licenses
/total Will return total number of licenses installed for specified product
");
				return;
			}

			object result = ReadSessionInfo(arguments[0]);

			Tuple<string, string> error = result as Tuple<string, string>;

			if (error != null)
			{
				Console.WriteLine(error.Item1);
				return;
			}

			var resultDictionary = (Dictionary<string, Tools.ProjectInfo>)result;
			// Iterates over every project. When a second argument is given, only projects whose
			// name matches it ignoring case are printed.
			foreach (var projectInfoPair in resultDictionary)
			{
				if (arguments.Length >= 2 && // project name was passed in
					!String.Equals(projectInfoPair.Key, arguments[1], StringComparison.InvariantCultureIgnoreCase)) // project names are not equal
					continue;

				// A third argument prints a single figure or list per matching project. The
				// continue statements skip the summary line below. An unknown flag prints its
				// message once for each matching project.
				if (arguments.Length >= 3)
				{
					switch (arguments[2].ToLowerInvariant())
					{
						case TotalFlag:
							Console.WriteLine(projectInfoPair.Value.LicenseCount);
							continue;

						case UsedFlag:
							Console.WriteLine(projectInfoPair.Value.ActiveIps.Count);
							continue;

						case UsersFlag:
							Console.WriteLine(String.Join(Environment.NewLine, projectInfoPair.Value.ActiveIps));
							continue;

						case AvailableFlag:
							// Unused licenses are the total minus the active sessions; for
							// example, 5 licenses with 2 active IPs prints 3.
							Console.WriteLine(projectInfoPair.Value.LicenseCount - projectInfoPair.Value.ActiveIps.Count);
							continue;

						default:
							Console.WriteLine("Unknown option: " + arguments[2]);
							continue;
					}
				}

				// For 2 active IPs out of 5 licenses this gives "name (2/5 used)", followed by ":
				// " and the IPs separated by spaces.
				string s = string.Format("{0} ({1}/{2} used)", projectInfoPair.Key, projectInfoPair.Value.ActiveIps.Count, projectInfoPair.Value.LicenseCount);
				if (projectInfoPair.Value.ActiveIps.Count > 0)
				{
					s += ": ";
					s += String.Join(" ", projectInfoPair.Value.ActiveIps);
				}
				Console.WriteLine(s);
			}
		}

		/// <summary>
		/// Tools.ReadSessionInfo returns the raw response in Item1 and an error text in Item2,
		/// where empty means success. A parse FormatException becomes a "Response Error" tuple that
		/// carries the raw response, so it can be passed on.
		/// </summary>
		public static object ReadSessionInfo(string ipAddress)
		{
			using (TcpClient tcpClient = TryConnect(ipAddress))
			{
				if (tcpClient == null)
				{
					return Tuple.Create("Could not connect to license server", "Dorvara Licensing Network Error");
				}

				Tuple<string, string> receiveResult = Tools.ReadSessionInfo(tcpClient);
				if (receiveResult.Item2 != String.Empty)
				{
					return Tuple.Create("There was an error communicating with license server: " + receiveResult.Item2 + "\nIf you have antivirus software or a software firewall please try disabling them. If problem persists please contact our support staff at https://www.support.example", "Dorvara Licensing Network Error");
				}

				try
				{
					return Tools.GetSessionInfoFromString(receiveResult.Item1);
				}
				catch (FormatException)
				{
					return Tuple.Create(
							"There was an error in server response. Please notify Dorvara support and pass them this message:" +
							Environment.NewLine +
							receiveResult.Item1
							, "Response Error");
				}
			}
		}

		/// <summary>
		/// Uses the same request and reply pattern as the form's end-session call. It sends
		/// Constants.RequestUpdateMessageHeader, reads until the server closes, Base64-decodes, and
		/// returns true only on "success". A failed connection or an IOException returns false
		/// without a message.
		/// </summary>
		public static bool UpdateLicenseServer(string ipAddress)
		{
			using (TcpClient tcpClient = TryConnect(ipAddress))
			{
				if (tcpClient == null)
				{
					return false;
				}

				using (var networkStream = tcpClient.GetStream())
				{
					// Here we use a straight UTF8 encoding, only the server program uses crazy hack encoding
					using (var stringStreamWriter = new StreamWriter(networkStream))
					{
						stringStreamWriter.Write(Constants.RequestUpdateMessageHeader);
						stringStreamWriter.Flush();

						byte[] readBuffer = new byte[500];
						string responseString = String.Empty;
						try
						{
							int byteCount;
							while ((byteCount = networkStream.Read(readBuffer, 0, readBuffer.Length)) != 0)
							{
								responseString += Encoding.UTF8.GetString(readBuffer, 0, byteCount);
							}
							responseString = Tools.Base64Decode(responseString);
						}
						catch (IOException)
						{
							return false;
						}

						return responseString == "success";
					}
				}
			}
		}

		/// <summary>
		/// The TcpClient constructor resolves the host and connects synchronously to
		/// Constants.LocalServerPort. A SocketException becomes null. The caller owns the returned
		/// client and disposes it.
		/// </summary>
		internal static TcpClient TryConnect(string ipAddress)
		{
			TcpClient tcpClient;
			try
			{
				tcpClient = new TcpClient(ipAddress, Constants.LocalServerPort);
			}
			catch (SocketException)
			{
				// failed to connect, return null
				return null;
			}

			return tcpClient;
		}
	}
}
