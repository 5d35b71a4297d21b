namespace Dorvara.Licensing.LicenseServer.Manager
{
	partial class DorvaraLicenseServerManager
	{
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.licenseServerIPTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.currentSessions = new System.Windows.Forms.GroupBox();
			this.endSessionButton = new System.Windows.Forms.Button();
			this.currentSessionsListView = new System.Windows.Forms.ListView();
			this.workstationName = new System.Windows.Forms.ColumnHeader();
			this.licensesListView = new System.Windows.Forms.ListView();
			this.projectName = new System.Windows.Forms.ColumnHeader();
			this.licenseCount = new System.Windows.Forms.ColumnHeader();
			this.expireDate = new System.Windows.Forms.ColumnHeader();
			this.refreshButton = new System.Windows.Forms.Button();
			this.currentSessions.SuspendLayout();
			this.SuspendLayout();
			// 
			// licenseServerIPTextBox
			// 
			this.licenseServerIPTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.licenseServerIPTextBox.Location = new System.Drawing.Point(168, 17);
			this.licenseServerIPTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.licenseServerIPTextBox.Name = "licenseServerIPTextBox";
			this.licenseServerIPTextBox.Size = new System.Drawing.Size(283, 26);
			this.licenseServerIPTextBox.TabIndex = 0;
			this.licenseServerIPTextBox.Text = "127.0.0.1";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(18, 22);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(137, 20);
			this.label1.TabIndex = 1;
			this.label1.Text = "Licence Server IP:";
			// 
			// currentSessions
			// 
			this.currentSessions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.currentSessions.Controls.Add(this.endSessionButton);
			this.currentSessions.Controls.Add(this.currentSessionsListView);
			this.currentSessions.Location = new System.Drawing.Point(14, 334);
			this.currentSessions.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.currentSessions.Name = "currentSessions";
			this.currentSessions.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.currentSessions.Size = new System.Drawing.Size(588, 394);
			this.currentSessions.TabIndex = 4;
			this.currentSessions.TabStop = false;
			this.currentSessions.Text = "Current Sessions";
			// 
			// endSessionButton
			// 
			this.endSessionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.endSessionButton.Enabled = false;
			this.endSessionButton.Location = new System.Drawing.Point(440, 29);
			this.endSessionButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.endSessionButton.Name = "endSessionButton";
			this.endSessionButton.Size = new System.Drawing.Size(140, 68);
			this.endSessionButton.TabIndex = 1;
			this.endSessionButton.Text = "End Session";
			this.endSessionButton.UseVisualStyleBackColor = true;
			this.endSessionButton.Click += new System.EventHandler(this.endSessionButton_Click);
			// 
			// currentSessionsListView
			// 
			this.currentSessionsListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.currentSessionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.workstationName});
			this.currentSessionsListView.Enabled = false;
			this.currentSessionsListView.HideSelection = false;
			this.currentSessionsListView.Location = new System.Drawing.Point(15, 29);
			this.currentSessionsListView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.currentSessionsListView.Name = "currentSessionsListView";
			this.currentSessionsListView.Size = new System.Drawing.Size(414, 342);
			this.currentSessionsListView.TabIndex = 0;
			this.currentSessionsListView.UseCompatibleStateImageBehavior = false;
			this.currentSessionsListView.View = System.Windows.Forms.View.Details;
			this.currentSessionsListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.currentSessionsListView_ItemSelectionChanged);
			// 
			// workstationName
			// 
			this.workstationName.Text = "Workstation Name";
			this.workstationName.Width = 200;
			// 
			// licensesListView
			// 
			this.licensesListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.licensesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.projectName,
            this.licenseCount,
            this.expireDate});
			this.licensesListView.Enabled = false;
			this.licensesListView.HideSelection = false;
			this.licensesListView.Location = new System.Drawing.Point(14, 60);
			this.licensesListView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.licensesListView.Name = "licensesListView";
			this.licensesListView.Size = new System.Drawing.Size(586, 262);
			this.licensesListView.TabIndex = 0;
			this.licensesListView.UseCompatibleStateImageBehavior = false;
			this.licensesListView.View = System.Windows.Forms.View.Details;
			this.licensesListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.licensesListView_ItemSelectionChanged);
			// 
			// projectName
			// 
			this.projectName.Text = "Project Name";
			this.projectName.Width = 200;
			// 
			// licenseCount
			// 
			this.licenseCount.Text = "Licenses";
			// 
			// expireDate
			// 
			this.expireDate.Text = "Expires";
			this.expireDate.Width = 100;
			// 
			// refreshButton
			// 
			this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.refreshButton.Location = new System.Drawing.Point(462, 17);
			this.refreshButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.refreshButton.Name = "refreshButton";
			this.refreshButton.Size = new System.Drawing.Size(140, 34);
			this.refreshButton.TabIndex = 2;
			this.refreshButton.Text = "Refresh";
			this.refreshButton.UseVisualStyleBackColor = true;
			this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
			// 
			// DorvaraLicenseServerManager
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(620, 742);
			this.Controls.Add(this.refreshButton);
			this.Controls.Add(this.licensesListView);
			this.Controls.Add(this.currentSessions);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.licenseServerIPTextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(608, 617);
			this.Name = "DorvaraLicenseServerManager";
            this.Text = "Dorvara License Server Manager";
			this.currentSessions.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

	}
}
