using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BC_DeviceSocket
{
	/// <summary>
	/// The TCP link to the store server. Connect, Send and Receive return at once: each one runs on
	/// a thread of its own and reports through Notify from there, never on the caller's thread.
	/// </summary>
	public class DeviceSocket
	{
		public delegate void NotifyEventHandler (NotifyEvents nEvent, object data);
		public event NotifyEventHandler Notify;

		public Socket MainSocket;

		/// <summary>
		/// Every text received is appended here. Communication reads and clears it.
		/// </summary>
		public string receiveBuf = String.Empty;

		/// <summary>
		/// Host and port of the last Connect.
		/// </summary>
		public string FServerIp = "";
		public int FSocketPort;

		/// <summary>
		/// Set by Disconnect, so reads and sends that end because this side closed the socket report
		/// nothing. Nor do the ones that the runtime aborts when the program ends.
		/// </summary>
		private bool closing;

		public bool IsConnected
		{
			get { return MainSocket != null && MainSocket.Connected; }
		}

		/// <summary>
		/// Raises Connected, or ConnectError with the message.
		/// </summary>
		public void Connect(string host, int port)
		{
			FServerIp = host;
			FSocketPort = port;
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			MainSocket = socket;
			RunAsync(delegate
			{
				try
				{
					socket.Connect(host, port);
					NotifyCaller(NotifyEvents.Connected, null);
				}
				catch (Exception ex)
				{
					NotifyError(NotifyEvents.ConnectError, ex);
				}
			});
		}

		/// <summary>
		/// Raises nothing: Communication.Close reports Disconnected itself.
		/// </summary>
		public void Disconnect()
		{
			closing = true;
			MainSocket.Shutdown(SocketShutdown.Both);
			MainSocket.Close();
		}

		/// <summary>
		/// Writes the text as UTF-8, as the XML declaration says. Raises DataSent or SendError.
		/// </summary>
		public void Send(string data)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			Socket socket = MainSocket;
			RunAsync(delegate
			{
				try
				{
					socket.Send(bytes);
					NotifyCaller(NotifyEvents.DataSent, null);
				}
				catch (Exception ex)
				{
					NotifyError(NotifyEvents.SendError, ex);
				}
			});
		}

		/// <summary>
		/// Starts one read. The text is appended to receiveBuf and raised as DataReceived. A read of
		/// 0 bytes, where the server closed the connection, ends quietly.
		/// </summary>
		public void Receive()
		{
			Socket socket = MainSocket;
			RunAsync(delegate
			{
				try
				{
					byte[] buffer = new byte[65536];
					int count = socket.Receive(buffer);
					if (count > 0)
					{
						string text = Encoding.UTF8.GetString(buffer, 0, count);
						receiveBuf += text;
						NotifyCaller(NotifyEvents.DataReceived, text);
					}
				}
				catch (Exception ex)
				{
					NotifyError(NotifyEvents.ReceiveError, ex);
				}
			});
		}

		private static void RunAsync(ThreadStart work)
		{
			Thread thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		private void NotifyError(NotifyEvents nEvent, Exception ex)
		{
			if (!closing && !(ex is ThreadAbortException))
				NotifyCaller(nEvent, ex.Message);
		}

		private void NotifyCaller(NotifyEvents nEvent, object data)
		{
			if (this.Notify != null)
				this.Notify(nEvent, data);
		}
	}
}
