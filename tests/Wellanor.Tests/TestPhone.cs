using System;
using System.Net;
using System.Net.Sockets;
using MsgPack;
using UnityEngine;
using Wellanor.Server;
using Wellanor.Util;
using Xunit;

namespace Wellanor.Tests
{
	/// <summary>
	/// A phone on 127.0.0.1 that builds its packets from the core's types as the phone app does.
	/// </summary>
	public sealed class TestPhone : IDisposable
	{
		/// <summary>
		/// Port 0 lets the OS pick a free port; the beacon advertises that port so the game's
		/// replies reach this socket.
		/// </summary>
		public readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		public readonly Guid clientGuid = Guid.NewGuid();
		public readonly BeaconInfo beacon;
		public Guid serverGuid;

		public TestPhone()
		{
			beacon = new BeaconInfo("Wellanor", "127.0.0.1", ((IPEndPoint)udp.Client.LocalEndPoint).Port, "TestPhone");
			// The 200 ms timeout makes a blocking receive throw, so Receive can recheck its
			// deadline instead of waiting forever.
			udp.Client.ReceiveTimeout = 200;
		}

		public static byte[] Pack(object o) { return new ObjectPacker().Pack(o); }

		public void SendBeacon()
		{
			byte[] message = PacketUtil.Combine((int)ClientPacketType.BEACON, Pack(beacon));
			udp.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, ServerProperty.broadcastPort));
		}

		public void Send(ClientPacketType type, params byte[][] parts)
		{
			byte[] message = PacketUtil.Combine((int)type, parts);
			udp.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, ServerProperty.appInfo.port));
		}

		public void SendData(SensorInfo info) { Send(ClientPacketType.DATA, clientGuid.ToByteArray(), Pack(info)); }

		/// <summary>The next packet of the type, its type stripped; null when none comes in time.</summary>
		public byte[] Receive(int type, double seconds = 3)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				try
				{
					IPEndPoint from = null;
					byte[] received = udp.Receive(ref from);
					// The first 4 bytes hold the packet type; packets of any other type are read
					// and dropped.
					if (BitConverter.ToInt32(received, 0) == type) return PacketUtil.SubArray(received, 4, received.Length - 4);
				}
				catch (SocketException) { }
			}
			return null;
		}

		/// <summary>Beacon, then pairing requests every 200 ms until the game answers, as the phone retries.</summary>
		public byte[] Pair()
		{
			SendBeacon();
			Assert.NotNull(Receive((int)AppPacketType.APPINFO));
			// 15 tries of 0.2 s each give the game about 3 s to answer.
			for (int i = 0; i < 15; i++)
			{
				Send(ClientPacketType.WAIT_FOR_AUTH, clientGuid.ToByteArray(), Pack(beacon));
				byte[] reply = Receive((int)Wellanor.Client.ServerPacketType.WAIT_FOR_AUTH, 0.2);
				if (reply != null)
				{
					// The server's Guid sits in bytes 16 to 31 of the reply.
					serverGuid = new Guid(PacketUtil.SubArray(reply, 16, 16));
					return reply;
				}
			}
			return null;
		}

		/// <summary>
		/// This is static, so frameCount rises across every phone in the process.
		/// </summary>
		public static int frames;

		public static SensorInfo Sensor(int width, int height, ScreenOrientation orientation, params Touch[] touches)
		{
			return new SensorInfo {
				priority = PacketPriority.NORMAL, displayWidth = width, displayHeight = height, orientation = orientation,
				frameCount = ++frames, deltaTime = 0.01f, ticks = 42, acceleration = new Vector3(0.1f, -0.9f, 0.2f),
				compass = new Compass(), gyro = new Gyro(), touchCount = touches.Length, touches = touches
			};
		}

		/// <summary>Pairs, then streams data until the game counts the phone as connected and has raised its event.</summary>
		public void Connect()
		{
			Assert.NotNull(Pair());
			// Each check sends one data packet, so data keeps flowing until IsConnected is true.
			Host.Connect(ServerManager.Instance, () => { },
				() => { SendData(Sensor(1280, 720, ScreenOrientation.Landscape)); return ServerManager.Instance.IsConnected; });
		}

		/// <summary>Asks to disconnect; the game answers and goes back to answering beacons.</summary>
		public void Disconnect()
		{
			Send(ClientPacketType.DISCONNECT, clientGuid.ToByteArray());
			byte[] reply = Receive((int)AppPacketType.DISCONNECTED);
			Assert.NotNull(reply);
			Assert.Equal(serverGuid, new Guid(reply));
			Host.WaitUntil(() => ServerManager.Instance.GetCurrentStateName() == "AppInfo" && !ServerManager.Instance.IsConnected);
		}

		public void Dispose() { udp.Close(); }
	}
}
