/*
 * Answers client keep-alives over a UDP socket that StartService connects to the paired client's
 * address from ServerProperty.clientConf. Reply sends ALIVE or INACTIVE, chosen by its argument,
 * followed by the server guid, and only while the service is enabled.
 */
using System.Net;
using System.Net.Sockets;
using Wellanor.Util;
using MsgPack;

namespace Wellanor.Server
{
	public class UDPKeepAliveReplyService : ServiceBase
	{
		private UdpClient mClient;
		
		void Start()
		{
			
		}

		public override void StartService()
		{
			isServiceEnabled = true;
			mClient = new UdpClient();
			IPEndPoint dest = new IPEndPoint(IPAddress.Parse(ServerProperty.clientConf.ip), ServerProperty.clientConf.port);
			mClient.Connect(dest);
		}

		public override void StopService()
		{
			isServiceEnabled = false;
			// If StopService runs before StartService, mClient is null and Close throws; the catch
			// swallows it and the field is still cleared.
			try
			{
				mClient.Close();
			}
			catch{}
			finally
			{
				mClient = null;
			}
		}

		public void Reply(bool isActive)
		{
			ServerLog.Info(ServerLog.TAG.Service, "UDPKeepAliveReplyService KEEP ALIVE REPLY> " + isActive);
			if (!isServiceEnabled) return;
			byte[] message = CreateReplyMessage(isActive);
			Send(message);
		}
		
		private byte[] CreateReplyMessage(bool isActive)
		{
			byte[] serverGuid = ServerProperty.serverGuid.ToByteArray();
			byte[] message = PacketUtil.Combine(isActive ? (int)AppPacketType.ALIVE : (int)AppPacketType.INACTIVE, new [] { serverGuid });
			return message;
		}
		
		private void Send(byte[] message)
		{
			if (mClient != null)
			{
				// The send is asynchronous with no callback, and nothing is sent once StopService
				// has cleared the client.
				mClient.BeginSend(message, message.Length, null, null);
			}
		}
	}
}
