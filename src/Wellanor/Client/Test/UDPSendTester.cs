/*
 * Test component that sends the string "T" over UDP to port 55555 on one of this device's own
 * addresses every intervalSec seconds. Start picks the address, initialises a UDPSender and starts
 * the Send coroutine, which loops while the component runs.
 */
using UnityEngine;

using System;
using System.Net;
using System.Net.Sockets;

using Wellanor;
using Wellanor.Util;


namespace Wellanor.Client.Test
{
	public class UDPSendTester : Wellanor.Util.Singleton<UDPSendTester>
	{
		private UDPSender mSender;		
		
		[SerializeField] private float intervalSec = 1;
		
		protected override void Init()
		{
		}
		
		// Use this for initialization
		void Start()
		{
			string hostName = Dns.GetHostName();
			IPAddress[] deviceIPs = Dns.GetHostAddresses(hostName);
			
			string wifiIpAddr = Native.GetWifiIpAddress();
			// Defaults to the first address DNS lists for this host. It is replaced only when the
			// Wi-Fi address string exactly matches one of the listed addresses.
			string ipAddr     = deviceIPs[0].ToString();
			
			Debug.Log("[TEST] Wi-Fi Network searching...  N=" + wifiIpAddr);
			
			if(string.IsNullOrEmpty(wifiIpAddr) == false)
			{
				foreach(IPAddress ip in deviceIPs)
				{
					Debug.Log("[TEST] Wi-Fi Network compare...  N=" + wifiIpAddr + "  U=" + ip.ToString());
					
					if(ip.ToString().Equals(wifiIpAddr) == true)
					{
						ipAddr = wifiIpAddr;
						Debug.Log("[TEST] Wi-Fi Network is found : " + ipAddr);
						break;		
					}
				}
			}
			
			// Initialize Sender
			mSender = new UDPSender();
			mSender.Init(ipAddr, 55555);
			
			// The coroutine is started by name, so renaming Send breaks this call without a
			// compile error.
			StartCoroutine("Send");
		}
		
		private System.Collections.IEnumerator Send()
		{
			while(true)
			{
				mSender.SendString("T");
				
				yield return new WaitForSeconds(intervalSec);
			}
		}
	}
}
