/*
 * Finds this machine's network address and runs a small TCP signalling channel between copies of
 * the app on one fixed port. NetworkIPAddress picks an address from active Ethernet interfaces and
 * caches it, falling back to a route query. ListenForChats binds to that address, and each
 * accepted connection is read asynchronously, raising CheckChat for every line that starts with
 * "CheckChat". SendChatCommand connects to another machine on the same port, sends its text and
 * closes. Each accept, receive, connect and send callback carries its socket and text in a TCPData
 * object, and Reset clears the cached address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace QuaviRex.Helpers
{
	class TCPHelper
	{
		/// <summary>
		/// Per-connection state: the 1024-byte Buffer is reused for every receive, and Data holds
		/// either the pending received text or the outgoing command.
		/// </summary>
		private class TCPData
		{
			public const int BufferSize = 1024;
			public Socket Handler = null;
			public byte[] Buffer = new byte[BufferSize];
			public StringBuilder Data = new StringBuilder();
		}

		const string TAG="TCPHelper";

		/// <summary>
		/// Both the listener and the sender use this port, so every copy of the app must agree on
		/// it.
		/// </summary>
		static int BasePortListenForChat=8871;
		static int PortListenForChat=BasePortListenForChat;

		public static string NetworkIPAddress
		{
			get
			{
				if(_NetworkIPAddress == null)
				{
					List<string> listIP_Primary = new List<string>();
					List<string> listIP_Secondary = new List<string>();
					List<string> listIP_Virtual = new List<string>();

					try
					{
						IPAddress localhost = new IPAddress(0x00000000);

						foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
						{
							// Only interfaces of the Ethernet type that are up are scanned, so
							// wireless adapters never contribute an address.
							if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
							{
								if (networkInterface.OperationalStatus == OperationalStatus.Up)
								{
									foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
									{
										if ((networkInterface.Description != null) && //Cheap code to return back actual network address...
											(networkInterface.Description.IndexOf("Virtual", StringComparison.InvariantCultureIgnoreCase) >= 0))
										{
											listIP_Virtual.Add(unicastIPAddressInformation.Address.ToString());
										}
										else
										{
											// An address whose mask is the all-zero address goes
											// to the secondary list instead of the primary one.
											if (unicastIPAddressInformation.IPv4Mask.Equals(localhost))
											{
												listIP_Secondary.Add(unicastIPAddressInformation.Address.ToString());
											}
											else
											{
												listIP_Primary.Add(unicastIPAddressInformation.Address.ToString());
											}
										}
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						Log.e(TAG, "NetworkIPAddress [get]", e);
					}

					// A list is chosen only if it holds exactly one address. For example, two
					// primary and one secondary address select the secondary one. Addresses
					// gathered before an exception still count.
					if (listIP_Primary.Count == 1)
					{
						_NetworkIPAddress = listIP_Primary[0];
					}
					else if (listIP_Secondary.Count == 1)
					{
						_NetworkIPAddress = listIP_Secondary[0];
					}
					else if (listIP_Virtual.Count == 1)
					{
						_NetworkIPAddress = listIP_Virtual[0];
					}
					else
					{
						// If the query also fails, the cache stays null and the next read scans
						// again.
						_NetworkIPAddress = NetworkIPAddressQuery;
					}
				}

				return _NetworkIPAddress;
			}
		}

		static string _NetworkIPAddress=null;

		/// <summary>
		/// The outside address whose route NetworkIPAddressQuery asks for (no datagram is sent).
		/// </summary>
		public static string QueryRemoteAddress { get; set; } = "8.8.8.8";

		/// <summary>
		/// Returns back the localhost's IP address as determine by querying a remote IP address for the local endpoint.
		/// </summary>

		public static string NetworkIPAddressQuery
		{
			get
			{
				string sRet=null;

				try
				{
					using(Socket socket=new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
					{
						// Connecting a datagram socket only makes the OS pick the local endpoint
						// for that route.
						socket.Connect(QueryRemoteAddress, 65530);
						IPEndPoint endPoint=socket.LocalEndPoint as IPEndPoint;
						sRet=endPoint.Address.ToString();
					}
				}
				catch(Exception e)
				{
					Log.e(TAG, "NetworkIPAddressQuery [get]", e);
				}

				return(sRet);
			}
		}

		public static void Reset()
		{
			_NetworkIPAddress=null;
		}

		static bool CancelListenForChats=false;

		public static event EventHandler CheckChat=null;



		public static void ListenForChats()
		{
			Socket listener=null;

			try
			{
				// A null address makes Parse throw, which is logged below, so no listener starts.
				IPAddress ipAddress=IPAddress.Parse(NetworkIPAddress);
				IPEndPoint localEndPoint=new IPEndPoint(ipAddress, PortListenForChat);
				listener=new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				listener.Bind(localEndPoint);
				listener.Listen(100);
				
				// Each accepted connection arms the next accept (ChatAcceptCallback), so the
				// caller's thread is not held.
				listener.BeginAccept(new AsyncCallback(ChatAcceptCallback), listener);
			}
			catch(Exception e)
			{
				Log.e(TAG, "ListenForChats()", e);
				if(listener != null)
				{
					listener.Close();
				}
			}
		}
		
		/// <summary>
		/// Sends the command to the copy of the app listening at sIPAddress.
		/// </summary>
		public static void SendChatCommand(string sIPAddress, string sCommand)
		{
			// Parse runs outside the try, so a malformed address throws to the caller; the
			// endpoint is the remote peer's listening port.
			IPAddress ipAddress=IPAddress.Parse(sIPAddress);
			IPEndPoint localEndPoint=new IPEndPoint(ipAddress, PortListenForChat);
			Socket sender=null;

			try
			{
				sender=new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				TCPData tcpData = new TCPData();
				tcpData.Handler = sender;
				// No newline is added, so the receiver handles the command when this side closes.
				tcpData.Data.Append(sCommand);

				sender.BeginConnect(localEndPoint, new AsyncCallback(ChatConnectCallback), tcpData);
			}
			catch(Exception e)
			{
				Log.e(TAG, "SendChatCommand()", e);
			}
		}

		static void ChatAcceptCallback(IAsyncResult ar)
		{
			Socket listener=(Socket) ar.AsyncState;
			// The next accept is armed only while CancelListenForChats is false, and always after
			// EndAccept.
			Socket handler=listener.EndAccept(ar);
			if(!CancelListenForChats)
				listener.BeginAccept(new AsyncCallback(ChatAcceptCallback), listener);

			TCPData tcpData=new TCPData();
			tcpData.Handler=handler;

			handler.BeginReceive(tcpData.Buffer, 0, TCPData.BufferSize, SocketFlags.None, new AsyncCallback(ChatReceiveCallback), tcpData);
		}

		const string COMMAND_CHECK_CHAT="CheckChat";

		static void ChatReceiveCallback(IAsyncResult ar)
		{
			TCPData tcpData=(TCPData) ar.AsyncState;
			Socket handler=tcpData.Handler;

			// Zero bytes means the peer closed, so the pending start of a line is processed last.
			int iLen=handler.EndReceive(ar);

			if (iLen > 0)
			{
				tcpData.Data.Append(Encoding.UTF8.GetString(tcpData.Buffer, 0, iLen));

				bool bComplete = (tcpData.Data[tcpData.Data.Length - 1] == '\n');

				// For example, "CheckChat\nChe" splits into "CheckChat" and "Che": the first is
				// processed now and "Che" stays pending.
				string[] aMessage=tcpData.Data.ToString().Split('\n');
				int iLast = aMessage.Length - 1;
				for (int i = 0; i < iLast; i++)
				{
					ProcessChatRead(aMessage[i]);
				}

				if (!bComplete)
				{
					//Only the start of a pending line is needed to recognise a command
					string sPending = aMessage[iLast];
					// COMMAND_CHECK_CHAT is nine characters, so a long pending line is cut to its
					// first nine, which is enough for the prefix test and keeps Data from growing.
					if (sPending.Length > COMMAND_CHECK_CHAT.Length)
					{
						sPending = sPending.Substring(0, COMMAND_CHECK_CHAT.Length);
					}
					tcpData.Data.Clear();
					tcpData.Data.Append(sPending);

					//Keep recieving
					handler.BeginReceive(tcpData.Buffer, 0, TCPData.BufferSize, SocketFlags.None, new AsyncCallback(ChatReceiveCallback), tcpData);
					return;
				}

				// When the text ends in '\n', the last element is empty and matches nothing. The
				// connection then closes, so later data on it is not read.
				ProcessChatRead(aMessage[iLast]);
			}
			else
			{
				// A zero-byte read means the peer closed, so the pending start of a line is
				// handled last.
				ProcessChatRead(tcpData.Data.ToString());
			}

			handler.Close();
		}

		static void ProcessChatRead(string sMessage)
		{
			// The event is raised on the thread running the receive callback, so handlers that
			// touch the UI must marshal to it.
			if ((sMessage.StartsWith(COMMAND_CHECK_CHAT)) && (CheckChat != null))
			{
				CheckChat(null, new EventArgs());
			}
		}

		static void ChatConnectCallback(IAsyncResult ar)
		{
			TCPData tcpData=(TCPData) ar.AsyncState;
			Socket handler=tcpData.Handler;

			try
			{
				// If the connect fails, the socket is closed and nothing is sent.
				handler.EndConnect(ar);
			}
			catch(Exception e)
			{
				Log.e(TAG, "ChatConnectCallback()", e);
				handler.Close();
				return;
			}

			byte[] byteData = Encoding.UTF8.GetBytes(tcpData.Data.ToString());

			handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(ChatSendCallback), tcpData);
		}

		static void ChatSendCallback(IAsyncResult ar)
		{
			TCPData tcpData=(TCPData) ar.AsyncState;
			Socket handler=tcpData.Handler;

			int bytesSent = handler.EndSend(ar);

			// The shutdown gives the receiver its zero-byte read, which is when a command without
			// a newline gets processed.
			handler.Shutdown(SocketShutdown.Both);
			handler.Close();
		}
	}
}
