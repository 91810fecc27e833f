/*
 * Sends UTF-8 strings or raw bytes as UDP datagrams to one endpoint set by Init, and can broadcast
 * a datagram on a port with a short-lived socket. Init must run before SendString or SendBytes,
 * since it creates the client and the endpoint.
 */
using UnityEngine;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

using System.IO.Compression;

using Wellanor;
using Wellanor.Util;

namespace Wellanor
{
	public class UDPSender
	{
		private UdpClient mClient;
		private IPEndPoint mRemoteEndPoint;
		
		private int mPort = 11112;
		private string mIp = "localhost";
		
		public static IPAddress broadcastAddress = IPAddress.Broadcast;
		
		
		public UDPSender()
		{
		}
		
		public UDPSender Init(string destIp, int destPort)
		{
			mIp = destIp;
			mPort = destPort;
			// IPAddress.Parse accepts only a numeric address, so a host name such as the default
			// "localhost" throws here.
			mRemoteEndPoint = new IPEndPoint(IPAddress.Parse(mIp), mPort);
			mClient = new UdpClient();
			
			// Returns this so that creation and Init can be chained.
			return this;
		}
		
		public void Close()
		{
			if(mClient != null) mClient.Close();
		}
		
		public void SendString(string message)
		{
			if(message == null || message.Length == 0) return;
			
			try
			{
				// Convert Message to byte[]
				byte[] data = Encoding.UTF8.GetBytes(message);
				
				// Send
				mClient.Send(data, data.Length, mRemoteEndPoint);
			}
			catch(Exception e)
			{
				// Any send error, including a call made before Init, is discarded, so the caller
				// gets no sign that the datagram was lost.
				e.ToString();
			}
		}
		
		public void SendBytes(byte[] message)
		{
			if(message == null || message.Length == 0) return;
			
			try
			{
				// Send
				mClient.Send(message, message.Length, mRemoteEndPoint);
			}
			catch(Exception e)
			{
				e.ToString();
			}
		}
		
		/// <summary>
		/// Opens a fresh socket for each call and closes it in finally even if Send throws; the
		/// exception still reaches the caller.
		/// </summary>
		public static void BroadCast(byte[] message, int port)
		{
			Debug.Log("BROADCAST> " + message);
			
			// Alloc Sockets
			UdpClient client = new UdpClient();
			IPEndPoint endPoint = new IPEndPoint(broadcastAddress, port);
			
			try
			{
				// Send
				client.Send(message, message.Length, endPoint);
			}
			finally
			{
				// Close
				client.Close();
			}
		}
		
		void OnDisable()
		{
			if(mClient != null) mClient.Close();
		}
	}

}
