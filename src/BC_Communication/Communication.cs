/*
 * Wraps a DeviceSocket connection to one server and turns its socket events into this class's
 * Notify event. Open creates the socket, subscribes OnSocket, connects and starts a monitor thread
 * that polls until the socket is connected, calls Receive once and ends. Close disconnects, tells
 * that thread to stop and drops the socket. OnSocket handles each socket event under lock(this),
 * forwards it to subscribers and, on every error event, counts failures and reopens the connection
 * once five have built up.
 */
using System;
using System.Threading;
using BC_DeviceSocket;
using BC_frmShowMessage;

namespace BC_Communication
{
    /// <summary>
	/// Summary description for Communication.
	/// </summary>
	public class Communication
	{
		/// <summary>
		/// Subscribers get the event kind and a payload: the socket's data for DataReceived, null
		/// for forwarded connection and error events, and an exception message for errors caught in
		/// Open, Close or OnSocket itself.
		/// </summary>
		public delegate void NotifyEventHandler (NotifyEvents nEvent, object data);
		public event NotifyEventHandler Notify; 

		/// <summary>
		/// Host and port used only by the automatic reopen in OnSocket; Open itself connects to
		/// whatever address it is passed.
		/// </summary>
		private string FServerIpAddress = "";
		
		public DeviceSocket devSocket;

		private string rcvdStr;

		private ManualResetEvent asyncEvent = new ManualResetEvent( true );

		/// <summary>
		/// Indicator used to determine when
		/// to stop monitoring the port.
		/// </summary>
		private bool stopThread;

		/// <summary>
		/// Counts error events since the last reopen; Connected and data events leave it unchanged,
		/// so errors add up across a connection.
		/// </summary>
		private int FiNbConnectTry;
		private int FServerPort;

		public Communication(string FHost, int FPort)
		{
			FServerIpAddress = FHost;
			FServerPort = FPort;
		}

		/// <summary>
		/// Returns true once connecting and starting the thread raise nothing. Failures are not
		/// thrown: the socket is closed through Close, ConnectError carries the exception message,
		/// and false is returned.
		/// </summary>
		public bool Open(string hostIp, int port) 
		{
			bool vOBOpendRes = false;

			if (this.IsScanCanConnectToServer())
			{
				this.stopThread = false;
				try 
				{
					this.devSocket = new DeviceSocket();
					// Subscribing before Connect means any event the socket raises while
					// connecting already reaches OnSocket.
					this.devSocket.Notify += new DeviceSocket.NotifyEventHandler (OnSocket);

					this.devSocket.Connect(hostIp, port);
					Thread.Sleep(200);
					
					Thread threadComm = new Thread(new ThreadStart(this.CommunicationThreadProc));
					threadComm.Start();
					Thread.Sleep(200);

					vOBOpendRes = true;
				} 
				catch (Exception ex) 
				{
					this.Close ();
					NotifyCaller(NotifyEvents.ConnectError, ex.Message);
				}
			} 
			else
			{
				vOBOpendRes = false;
			}

			return vOBOpendRes;
			
		} // Open

		// ----------------------------------
		public void Close()
		{
			// A second Close, or Close before Open, returns here and raises no Disconnected event.
			if ( this.devSocket == null ) 
			{
				return;
			}
			try 
			{
				#region RemoveDevice
				if (this.devSocket != null)
				{
					if (this.devSocket.IsConnected)
					{
						this.devSocket.Disconnect();
						this.devSocket.receiveBuf = String.Empty;
					}
			    }
				#endregion

				// Resetting the event before setting stopThread leaves it unsignalled until the
				// monitor thread sees the flag and sets it as it exits.
				asyncEvent.Reset();
				stopThread = true;
	
				Thread.Sleep(300);	// So the monitor thread has a chance to Set the event.

				this.devSocket = null;
			
				NotifyCaller(NotifyEvents.Disconnected, null);
			} 
			catch (Exception ex) 
			{
				NotifyCaller(NotifyEvents.DisconnectError, ex.Message);
			}
		} // Close

		/// <summary>
		/// Check for data available on the port.
		/// </summary>
		private void CommunicationThreadProc() 
		{   // CommMonitor
			// Exits on stopThread, after its single Receive call, or on any exception, such as
			// devSocket turning null during Close; otherwise it sleeps 100 ms between checks.
			while( !this.stopThread) 
			{   //RxMonitorLoop
				try 
				{
					if (this.devSocket.MainSocket.Connected)
					{
						Thread.Sleep(100);
						this.devSocket.Receive();
						break;
					}
				}
				catch
				{
					break;
				}

				// up to 10 per second.
				Thread.Sleep(100);
			} //RxMonitorLoop

			asyncEvent.Set();
			
		} // CommMonitor

