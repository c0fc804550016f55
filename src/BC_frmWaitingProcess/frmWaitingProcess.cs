/*
 * Shows a small top-most waiting window with no control box, whose two heading labels and caption
 * are set in English or French when it is built. A third label starts empty and is shown with
 * progress text through SetLabelProgress, each call replacing the previous text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BC_frmShowMessage;

namespace BC_frmWaitingProcess
{
	public enum MessageTypeEnum
	{
		MsgInformation,
		MsgWarning,
		MsgError
	}

	public class frmWaitingProcess : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labBatchType;
		private System.Windows.Forms.Label labLoadProgress;
		private System.Windows.Forms.Label labStoresNo;

		private const int LNG_ENGLISH = 1;
		private const int LNG_FRENCH = 2;
		private int FLng = LNG_ENGLISH;

		public frmWaitingProcess(int pLng)
		{

			//This call is required by the Windows Form Designer.
			InitializeComponent();
			FLng = pLng;
			//Add any initialization after the InitializeComponent() call
			if (FLng == LNG_ENGLISH) {
				labBatchType.Text = "Waiting for Server";
				labStoresNo.Text = "Response";
				this.Text = "In Process";
			} else {
				labBatchType.Text = "En attente d'une r\x00E9ponse";
				labStoresNo.Text = "du serveur";
				this.Text = "En cours";
			}
		}

		private void InitializeComponent()
		{
			this.labBatchType = new System.Windows.Forms.Label();
			this.labStoresNo = new System.Windows.Forms.Label();
			this.labLoadProgress = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			//labBatchType
			//
			this.labBatchType.Location = new System.Drawing.Point(3, 9);
			this.labBatchType.Name = "labBatchType";
			this.labBatchType.Size = new System.Drawing.Size(172, 16);
			this.labBatchType.Text = "Waiting for Server";
			this.labBatchType.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			//
			//labStoresNo
			//
			this.labStoresNo.Location = new System.Drawing.Point(0, 33);
			this.labStoresNo.Name = "labStoresNo";
			this.labStoresNo.Size = new System.Drawing.Size(175, 16);
			this.labStoresNo.Text = "Response";
			this.labStoresNo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			//
			//labLoadProgress
			//
			this.labLoadProgress.Location = new System.Drawing.Point(1, 58);
			this.labLoadProgress.Name = "labLoadProgress";
			this.labLoadProgress.Size = new System.Drawing.Size(176, 21);
			this.labLoadProgress.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			//
			//frmWaitingProcess
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.ClientSize = new System.Drawing.Size(178, 80);
			this.ControlBox = false;
			this.Controls.Add(this.labLoadProgress);
			this.Controls.Add(this.labStoresNo);
			this.Controls.Add(this.labBatchType);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmWaitingProcess";
			this.Text = "In Process";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.frmWaitingProcess_Load);
			this.ResumeLayout(false);

		}

		private void btnMsgOk_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void frmWaitingProcess_Load(object sender, System.EventArgs e)
		{
		}

		public void SetLabelProgress(string pText)
		{
			labLoadProgress.Visible = true;
			labLoadProgress.Text = pText;
		}
	}
}
