/*
 * Implements a Windows Forms window that queries the license server at the address typed in the
 * text box, lists each project's license count and expiry date, and shows the active sessions of
 * the selected project. Refresh loads the data through Program.ReadSessionInfo and rebuilds both
 * the license list and the sessions dictionary. Selecting a license row fills the session list
 * from that dictionary. Selecting a session enables End Session, which sends a request over TCP
 * and reloads everything if it succeeds. The session list therefore always reflects the data from
 * the last reload.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Dorvara.Licensing.LicenseServer.Manager
{
	public partial class DorvaraLicenseServerManager : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox licenseServerIPTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox currentSessions;
		private System.Windows.Forms.ListView licensesListView;
		private System.Windows.Forms.ColumnHeader projectName;
		private System.Windows.Forms.ColumnHeader licenseCount;
		private System.Windows.Forms.ColumnHeader expireDate;
		private System.Windows.Forms.Button endSessionButton;
		private System.Windows.Forms.ListView currentSessionsListView;
		private System.Windows.Forms.Button refreshButton;
		private System.Windows.Forms.ColumnHeader workstationName;
		/// <summary>
		/// Maps a project name to its list of active client IPs. Only projects with at least one
		/// active session get a key. It is cleared and refilled on every reload.
		/// </summary>
		private readonly Dictionary<string, List<string>> sessions = new Dictionary<string, List<string>>();

		public DorvaraLicenseServerManager()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Both list views start disabled in the designer. A successful refresh enables them, and a
		/// failed one disables them again.
		/// </summary>
		private void EnableLicenseAndSessionControls(Boolean enable)
		{
			currentSessionsListView.Enabled = enable;
			licensesListView.Enabled = enable;
		}

		private void endSessionButton_Click(object sender, EventArgs e)
		{
			if (EndSession())
			{
				UpdateSessionInfo();
				endSessionButton.Enabled = false;
				return;
			}

			MessageBox.Show("Cannot end session, you might need to refresh to see if the session still exists");
		}

		private void refreshButton_Click(object sender, EventArgs e)
		{
			if (UpdateSessionInfo())
			{
				EnableLicenseAndSessionControls(true);
				return;
			}

			EnableLicenseAndSessionControls(false);
			MessageBox.Show(String.Format("Unable to connect to a license server at '{0}'. Check that the license service is on and firewall permissions are properly set for port {1}", 
				licenseServerIPTextBox.Text, Constants.LocalServerPort), "Connection Error");
		}

		/// <summary>
		/// The Count guard skips events that leave nothing selected, so deselecting a row does not
		/// clear the session list.
		/// </summary>
		private void licensesListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (licensesListView.SelectedItems.Count > 0)
			{
				UpdateCurrentSessionsListView(e.Item.Text);
			}
		}

		private void currentSessionsListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			endSessionButton.Enabled = currentSessionsListView.SelectedItems.Count > 0;
		}

		/// <summary>
		/// Sends "endSession:&lt;project&gt;:&lt;workstation&gt;:&lt;local time&gt;" as plain UTF-8
		/// text. It returns true only if the Base64-decoded reply is exactly "success". A failed
		/// connection or an IOException (which also shows a message) returns false. It reads the
		/// first selected item of both lists; End Session can only be clicked once a session is
		/// selected, and sessions are listed only after a license row has been picked.
		/// </summary>
		private Boolean EndSession()
		{
			using (TcpClient tcpClient = Program.TryConnect(licenseServerIPTextBox.Text))
			{
				if (tcpClient == null)
				{
					return false;
				}

				using (NetworkStream networkStream = tcpClient.GetStream())
				{
					// Here we use a straight UTF8 encoding, only the server program uses crazy hack encoding
					using (var stringStreamWriter = new StreamWriter(networkStream))
					{
						stringStreamWriter.Write("endSession:" + licensesListView.SelectedItems[0].Text + ":" + 
							currentSessionsListView.SelectedItems[0].Text + ":" + DateTime.Now.ToString());
						stringStreamWriter.Flush();

						byte[] readBuffer = new byte[500];
						string responseString = String.Empty;
						try
						{
							int byteCount;
							// The reply has no length prefix, so reading continues until the
							// server closes the connection and Read returns 0.
							while ((byteCount = networkStream.Read(readBuffer, 0, readBuffer.Length)) != 0)
							{
								responseString += Encoding.UTF8.GetString(readBuffer, 0, byteCount);
							}
							responseString = Tools.Base64Decode(responseString);
						}
						catch (IOException ex)
						{
							MessageBox.Show("There was an error communicating with license server: " + ex.Message +
								"\nIf you have antivirus software or a software firewall please try disabling them. If problem persists please contact our support staff at http://www.support.example", 
								"Dorvara Licensing Network Error");
							return false;
						}

						return responseString == "success";
					}
				}
			}
		}

		/// <summary>
		/// The result is either a (message, caption) error tuple or the project dictionary. The
		/// as-cast tells the two apart, and an error is shown in a message box before returning
		/// false.
		/// </summary>
		private Boolean UpdateSessionInfo()
		{
			var result = Program.ReadSessionInfo(licenseServerIPTextBox.Text);

			Tuple<string, string> error = result as Tuple<string, string>;

			if (error != null)
			{
				MessageBox.Show(error.Item1, error.Item2);
				return false;
			}

			UpdateSessionInfo((Dictionary<string, Tools.ProjectInfo>)result);
			return true;
		}

		/// <summary>
		/// Remembers the selected project name before clearing, then re-selects the row with the
		/// same name after the rebuild. This lets the selection handler show that project's
		/// sessions again. The end-session button is disabled because the session list has been
		/// emptied.
		/// </summary>
		private void UpdateSessionInfo(Dictionary<string, Tools.ProjectInfo> info)
		{
			string selectedProjectName = licensesListView.SelectedItems.Count > 0 ? licensesListView.SelectedItems[0].Text : null;

			licensesListView.Items.Clear();
			currentSessionsListView.Items.Clear();
			endSessionButton.Enabled = false;
			sessions.Clear();

			foreach (KeyValuePair<string, Tools.ProjectInfo> infoPair in info)
			{
				ListViewItem item = new ListViewItem(infoPair.Key);
				item.SubItems.Add(infoPair.Value.LicenseCount.ToString());
				item.SubItems.Add(infoPair.Value.DateExpire.ToShortDateString());

				licensesListView.Items.Add(item);

				if (infoPair.Value.ActiveIps.Count > 0)
				{
					sessions.Add(infoPair.Key, infoPair.Value.ActiveIps);
				}

				if (selectedProjectName != null && selectedProjectName == item.Text)
				{
					item.Selected = true;
				}
			}
		}

		/// <summary>
		/// Clears the list and disables the button before the lookup. A project with no key in
		/// sessions therefore shows an empty list rather than the previous project's entries.
		/// </summary>
		private void UpdateCurrentSessionsListView(string projectNameToDisplay)
		{
			currentSessionsListView.Items.Clear();
			endSessionButton.Enabled = false;

			if (!sessions.ContainsKey(projectNameToDisplay))
			{
				return;
			}

			foreach (var user in sessions[projectNameToDisplay])
			{
				currentSessionsListView.Items.Add(user);
			}
		}
	}
}
