/*
 * Drives the Manager's Program and the DorvaraLicenseServerManager form against a fake license
 * server that Serve starts on port 39373 before each call. Serve hands back every request it
 * received, so each test can check both the output and what the Manager sent. Every answer arrives
 * in two writes with a pause between them, so a client that stopped after its first read would see
 * only five characters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Dorvara.Licensing.LicenseServer.Manager.Tests
{
	// One class: every test here uses the license server port, so they must not run in parallel.
	public class ManagerTests
	{
		/// <summary>
		/// Two licenses as name:total:expiry, then one license in use as name:count:addresses. For
		/// proj.a, 2 of 5 are used, which leaves the 3 that /available prints.
		/// </summary>
		private const string SessionsInfo = "2:proj.a:5:2027-01-31:proj.b:3:2027-06-30:1:proj.a:2:10.1.1.5:10.1.1.6";

		// A license server on 127.0.0.1 that takes one connection per answer, keeps each request and answers in Base64, in two pieces.
		private static Task<List<string>> Serve(params string[] answers)
		{
			// The listener starts on the caller's thread, so the port is already open when Serve
			// returns and the Manager connects.
			var listener = new TcpListener(IPAddress.Loopback, 39373);
			listener.Start();
			return Task.Run(() =>
			{
				var requests = new List<string>();
				try
				{
					foreach (string answer in answers)
					{
						using (TcpClient client = listener.AcceptTcpClient())
						using (NetworkStream stream = client.GetStream())
						{
							var buffer = new byte[4096];
							requests.Add(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
							byte[] bytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(answer)));
							// The first five bytes, then a 100 ms pause, then the rest.
							stream.Write(bytes, 0, 5);
							Thread.Sleep(100);
							stream.Write(bytes, 5, bytes.Length - 5);
						}
					}
				}
				finally
				{
					// Stopping in finally frees the port for the next test even if accepting
					// fails. It also means any call after the last answer finds no server.
					listener.Stop();
				}
				return requests;
			});
		}

		private static string RunCommandLine(params string[] arguments)
		{
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// Runs the Manager's Main by reflection with Console redirected to a StringWriter.
				// Console is restored in finally, so a throwing Main does not leave later output
				// captured.
				typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { arguments });
			}
			finally
			{
				Console.SetOut(console);
			}
			// Newlines are normalised, so the expected strings can use "\n" on any platform.
			return output.ToString().Replace(Environment.NewLine, "\n");
		}

		[Theory]
		[InlineData("proj.a (2/5 used): 10.1.1.5 10.1.1.6\nproj.b (0/3 used)\n", "127.0.0.1")]
		[InlineData("proj.b (0/3 used)\n", "127.0.0.1", "PROJ.B")]
		[InlineData("5\n", "127.0.0.1", "proj.a", "/total")]
		[InlineData("2\n", "127.0.0.1", "proj.a", "/used")]
		[InlineData("10.1.1.5\n10.1.1.6\n", "127.0.0.1", "proj.a", "/users")]
		[InlineData("3\n", "127.0.0.1", "proj.a", "/available")]
		[InlineData("Unknown option: /bogus\n", "127.0.0.1", "proj.a", "/bogus")]
		public void CommandLinePrintsSessionInfo(string expected, params string[] arguments)
		{
			Task<List<string>> server = Serve(SessionsInfo);

			Assert.Equal(expected, RunCommandLine(arguments));
			// The five-second limit makes a Manager that never connects fail the test instead of
			// hanging. It also makes server.Result ready to read.
			Assert.True(server.Wait(5000));
			Assert.Equal(new[] { "requestSessionsInfo" }, server.Result);
		}

		[Fact]
		public void CommandLineWithoutServerSaysSo()
		{
			// No Serve call, so nothing listens on the port.
			Assert.Equal("Could not connect to license server\n", RunCommandLine("127.0.0.1"));
		}

		[Fact]
		public void ReadSessionInfoReportsAnswerThatIsNoNumber()
		{
			// "many" stands where a license count must be a number.
			Task<List<string>> server = Serve("2:proj.a:many:2027-01-31");

			var result = Assert.IsType<Tuple<string, string>>(Program.ReadSessionInfo("127.0.0.1"));
			Assert.Equal("Response Error", result.Item2);
			Assert.True(server.Wait(5000));
		}

		[Fact]
		public void UpdateLicenseServerIsTrueOnlyOnSuccess()
		{
			Task<List<string>> server = Serve("success", "failure");

			Assert.True(Program.UpdateLicenseServer("127.0.0.1"));
			Assert.False(Program.UpdateLicenseServer("127.0.0.1"));
			Assert.True(server.Wait(5000));
			Assert.Equal(new[] { "requestUpdate", "requestUpdate" }, server.Result);
			// The listener stopped after its two answers, so a failed connection also gives false.
			Assert.False(Program.UpdateLicenseServer("127.0.0.1"));
		}

		[Fact]
		public void WindowEndsSelectedSessionAndListsTheRest()
		{
			string rest = SessionsInfo.Replace("1:proj.a:2:10.1.1.5:10.1.1.6", "1:proj.a:1:10.1.1.6");
			// The answers go in order to the first refresh, the endSession request, the list
			// reloaded after it, and the second refresh.
			Task<List<string>> server = Serve(SessionsInfo, "success", rest, rest);
			using (var form = new DorvaraLicenseServerManager())
			{
				form.Show();
				var licenses = (ListView)form.Controls.Find("licensesListView", true)[0];
				var sessions = (ListView)form.Controls.Find("currentSessionsListView", true)[0];

				((Button)form.Controls.Find("refreshButton", true)[0]).PerformClick();
				licenses.Items[0].Selected = true;
				sessions.Items[0].Selected = true;
				var endSession = (Button)form.Controls.Find("endSessionButton", true)[0];
				endSession.PerformClick();

				// Ending a session keeps the chosen license selected.
				Assert.Equal("proj.a", licenses.SelectedItems[0].Text);
				Assert.Equal(new[] { "10.1.1.6" }, sessions.Items.Cast<ListViewItem>().Select(item => item.Text));

				// Refresh, or another license, refills the sessions with none selected, so there is no session to end.
				sessions.Items[0].Selected = true;
				Assert.True(endSession.Enabled);
				((Button)form.Controls.Find("refreshButton", true)[0]).PerformClick();
				Assert.False(endSession.Enabled);
				sessions.Items[0].Selected = true;
				// Selecting another license also leaves the end button disabled, even though a
				// session was selected just before.
				licenses.Items[1].Selected = true;
				Assert.False(endSession.Enabled);
				Assert.True(server.Wait(5000));
				// The request names the product and the session's address, followed by a fourth
				// part.
				Assert.StartsWith("endSession:proj.a:10.1.1.5:", server.Result[1]);
			}
		}
	}
}
