/*
 * Fills a list with the name of each scanner device as the form is built, and keeps the name
 * selected when OK is pressed, so the caller reads it through GetDeviceName after the form has
 * closed.
 */
using System;
using System.Windows.Forms;
using Symbol.Barcode;

namespace BC_SelectDevForm
{
	/// <summary>
	/// Lists the scanner devices. It has no control box: OK closes it with the selected name, or
	/// with none when nothing is selected.
	/// </summary>
	public class SelectDevForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labSelectDev;
		private System.Windows.Forms.ListBox lstDevices;
		private System.Windows.Forms.Button btnOk;

		private string FDeviceName = null;

		public SelectDevForm()
		{
			InitializeComponent();
			foreach (Device vDevice in Device.AvailableDevices)
			{
				lstDevices.Items.Add(vDevice.DeviceName);
			}
		}

		private void InitializeComponent()
		{
			this.labSelectDev = new System.Windows.Forms.Label();
			this.lstDevices = new System.Windows.Forms.ListBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//labSelectDev
			//
			this.labSelectDev.Dock = System.Windows.Forms.DockStyle.Top;
			this.labSelectDev.Name = "labSelectDev";
			this.labSelectDev.Size = new System.Drawing.Size(240, 20);
			this.labSelectDev.Text = "Select a scanner";
			this.labSelectDev.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			//
			//lstDevices
			//
			this.lstDevices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstDevices.Name = "lstDevices";
			//
			//btnOk
			//
			this.btnOk.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(240, 30);
			this.btnOk.Text = "Ok";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			//
			//SelectDevForm
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.lstDevices);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.labSelectDev);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectDevForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Scanner";
			this.TopMost = true;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Fits the form to the screen's working area.
		/// </summary>
		public void DoScale()
		{
			this.Bounds = Screen.PrimaryScreen.WorkingArea;
		}

		public string GetDeviceName()
		{
			return FDeviceName;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// With no row selected, SelectedItem is null and the cast gives a null name instead of
			// throwing.
			FDeviceName = (string)lstDevices.SelectedItem;
			this.Close();
		}
	}
}