		/// <summary>
		/// On Socket
		/// </summary>
		/// <param name="nEvent">(BC_DeviceSocket.NotifyEvents) type evt.</param>
		/// <param name="data">data received.</param>
		private void OnSocket(NotifyEvents nEvent, object data)
		{
			try 
			{
					// Events from different threads are handled one at a time, and Notify handlers
					// run while this lock is held.
					lock(this)
					{
						string LOMsgResult = "";
						// Test Connection with Server
						if (this.IsScanCanConnectToServer(LOMsgResult))
						{
							switch (nEvent)
							{
								case NotifyEvents.Connected:
									NotifyCaller(nEvent, null);
									this.devSocket.receiveBuf = string.Empty;
									data = null;
									this.rcvdStr = string.Empty;
									break;
								case NotifyEvents.Disconnected:
									NotifyCaller(nEvent, null);
									this.devSocket.receiveBuf = string.Empty;
									data = null;
									this.rcvdStr = string.Empty;
									break;
								case NotifyEvents.DataSent:
									NotifyCaller(nEvent, null);
									this.devSocket.Receive();
									this.devSocket.receiveBuf = string.Empty;
									data = null;
									this.rcvdStr = string.Empty;
									break;
								case NotifyEvents.DataReceived:
									// Subscribers are notified before receiveBuf is emptied, so a
									// handler can still read the received text from
									// devSocket.receiveBuf.
									this.rcvdStr = this.devSocket.receiveBuf;
									if (this.rcvdStr.Length > 0)
									{
										string ackn = this.ProcessReceiveNotifications();
									}
									NotifyCaller(nEvent, data);
									this.devSocket.receiveBuf = string.Empty;
									data = null;
									this.rcvdStr = string.Empty;
									break;
								case NotifyEvents.ConnectError:
									// Each error case follows this pattern. Example: four earlier
									// errors of any kind leave the count at 4; this one makes 5,
									// so the count returns to 0, Close drops the socket and Open
									// reconnects to the constructor's host and port before the
									// error is forwarded with null data.
									FiNbConnectTry += 1;
									data = null;
									this.rcvdStr = string.Empty;
									if (!devSocket.IsConnected)
									{
										this.Close();
									}
									if (FiNbConnectTry >= 5)
									{
										FiNbConnectTry = 0;
										this.Close();
										if (this.devSocket == null)
										{
											this.Open(FServerIpAddress, FServerPort);
										}
									}
									NotifyCaller(nEvent, data);
									break;
								case NotifyEvents.SendError:
									FiNbConnectTry += 1;
									data = null;
									this.rcvdStr = string.Empty;
									if (!devSocket.IsConnected)
									{
										this.Close();
									}
									if (FiNbConnectTry >= 5)
									{
										FiNbConnectTry = 0;
										this.Close();
										if (this.devSocket == null)
										{
											this.Open(FServerIpAddress, FServerPort);
										}
									}
									NotifyCaller(nEvent, data);
									break;
								case NotifyEvents.ReceiveError:
									FiNbConnectTry += 1;
									data = null;
									this.rcvdStr = string.Empty;
									if (!devSocket.IsConnected)
									{
										this.Close();
									}
									if (FiNbConnectTry >= 5)
									{
										FiNbConnectTry = 0;
										this.Close();
										if (this.devSocket == null)
										{
											this.Open(FServerIpAddress, FServerPort);
										}
									}
									NotifyCaller(nEvent, data);
									break;
								case NotifyEvents.DisconnectError:
									FiNbConnectTry += 1;
									data = null;
									this.rcvdStr = string.Empty;
									if (!devSocket.IsConnected)
									{
										this.Close();
									}
									if (FiNbConnectTry >= 5)
									{
										FiNbConnectTry = 0;
										this.Close();
										if (this.devSocket == null)
										{
											this.Open(FServerIpAddress, FServerPort);
										}
									}
									NotifyCaller(nEvent, data);
									break;
								case NotifyEvents.OtherError:
									FiNbConnectTry += 1;
									data = null;
									this.rcvdStr = string.Empty;
									if (!devSocket.IsConnected)
									{
										this.Close();
									}
									if (FiNbConnectTry >= 5)
									{
										FiNbConnectTry = 0;
										this.Close();
										if (this.devSocket == null)
										{
											this.Open(FServerIpAddress, FServerPort);
										}
									}
									NotifyCaller(nEvent, data);
									break;
								default:
									break;
							}
						}
					}
			} 
			catch (Exception e) 
			{
				NotifyCaller(NotifyEvents.OtherError, e.Message);
			}
		} // onSocket

		/// <summary>
		/// Returns the text before the first comma with a label in front, e.g. "12,OK" gives
		/// "Receive Notification:12"; text with no comma gives an empty string.
		/// </summary>
		private string ProcessReceiveNotifications()
		{
			int index;
			index = this.rcvdStr.IndexOf(',');
			if ( index != -1 )
			{
				return "Receive Notification:" + this.rcvdStr.Substring ( 0, index );
			}
			else
			{
				return string.Empty;
			}
		} //ProcessNotifications

		private void NotifyCaller(NotifyEvents nEvent, object data)
		{
			if (this.Notify != null)
				this.Notify(nEvent, data);
		} // NotifyCaller

		/// <summary>
		/// Show Message
		/// </summary>
		/// <param name="Message">Message à afficher</param>
		/// <param name="Header">Header</param>
		/// <param name="MsgType">Type de message</param>
		private void ShowMessage(string Message, string Header, MessageTypeEnum MsgType)
		{
			if (!BC_frmScanMain.FrmScanMain.FIsConnecting)
			{
				using (frmShowMessage LMessageDialog = new frmShowMessage(Header, Message, MsgType, mrResult.mrOk))
				{
					LMessageDialog.ShowDialog();
				}
			}
		} //ShowMessage
		
		public bool IsScanCanConnectToServer()
		{
			string LOMsgResult = "";
			return IsScanCanConnectToServer(LOMsgResult);
		}
		
		public bool IsScanCanConnectToServer(string pMessage)
		{
			return true;
		} //IsScanCanConnectToServer
		
	}  // Communication
}
