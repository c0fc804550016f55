/*
 * Builds a small fixed-width dialog that shows a header and a message wrapped over up to seven
 * centred lines, with any mix of No, Ok and Yes buttons. The constructor fills the labels, chooses
 * the title from the message type, word-wraps the text with BcUtilities.StrWordTrunc and then
 * sizes the form to the last line used. Each button stores its choice in FSelectResult and closes
 * the form, so a caller reads FSelectResult after ShowDialog returns.
 */
using System;
using BC_Utilities;

namespace BC_frmShowMessage
{
    public partial class frmShowMessage : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stays mrOk unless Yes or No is clicked.
        /// </summary>
        public mrResult FSelectResult = mrResult.mrOk;

        /// <summary>
        /// pMessage must not be null, since Trim is called on it; an empty message leaves all seven
        /// lines blank and gives the smallest height.
        /// </summary>
        public frmShowMessage(string pHeader, string pMessage, MessageTypeEnum pMsgType, mrResult pTypeSelected)
        {
            int LWordLen = 0;
            this.InitializeComponent();
            this.labMsgDetail1.Text = String.Empty;
            this.labMsgDetail2.Text = String.Empty;
            this.labMsgDetail3.Text = String.Empty;
            this.labMsgDetail4.Text = String.Empty;
            this.labMsgDetail5.Text = String.Empty;
            this.labMsgDetail6.Text = String.Empty;
            this.labMsgDetail7.Text = String.Empty;
            // pTypeSelected is treated as flags: each button whose flag is set is made visible,
            // and the others stay hidden as InitializeComponent leaves them.
            if ((pTypeSelected & mrResult.mrOk) == mrResult.mrOk)
                this.btnMsgOk.Visible = true;
            if ((pTypeSelected & mrResult.mrNo) == mrResult.mrNo)
                this.btnNo.Visible = true;
            if ((pTypeSelected & mrResult.mrYes) == mrResult.mrYes)
                this.btnYes.Visible = true;
            this.labHeaderMsg.Text = pHeader;
            // Message types not listed leave the window title unchanged.
            switch (pMsgType)
            {
                case MessageTypeEnum.MsgInformation:
                    this.Text = "Information";
                    break;
                case MessageTypeEnum.MsgWarning:
                    this.Text = "Warning";
                    break;
                case MessageTypeEnum.MsgError:
                    this.Text = "Error";
                    break;
                case MessageTypeEnum.MsgQuestion:
                    this.Text = "Question";
                    break;
                default:
                    break;
            }
            // Trimmed once here, so each count StrWordTrunc reports also holds for this text.
            string LCalculateMessage = pMessage.Trim();
            int LWordLeft = 0;
            // The first width comes from the untrimmed length, capped at 35 characters; e.g. a
            // 50-character message asks for 35, while a 20-character one asks for all 20. The
            // LWordLeft set here is replaced by StrWordTrunc's output.
            if (pMessage.Length < 35)
            {
                LWordLen = pMessage.Length;
                LWordLeft = 0;
            }
            else
            {
                LWordLen = 35;
                LWordLeft = pMessage.Length - 35;
            }
            if (LWordLen > 0)
            {
                this.labMsgDetail1.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                // Keeps the last LWordLeft characters, the part not placed on this line; e.g. with
                // 50 characters and 17 reported left, Substring(33, 17) carries on to the next
                // label.
                LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                // Fewer than 35 left means the next line takes all of it; zero left makes LWordLen
                // 0, which stops the cascade and leaves the later labels empty.
                if (LWordLeft < 35)
                {
                    LWordLen = LWordLeft;
                    LWordLeft = 0;
                }
                else
                {
                    LWordLen = 35;
                }
                if (LWordLen > 0)
                {
                    this.labMsgDetail2.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                    LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                    if (LWordLeft < 35)
                    {
                        LWordLen = LWordLeft;
                        LWordLeft = 0;
                    }
                    else
                    {
                        LWordLen = 35;
                    }
                    if (LWordLen > 0)
                    {
                        this.labMsgDetail3.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                        LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                        if (LWordLeft < 35)
                        {
                            LWordLen = LWordLeft;
                            LWordLeft = 0;
                        }
                        else
                        {
                            LWordLen = 35;
                        }
                        if (LWordLen > 0)
                        {
                            this.labMsgDetail4.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                            LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                            if (LWordLeft < 35)
                            {
                                LWordLen = LWordLeft;
                                LWordLeft = 0;
                            }
                            else
                            {
                                LWordLen = 35;
                            }
                            if (LWordLen > 0)
                            {
                                this.labMsgDetail5.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                                LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                                if (LWordLeft < 35)
                                {
                                    LWordLen = LWordLeft;
                                    LWordLeft = 0;
                                }
                                else
                                {
                                    LWordLen = 35;
                                }
                                if (LWordLen > 0)
                                {
                                    this.labMsgDetail6.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                                    LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                                    if (LWordLeft < 35)
                                    {
                                        LWordLen = LWordLeft;
                                        LWordLeft = 0;
                                    }
                                    else
                                    {
                                        LWordLen = 35;
                                    }
                                    if (LWordLen > 0)
                                    {
                                        // Seventh and last line; text still left after it is not
                                        // shown.
                                        this.labMsgDetail7.Text = BcUtilities.StrWordTrunc(LCalculateMessage.Trim(), LWordLen, out LWordLeft);
                                        LCalculateMessage = LCalculateMessage.Substring(LCalculateMessage.Length - LWordLeft, LWordLeft);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Height follows the last filled line: 125 for none or one, then 150, 180, 200, 230,
            // 252 and 283 for two to seven. E.g. three lines leave labels 4 to 7 empty, so the
            // checks stop at 180.
            int LNewHeight = 283;
            if (this.labMsgDetail7.Text == String.Empty)
            {
                LNewHeight = 252;
                if (this.labMsgDetail6.Text == String.Empty)
                {
                    LNewHeight = 230;
                    if (this.labMsgDetail5.Text == String.Empty)
                    {
                        LNewHeight = 200;
                        if (this.labMsgDetail4.Text == String.Empty)
                        {
                            LNewHeight = 180;
                            if (this.labMsgDetail3.Text == String.Empty)
                            {
                                LNewHeight = 150;
                                if (this.labMsgDetail2.Text == String.Empty)
                                {
                                    LNewHeight = 125;
                                }
                            }
                        }
                    }
                }
            }
            Size = new System.Drawing.Size(240, LNewHeight);
        } //frmShowMessage

        /// <summary>
        /// Lays out a message panel filling the form over a 39-pixel button panel docked at the
        /// bottom; the seven 20-pixel line labels sit 25 pixels apart from y = 40, and the No, Ok
        /// and Yes buttons sit left, centre and right, all hidden until the constructor shows them.
        /// With no control box, the visible buttons are how the user closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.panMsg = new System.Windows.Forms.Panel();
            this.labHeaderMsg = new System.Windows.Forms.Label();
            this.labMsgDetail7 = new System.Windows.Forms.Label();
            this.labMsgDetail6 = new System.Windows.Forms.Label();
            this.labMsgDetail5 = new System.Windows.Forms.Label();
            this.labMsgDetail4 = new System.Windows.Forms.Label();
            this.labMsgDetail3 = new System.Windows.Forms.Label();
            this.labMsgDetail2 = new System.Windows.Forms.Label();
            this.labMsgDetail1 = new System.Windows.Forms.Label();
            this.panBtns = new System.Windows.Forms.Panel();
            this.btnNo = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnMsgOk = new System.Windows.Forms.Button();
            this.panMsg.SuspendLayout();
            this.panBtns.SuspendLayout();
            this.SuspendLayout();
            // 
            // panMsg
            // 
            this.panMsg.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panMsg.Controls.Add(this.labHeaderMsg);
            this.panMsg.Controls.Add(this.labMsgDetail7);
            this.panMsg.Controls.Add(this.labMsgDetail6);
            this.panMsg.Controls.Add(this.labMsgDetail5);
            this.panMsg.Controls.Add(this.labMsgDetail4);
            this.panMsg.Controls.Add(this.labMsgDetail3);
            this.panMsg.Controls.Add(this.labMsgDetail2);
            this.panMsg.Controls.Add(this.labMsgDetail1);
            this.panMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMsg.Location = new System.Drawing.Point(0, 0);
            this.panMsg.Name = "panMsg";
            this.panMsg.Size = new System.Drawing.Size(238, 258);
            // 
            // labHeaderMsg
            // 
            this.labHeaderMsg.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labHeaderMsg.Location = new System.Drawing.Point(4, 5);
            this.labHeaderMsg.Name = "labHeaderMsg";
            this.labHeaderMsg.Size = new System.Drawing.Size(230, 30);
            this.labHeaderMsg.Text = "Header Message";
            this.labHeaderMsg.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail7
            // 
            this.labMsgDetail7.Location = new System.Drawing.Point(4, 190);
            this.labMsgDetail7.Name = "labMsgDetail7";
            this.labMsgDetail7.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail7.Text = "line 7";
            this.labMsgDetail7.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail6
            // 
            this.labMsgDetail6.Location = new System.Drawing.Point(4, 165);
            this.labMsgDetail6.Name = "labMsgDetail6";
            this.labMsgDetail6.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail6.Text = "line 6";
            this.labMsgDetail6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail5
            // 
            this.labMsgDetail5.Location = new System.Drawing.Point(4, 140);
            this.labMsgDetail5.Name = "labMsgDetail5";
            this.labMsgDetail5.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail5.Text = "line 5";
            this.labMsgDetail5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail4
            // 
            this.labMsgDetail4.Location = new System.Drawing.Point(4, 115);
            this.labMsgDetail4.Name = "labMsgDetail4";
            this.labMsgDetail4.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail4.Text = "line 4";
            this.labMsgDetail4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail3
            // 
            this.labMsgDetail3.Location = new System.Drawing.Point(4, 90);
            this.labMsgDetail3.Name = "labMsgDetail3";
            this.labMsgDetail3.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail3.Text = "line 3";
            this.labMsgDetail3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail2
            // 
            this.labMsgDetail2.Location = new System.Drawing.Point(4, 65);
            this.labMsgDetail2.Name = "labMsgDetail2";
            this.labMsgDetail2.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail2.Text = "line 2";
            this.labMsgDetail2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMsgDetail1
            // 
            this.labMsgDetail1.Location = new System.Drawing.Point(4, 40);
            this.labMsgDetail1.Name = "labMsgDetail1";
            this.labMsgDetail1.Size = new System.Drawing.Size(230, 20);
            this.labMsgDetail1.Text = "line 1";
            this.labMsgDetail1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panBtns
            // 
            this.panBtns.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panBtns.Controls.Add(this.btnNo);
            this.panBtns.Controls.Add(this.btnYes);
            this.panBtns.Controls.Add(this.btnMsgOk);
            this.panBtns.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panBtns.Location = new System.Drawing.Point(0, 219);
            this.panBtns.Name = "panBtns";
            this.panBtns.Size = new System.Drawing.Size(238, 39);
            // 
            // btnNo
            // 
            this.btnNo.Location = new System.Drawing.Point(6, 9);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(72, 22);
            this.btnNo.TabIndex = 12;
            this.btnNo.Text = "No";
            this.btnNo.Visible = false;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // btnYes
            // 
            this.btnYes.Location = new System.Drawing.Point(160, 9);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(72, 22);
            this.btnYes.TabIndex = 11;
            this.btnYes.Text = "Yes";
            this.btnYes.Visible = false;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnMsgOk
            // 
            this.btnMsgOk.Location = new System.Drawing.Point(83, 9);
            this.btnMsgOk.Name = "btnMsgOk";
            this.btnMsgOk.Size = new System.Drawing.Size(72, 22);
            this.btnMsgOk.TabIndex = 10;
            this.btnMsgOk.Text = "Ok";
            this.btnMsgOk.Visible = false;
            this.btnMsgOk.Click += new System.EventHandler(this.btnMsgOk_Click);
            // 
            // frmShowMessage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(238, 258);
            this.ControlBox = false;
            this.Controls.Add(this.panBtns);
            this.Controls.Add(this.panMsg);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmShowMessage";
            this.TopMost = true;
            this.panMsg.ResumeLayout(false);
            this.panBtns.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region CtrlEvents

        /// <summary>
        /// Each handler records its button's result before Close, so the value is set by the time
        /// ShowDialog returns to the caller.
        /// </summary>
        private void btnMsgOk_Click(object sender, System.EventArgs e)
        {
            this.FSelectResult = mrResult.mrOk;
            this.Close();
        } //btnMsgOk_Click

        private void btnYes_Click(object sender, System.EventArgs e)
        {
            this.FSelectResult = mrResult.mrYes;
            this.Close();
        }

        private void btnNo_Click(object sender, System.EventArgs e)
        {
            this.FSelectResult = mrResult.mrNo;
            this.Close();
        }

        #endregion
    }
}
