// Stand-in for Microsoft.WindowsCE.Forms: Windows CE message windows do not exist here, so a
// message is built and sending it does nothing.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;

        public static Message Create(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Message message = new Message();
            message.HWnd = hWnd;
            message.Msg = msg;
            message.WParam = wParam;
            message.LParam = lParam;
            return message;
        }
    }

    public class MessageWindow
    {
        public static void SendMessage(ref Message m)
        {
        }
    }
}
