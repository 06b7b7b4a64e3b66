/*
 * Dialog for choosing the serial port: the combo box lists the system's port names, Port reads and
 * sets its text, and OK or Cancel set DialogResult.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace EasyMonitor
{
	/// <summary>
	/// Optionen: Auswahl der seriellen Schnittstelle
	/// </summary>
	public class FormOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.ComboBox comboPort;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public FormOptions()
		{
			InitializeComponent();

			// Die Liste zeigt die Schnittstellen des Systems, ein anderer Pfad kann eingetippt werden
			comboPort.Items.AddRange(SerialPort.GetPortNames());
		}

		public string Port
		{
			// Returns the typed text, which need not be one of the listed names and may be empty.
			get { return comboPort.Text; }
			set { comboPort.Text = value; }
		}

		private void InitializeComponent()
		{
			this.labelPort = new System.Windows.Forms.Label();
			this.comboPort = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelPort
			// 
			this.labelPort.Location = new System.Drawing.Point(12, 15);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(90, 20);
			this.labelPort.Text = "Schnittstelle:";
			// 
			// comboPort
			// 
			this.comboPort.Location = new System.Drawing.Point(104, 12);
			this.comboPort.Name = "comboPort";
			this.comboPort.Size = new System.Drawing.Size(176, 21);
			this.comboPort.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(124, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(205, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Abbrechen";
			// 
			// FormOptions
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 84);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.comboPort);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormOptions";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Optionen";
			this.ResumeLayout(false);
		}
	}
}
