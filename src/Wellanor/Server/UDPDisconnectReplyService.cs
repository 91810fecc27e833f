/*
 * Tells the paired client that the server has disconnected by sending the DISCONNECTED type id and
 * the server guid, 20 bytes in all, to the address in ServerProperty.clientConf over a short-lived
 * socket, and only while the service is enabled.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Wellanor.Util;
using MsgPack;
using UnityEngine;

namespace Wellanor.Server
{
	public class UDPDisconnectReplyService : ServiceBase
	{
		void Start()
		{

		}

		public override void StartService()
		{
			isServiceEnabled = true;
		}
		
		public override void StopService()
		{
			isServiceEnabled = false;
		}

		public void Reply()
		{
			if (!isServiceEnabled) return;
			ServerLog.Info (ServerLog.TAG.Service, "UDPDisconnectReplyService REPLY> ");
			byte[] message = CreateReplyMessage();
			Send(message);
		}

		private byte[] CreateReplyMessage()
		{
			byte[] type = BitConverter.GetBytes((int)AppPacketType.DISCONNECTED);
			byte[] serverGuid = ServerProperty.serverGuid.ToByteArray();
			byte[] message = PacketUtil.Combine(new [] { type, serverGuid });
			return message;
		}
		
		private void Send(byte[] message)
		{
			UdpClient udp = new UdpClient();
			// clientConf must still hold the client's address here; ServerManager.Disconnect calls
			// Reply before Reset clears it.
			IPEndPoint end = new IPEndPoint(IPAddress.Parse(ServerProperty.clientConf.ip), ServerProperty.clientConf.port);
			udp.Send(message, message.Length, end);
			udp.Close();
		}
	}
}
