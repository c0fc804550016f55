using System.Net.Sockets;

namespace BC_DeviceSocket
{
	/// <summary>
	/// One value is passed per notification; each error value names the step that failed, and
	/// OtherError covers the rest.
	/// </summary>
	public enum NotifyEvents {
		Connected,			//when we successfully connect to a server
		DataSent,			//when we successfully send data to a server
		DataReceived,		//when we successfully receive data from a server
		Disconnected,		//when we successfully disconnect from a server
		ConnectError,		//when there's an error connecting to a server
		SendError,			//when there's an error sending data to a server
		ReceiveError,		//when there's an error receiving data from a server
		DisconnectError,	//when there's an error disconnecting from a server
		OtherError			//any other error
	}
}
