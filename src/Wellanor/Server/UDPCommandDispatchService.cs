/*
 * Sends server commands to the paired client over a UDP socket that StartService connects to the
 * ip and port in ServerProperty.clientConf, so the client must be known before the service starts.
 * Each datagram holds a command header followed by each argument packed with MessagePack, and at
 * most one goes out per Unity frame.
 */
using UnityEngine;

using System;
using System.Text;
using System.Net.Sockets;

using Wellanor.Util;
using MsgPack;

namespace Wellanor.Server
{
	public class UDPCommandDispatchService : ServiceBase
	{
		private int lastDispachedFrame;
		
		private UdpClient mClient;
		
		void Start()
		{
			
			
		}

		public override void StartService()
		{
			isServiceEnabled = true;
			mClient = new UdpClient();
			System.Net.IPEndPoint dest = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ServerProperty.clientConf.ip), ServerProperty.clientConf.port);
			mClient.Connect(dest);
		}

		public override void StopService()
		{
			isServiceEnabled = false;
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

		public bool Dispatch(ServerCommandType type, params object[] args)
		{
			if (!isServiceEnabled) return false;
			// A second dispatch in the same frame returns false and sends nothing.
			if (lastDispachedFrame == Time.frameCount) return false;
			lastDispachedFrame = Time.frameCount;

			byte[] message = CreateReplyMessage(type, args);
			Send(message);
			
			ServerLog.Info(ServerLog.TAG.Service, "UDPCommandDispatchService SEND COMMAND> " + type);
			return true;
		}
		
		private byte[] CreateReplyMessage(ServerCommandType type, params object[]args)
		{
			ObjectPacker packer = new ObjectPacker();
			// The header is 24 bytes: the 4-byte COMMAND type, the 4-byte command type and the
			// 16-byte server guid. VIBRATE with no arguments is just these 24 bytes, while
			// PLAY_SOUND appends the packed sound id.
			byte[] message = PacketUtil.Combine(
				new [] {
					BitConverter.GetBytes((int)AppPacketType.COMMAND),
					BitConverter.GetBytes((int)type),
					ServerProperty.serverGuid.ToByteArray()
				});

			if (args.Length > 0)
			{
				foreach(object arg in args)
				{
					message = PacketUtil.Combine(new [] { message, packer.Pack(arg) });
				}
			}

			return message;
		}
		
		private void Send(byte[] message)
		{
			if (mClient != null) {
				// BeginSend is asynchronous and has no callback, so send errors are not seen here.
				mClient.BeginSend(message, message.Length, null, null);
			}
		}
	}
}
