/*
 * Sends and receives short UDP multicast text messages over IPv4. UdpSend does all its work in its
 * constructor. On each pass it opens a socket, joins the group and sets the TTL, asks send_all to
 * bind the socket to the next usable network interface, then connects to the group and port and
 * sends the data rep times. UdpRecv binds a socket to the port on all addresses and joins the
 * group. It is then polled with read, which does not block and returns null when no datagram
 * waits; ip gives the sender of the last datagram read.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using FenneRo;

namespace classmon.Mon
{
	#region udpsend
	public class UdpSend
	{
		/// <summary>
		/// When set, interfaces are chosen by having a unicast address and a name starting with
		/// "en" instead of by their multicast state.
		/// </summary>
		public static bool ios_hack;
		NetworkInterface[] nics;

		public UdpSend (string mcastGroup, string port, string ttl, string rep, string data)
		{
			nics = NetworkInterface.GetAllNetworkInterfaces ();
			Socket oSocket = null;

			try {
				Console.WriteLine ("MCAST Send on Group: {0} Port: {1} TTL: {2}", mcastGroup, port, ttl);

				IPAddress ip = IPAddress.Parse (mcastGroup);
				bool last = false;

				// At most ten passes, one per usable interface. Once send_all finds no interface
				// for the pass number, that pass still sends on the default multicast interface
				// and the loop ends. With two usable interfaces, passes 0 and 1 send on each of
				// them and pass 2 sends on the default, giving three times rep datagrams.
				for (int nic = 0; nic < 10; nic++) {
					oSocket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

					MulticastOption mcastOption = new MulticastOption (ip);
					oSocket.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);
					// ttl, port and rep are parsed as decimal text; a malformed value throws and
					// is caught below, which ends all passes.
					oSocket.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, int.Parse (ttl));

					if (!send_all (oSocket, nic))
						last = true;
					IPEndPoint iep = new IPEndPoint (IPAddress.Parse (mcastGroup), int.Parse (port));

					Console.WriteLine ("Connecting...");

					// Connecting a UDP socket only fixes the default destination, so Send needs no
					// address.
					oSocket.Connect (iep);

					for (int i = 0; i < int.Parse (rep); i++) {
						var buffer = data.tobyte ();
						Console.WriteLine ("Sending {0}", data);
						oSocket.Send (buffer, buffer.Length, SocketFlags.None);
					}

					Console.WriteLine ("Closing Connection...");

					oSocket.Close ();
					if (last)
						break;
				}

			} catch (Exception oException) {
				Console.Error.WriteLine (oException.Message);
				// The socket of the pass that threw is closed too.
				if (oSocket != null)
					oSocket.Close ();
			}
		}

		/// <summary>
		/// Counts the interfaces that pass the filters and, at the n-th one (counting from 0),
		/// makes it the socket's outgoing multicast interface. Returns false when fewer than n+1
		/// interfaces qualify, leaving that option unset.
		/// </summary>
		public bool send_all (Socket my_sock, int n)
		{
			int i;
			int count = 0;
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces ();

			for (i = 0; i < nics.Length; i++) {
				NetworkInterface nic = nics [i];

				if (ios_hack) {
					if (nic.GetIPProperties ().UnicastAddresses.Count == 0)
						continue;
					if (!nic.Name.StartsWith ("en"))
						continue;
				} else {
					if (!nic.GetIPProperties ().MulticastAddresses.Any ())
						continue; // most of VPN adapters will be skipped
					if (!nic.SupportsMulticast)
						continue; // multicast is meaningless for this type of connection
					if (OperationalStatus.Up != nic.OperationalStatus)
						continue; // this adapter is off or not connected
				}

				IPv4InterfaceProperties p4 = nic.GetIPProperties ().GetIPv4Properties ();
				if (null == p4)
					continue; // IPv4 is not configured on this adapter

				if (count == n) {
					// The option takes the IPv4 interface index in network byte order.
					my_sock.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder (p4.Index));
					return true;
				}
				count++;
			} // for
			return false;
		} // send_all


		/// <summary>
		/// Logs each interface with its multicast and unicast addresses, numbered in list order.
		/// </summary>
		void debug_log_nics (NetworkInterface[] nics)
		{
			int n = 0;
			foreach (NetworkInterface f in nics) {
				IPInterfaceProperties p = f.GetIPProperties ();
				string multi = String.Empty;
				foreach (MulticastIPAddressInformation addr in p.MulticastAddresses) {


					multi += " " + addr.Address;
				}
				string uni = String.Empty;

				foreach (UnicastIPAddressInformation addr in p.UnicastAddresses) {
					uni += " " + addr.Address;
				}
				Console.WriteLine ("NIC {0} [{1}] m=[{2}] u=[{3}]", n, f.Name, multi, uni);
				n++;
			}
		}
	}

	#endregion udpsend
	#region udprecv
	public class UdpRecv
	{
		Socket s;
		EndPoint ep;
		string myip = String.Empty;

		public UdpRecv (string mcastGroup, string port)
		{
			s = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try {
				// Binding to IPAddress.Any on the port lets the socket receive group datagrams on
				// any interface once membership is added.
				IPEndPoint iep = new IPEndPoint (IPAddress.Any, int.Parse (port));
				s.Bind (iep);
			} catch {
				// e.g. the port is bound by another program: the socket is not kept.
				s.Close ();
				throw;
			}

			IPAddress ip = IPAddress.Parse (mcastGroup);
			try {
				s.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption (ip, IPAddress.Any));
			} catch (Exception e) {
				clib.imsg ("Failed to set multicase membership {0}", e.Message);
			}
		}

		public void close ()
		{
			s.Close ();
		}

		/// <summary>
		/// Polls once without blocking: with no datagram waiting, ReceiveFrom throws and null is
		/// returned. Otherwise the sender address is kept for ip and the text is returned.
		/// </summary>
		public string read ()
		{
			if (ep == null)
				ep = new IPEndPoint (IPAddress.Any, 0);

			byte[] buffer = new byte[1000];
			s.Blocking = false;
			try {
				s.ReceiveFrom (buffer, ref ep);
				myip = ep.ToString ();
				int n0 = myip.IndexOf (":");
				myip = myip.Substring (0, n0);
				// The whole 1000-byte buffer is decoded; because the fresh buffer is zero-filled,
				// the text is then cut at the first NUL after the received bytes.
				string receivedData = Encoding.ASCII.GetString (buffer, 0, buffer.Length);

				int n = receivedData.IndexOf ('\0');
				if (n > 0)
					receivedData = receivedData.Substring (0, n);
				return receivedData.Trim ();
			} catch (SocketException) {
				return null;
			}
		}

		public string ip ()
		{
			return myip;
		}

	}
	#endregion udprecv
}
