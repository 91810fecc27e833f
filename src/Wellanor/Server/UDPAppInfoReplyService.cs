/*
 * Answers a client's beacon by sending this app's packed AppInfo, tagged as APPINFO, to the ip and
 * port in the beacon over a one-off UDP socket, and only while StartService has enabled the
 * service.
 */
using Wellanor.Util;
using MsgPack;
using UnityEngine;
using System.Net.Sockets;
using System.Net;

namespace Wellanor.Server
{
	public class UDPAppInfoReplyService : ServiceBase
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
			isServiceEnabled =false;
		}
		
		/// <summary>
		/// Reply to the beacon
		/// </summary>
		public void Reply(BeaconInfo bi)
		{
			ServerLog.Info(ServerLog.TAG.Service, "UDPAppInfoReplyService APPINFO> "+bi.Dump());
			// The request is logged even when the service is disabled.
			if (!isServiceEnabled) return;
			byte[] message = CreateReplyMessage();
			Send(message, bi);
		}
		
		private byte[] CreateReplyMessage()
		{
			ObjectPacker packer = new ObjectPacker();
			byte[] appInfoRaw = packer.Pack(ServerProperty.appInfo);
			// appInfo is encoded with MessagePack, then joined with the APPINFO type id.
			byte[] message = PacketUtil.Combine((int)AppPacketType.APPINFO, new [] { appInfoRaw });
			return message;
		}
		
		private void Send(byte[] message, BeaconInfo bi)
		{
			UdpClient udp = new UdpClient();
			IPEndPoint end = new IPEndPoint(IPAddress.Parse(bi.ip), bi.port);
			udp.Send(message, message.Length, end);
			udp.Close();
		}
	}
}
