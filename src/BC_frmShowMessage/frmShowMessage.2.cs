/*
 * Declares message kinds and dialog result codes, each result taking its own bit.
 */
using System.Windows.Forms;

namespace BC_frmShowMessage
{
    public enum MessageTypeEnum
    {
        MsgInformation,
        MsgWarning,
        MsgError,
		MsgQuestion
    }

	public enum mrResult
	{
		mrYes	= 1,
		mrNo	= 2,
		mrOk	= 4,
		mrCancel = 8
	}
}
