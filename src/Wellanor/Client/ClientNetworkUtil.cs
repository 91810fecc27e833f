/*
 * Fills ClientProperty.networkConf with the local IPv4 address and a free UDP port for the
 * receiver to bind. Init picks the address first, preferring the native Wi-Fi address when Wi-Fi
 * is on, and then searches for a port. getIpAddress lets callers refresh the cached address later.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using Wellanor.Util;

namespace Wellanor.Client
{
	public class ClientNetworkUtil
	{

		public static void Init()
		{
			// SHOULD BE CALLED  FIRST!!! for Initializing ClientProperty.networkConf
			SetupNetworkForAndroid();

			SetupPort();
		}

		public static string getIpAddress()
		{
			// The native Wi-Fi address replaces the cached one only when it is non-empty.
			// Otherwise the address chosen at Init is returned.
			string IPAddress = Native.GetWifiIpAddress();
			// update if ipaddress changed.
			if (!string.IsNullOrEmpty(IPAddress) && !IPAddress.Equals(ClientProperty.networkConf.ip))
			{
				Debug.Log("Wifi IP found from native plug-in : " + IPAddress);
				ClientProperty.networkConf.ip = IPAddress;
			}
			return ClientProperty.networkConf.ip;
		}

		private static void SetupPort()
		{
			bool find = false;
			// Tries random ports until a UdpClient can bind one, skipping the server's broadcast
			// port. A port already in use throws a SocketException, which is logged before the
			// next try.
			while (!find)
			{
				// get valid unique port # between 49200 ~ 65000
				int port = Random.Range(49200, 65000);

				// skip if port is overlapped
				if (port == ClientProperty.broadcastPost) continue;

				try
				{
					UdpClient u = new UdpClient(port);
					ClientProperty.networkConf.port = port;

					find = true;
					Debug.Log("CLI Usable port is " + port);
					// The probe socket is closed so that ClientReceiver.StartReceiver can bind the
					// same port. Another process could still take it in between.
					u.Close();
					break;
				}
				catch (System.Net.Sockets.SocketException e)
				{
					Debug.Log(e.Message);
				}
			}
		}

		private static void SetupNetworkForEditor()
		{
			string hostName = System.Net.Dns.GetHostName();
			IPAddress[] arrAddr = System.Net.Dns.GetHostAddresses(hostName);
			foreach (IPAddress add in arrAddr)
			{
				Debug.Log("IP=" + add + " " + add.AddressFamily.ToString());
			}

			foreach (IPAddress add in arrAddr)
			{
				Debug.Log(add.ToString());
				string ipAddr = add.ToString();

				if (add.AddressFamily == AddressFamily.InterNetwork)
				{
					ClientProperty.networkConf.ip = ipAddr;
					break;
				}
			}
		}

		private static void SetupNetworkForAndroid()
		{
			// Get Valid Android WLAN Network
			string hostName = System.Net.Dns.GetHostName();
			IPAddress[] arrAddr = System.Net.Dns.GetHostAddresses(hostName);
			foreach (IPAddress add in arrAddr)
			{
				Debug.Log("IP=" + add + " " + add.AddressFamily.ToString());
			}

			// get device ip as default
			foreach (IPAddress add in arrAddr)
			{
				Debug.Log(add.ToString());
				string ipAddr = add.ToString();

				// The first IPv4 address of the host becomes the default, used when Wi-Fi is off
				// or reports no address.
				if (add.AddressFamily == AddressFamily.InterNetwork)
				{
					ClientProperty.networkConf.ip = ipAddr;
					break;
				}
			}

			// check wifi status
			if (Native.IsWifiEnable())
			{
				string IPAddress = Native.GetWifiIpAddress();
				Debug.Log("CLI Mng Android Wi-Fi Network searching...  N=" + IPAddress);

				if (!string.IsNullOrEmpty(IPAddress))
				{    
					// On Wi-Fi the native address wins. The SSID is only recorded inside this
					// branch.
					ClientProperty.networkConf.ip = IPAddress;
				}
				else
				{
					// give up to get wifi ip address on this network
					foreach (IPAddress add in arrAddr)
					{
						string ipAddr = add.ToString();
						if (add.AddressFamily == AddressFamily.InterNetwork)
						{
							ClientProperty.networkConf.ip = ipAddr;
							break;
						}
					}
				}

				// set wifi name
				ClientProperty.wifiSSID = Native.GetWifiSSID();
			}       
		}

		private static void SetupNetworkForIOS()
		{
			ClientProperty.networkConf.ip = Network.player.ipAddress;

			// check wifi status
			if (Native.IsWifiEnable())
			{
				string IPAddress = Native.GetWifiIpAddress();
				Debug.Log("CLI Mng iOS Wi-Fi Network searching...  N=" + IPAddress);

				if (!string.IsNullOrEmpty(IPAddress))
				{    
					ClientProperty.networkConf.ip = IPAddress;
				}
			}

			// set wifi name
			ClientProperty.wifiSSID = Native.GetWifiSSID();
		}
	}
}
