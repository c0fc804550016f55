using System.Windows.Forms;

namespace BC_frmShowMessage
{
    partial class frmShowMessage
    {
        /// <summary>
        /// Message Panel
        /// </summary>
        private Panel panMsg;
        private Panel panBtns;
        private Label labHeaderMsg;
        private Button btnNo;
        private Button btnYes;
        private Button btnMsgOk;
        private Label labMsgDetail7;
        private Label labMsgDetail6;
        private Label labMsgDetail5;
        private Label labMsgDetail4;
        private Label labMsgDetail3;
        private Label labMsgDetail2;
        private Label labMsgDetail1;
    }
}
