/*
 * Tests of the game-side SDK through Host.Server, the same ServerManager the phone app tests use.
 * A TestPhone sends beacons, icon requests, pairing, data and keep-alive packets the way a phone
 * does, and receives the game's replies by packet type. A Receive call given a timeout returns
 * null when no reply of that type arrives. The phone is used inside a using block, and a connected
 * phone disconnects before its block ends, so each test hands the next one a game back in its
 * beacon-answering state.
 */
using System;
using System.IO;
using MsgPack;
using UnityEngine;
using Wellanor.Server;
using Wellanor.Util;
using Xunit;

namespace Wellanor.Tests
{
	/// <summary>
	/// The game side SDK, joined as the game example joins it, fed packets as a phone sends them.
	/// </summary>
	public class ServerTests
	{
		private readonly ServerManager mManager = Host.Server;

		[Fact]
		public void BeaconGetsAppInfo()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.SendBeacon();
				// The game answers a beacon with its app info, giving the name TestGame, the
				// loopback address and the port from ServerProperty.
				AppInfo info = new ObjectPacker().Unpack<AppInfo>(phone.Receive((int)AppPacketType.APPINFO));
				Assert.Equal("TestGame", info.appName);
				Assert.Equal("127.0.0.1", info.ip);
				Assert.Equal(ServerProperty.appInfo.port, info.port);
			}
		}

		[Fact]
		public void IconChunksRebuildTheIconWithItsHash()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.SendBeacon();
				Assert.NotNull(phone.Receive((int)AppPacketType.APPINFO));
				// The icon reply gives the texture size, the chunk count and the hash of the whole
				// icon.
				phone.Send(ClientPacketType.REQ_ICON, TestPhone.Pack(phone.beacon));
				IconInfo icon = new ObjectPacker().Unpack<IconInfo>(phone.Receive((int)AppPacketType.REP_ICON));
				Assert.Equal(128, (int)icon.textureSize.x);

				byte[] merged = new byte[0];
				for (int i = 0; i < icon.chunkCount; i++)
				{
					phone.Send(ClientPacketType.REQ_ICON_CHUNK, phone.beacon.temporaryGuid.ToByteArray(), BitConverter.GetBytes(i));
					byte[] chunk = phone.Receive((int)AppPacketType.ICONCHUNK);
					// The test reads each chunk's index at byte 16, its data length at byte 20 and
					// its data from byte 24. It joins the data in order and checks the result
					// against the MD5 hash and the bytes of Icon.png.
					Assert.Equal(i, BitConverter.ToInt32(chunk, 16));
					merged = PacketUtil.Combine(merged, PacketUtil.SubArray(chunk, 24, BitConverter.ToInt32(chunk, 20)));
				}
				Assert.Equal(icon.hash, HashUtil.MD5.GetHash(merged));
				Assert.Equal(File.ReadAllBytes(Path.Combine(Resources.root, "Wellanor/Icon.png")), merged);

				// a chunk out of range is not answered
				phone.Send(ClientPacketType.REQ_ICON_CHUNK, phone.beacon.temporaryGuid.ToByteArray(), BitConverter.GetBytes(icon.chunkCount));
				Assert.Null(phone.Receive((int)AppPacketType.ICONCHUNK, 0.5));
			}
		}

		[Fact]
		public void PairingAnswersBothGuids()
		{
			using (TestPhone phone = new TestPhone())
			{
				byte[] reply = phone.Pair();
				Assert.NotNull(reply);
				// The pairing reply starts with the phone's own GUID. The game's GUID must not be
				// empty and must match the one stored under SERVER_GUID.
				Assert.Equal(phone.clientGuid, new Guid(PacketUtil.SubArray(reply, 0, 16)));
				Assert.Equal(ServerProperty.serverGuid, phone.serverGuid);
				Assert.NotEqual(Guid.Empty, phone.serverGuid);
				Assert.Equal(PlayerPrefs.GetString("SERVER_GUID"), phone.serverGuid.ToString());
			}
		}

		[Fact]
		public void DataReachesInputScreenAndTime()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				// touches are scaled from the phone's screen to the base resolution, which follows the screen
				AssertTouch(phone, 1280, 720, ScreenOrientation.Landscape, new Vector2(640, 360), new Vector2(640, 360));
				AssertTouch(phone, 960, 640, ScreenOrientation.Landscape, new Vector2(480, 320), new Vector2(640, 427));
				AssertTouch(phone, 768, 1024, ScreenOrientation.Portrait, new Vector2(384, 512), new Vector2(480, 640));
				// the lifted finger ends its touch, and the frames after that have none
				Host.WaitUntil(() => { phone.SendData(TestPhone.Sensor(768, 1024, ScreenOrientation.Portrait)); return Wellanor.Input.touches.Length == 0; });
				// The acceleration, ticks and delta time are checked against the last sensor
				// packet sent, which carried no touch.
				Assert.Equal(new Vector3(0.1f, -0.9f, 0.2f), Wellanor.Input.acceleration);
				Assert.Equal(ScreenOrientation.Portrait, Wellanor.Screen.orientation);
				Assert.Equal(42, Wellanor.Time.ticks);
				Assert.Equal(0.01f, Wellanor.Time.deltaTime);
				phone.Disconnect();
			}
		}

		/// <summary>
		/// Sends the packet again until the game shows it, because one send alone may not have been
		/// processed yet. rawTouches must keep the phone's position, while touches carries the
		/// scaled one.
		/// </summary>
		private static void AssertTouch(TestPhone phone, int width, int height, ScreenOrientation orientation, Vector2 at, Vector2 expected)
		{
			Touch touch = new Touch { fingerId = 3, phase = TouchPhase.Moved, position = at };
			Host.WaitUntil(() =>
			{
				phone.SendData(TestPhone.Sensor(width, height, orientation, touch));
				Touch[] seen = Wellanor.Input.touches;
				return Wellanor.Screen.displayWidth == width && Wellanor.Input.touchCount == 1 && seen[0].fingerId == 3 &&
					Wellanor.Input.rawTouches[0].position == at && seen[0].position == expected;
			});
		}

		[Fact]
		public void KeepAliveGetsAlive()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				phone.Send(ClientPacketType.KEEP_ALIVE, phone.clientGuid.ToByteArray());
				// The ALIVE reply's bytes are the game's GUID.
				Assert.Equal(phone.serverGuid, new Guid(phone.Receive((int)AppPacketType.ALIVE)));
				phone.Disconnect();
			}
		}

		[Fact]
		public void CommandsCarryTheGameGuid()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				mManager.ClientVibrate();
				byte[] vibrate = phone.Receive((int)AppPacketType.COMMAND);
				// A vibrate command is 20 bytes: the command type as 4 bytes, then the game's
				// 16-byte GUID.
				Assert.Equal((int)ServerCommandType.VIBRATE, BitConverter.ToInt32(vibrate, 0));
				Assert.Equal(phone.serverGuid, new Guid(PacketUtil.SubArray(vibrate, 4, 16)));
				Assert.Equal(20, vibrate.Length);

				// one command a phone frame: the phone's next frame lets the next one go
				phone.SendData(TestPhone.Sensor(1280, 720, ScreenOrientation.Landscape));
				Host.WaitUntil(() => Wellanor.Time.frameCount == TestPhone.frames);
				mManager.ClientPlaySound(SoundID.CONFIRM);
				byte[] sound = phone.Receive((int)AppPacketType.COMMAND);
				Assert.Equal((int)ServerCommandType.PLAY_SOUND, BitConverter.ToInt32(sound, 0));
				Assert.Equal(phone.serverGuid, new Guid(PacketUtil.SubArray(sound, 4, 16)));
				// A sound command carries the packed SoundID after those first 20 bytes.
				Assert.Equal(SoundID.CONFIRM, new ObjectPacker().Unpack<SoundID>(PacketUtil.SubArray(sound, 20, sound.Length - 20)));
				phone.Disconnect();
			}
		}

		[Fact]
		public void DisconnectGoesBackToAnsweringBeacons()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				phone.Disconnect();
				phone.SendBeacon();
				Assert.NotNull(phone.Receive((int)AppPacketType.APPINFO));

				// the game disconnects while the phone's data is still on its way
				phone.Connect();
				// The disconnect and the data send happen in one loop call, and the sleep holds
				// that call for 300 ms. The game must still end up back in "AppInfo" and answer
				// beacons.
				Host.OnLoop(() =>
				{
					mManager.Disconnect();
					phone.SendData(TestPhone.Sensor(1280, 720, ScreenOrientation.Landscape));
					System.Threading.Thread.Sleep(300);
				});
				Host.WaitUntil(() => mManager.GetCurrentStateName() == "AppInfo" && !mManager.IsConnected);
				phone.SendBeacon();
				Assert.NotNull(phone.Receive((int)AppPacketType.APPINFO));
			}
		}

		[Fact]
		public void StoppedServerStaysSuspendedUntilStarted()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				Host.OnLoop(() => mManager.StopServer());
				// Stopping the server sends DISCONNECTED carrying the game's GUID. The server then
				// stays "Suspended" until StartServer, after which pairing works again.
				Assert.Equal(phone.serverGuid, new Guid(phone.Receive((int)AppPacketType.DISCONNECTED)));
				// data and beacons while suspended are not answered, and the data receiver goes on
				phone.SendData(TestPhone.Sensor(1280, 720, ScreenOrientation.Landscape));
				phone.SendBeacon();
				Assert.Null(phone.Receive((int)AppPacketType.APPINFO, 0.5));
				Assert.Equal("Suspended", mManager.GetCurrentStateName());
				Assert.False(mManager.IsConnected);
				Host.OnLoop(() => mManager.StartServer());
				Assert.NotNull(phone.Pair());
			}
		}

		[Fact]
		public void AnotherPhonesGuidChangesNothing()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				Guid other = Guid.NewGuid();
				SensorInfo info = TestPhone.Sensor(1280, 720, ScreenOrientation.Landscape);
				info.acceleration = new Vector3(5, 5, 5);
				// Ten data packets and a keep-alive under a GUID the game did not pair with change
				// neither the input nor the state, and the keep-alive gets no ALIVE.
				for (int i = 0; i < 10; i++) phone.Send(ClientPacketType.DATA, other.ToByteArray(), TestPhone.Pack(info));
				phone.Send(ClientPacketType.KEEP_ALIVE, other.ToByteArray());
				Assert.Null(phone.Receive((int)AppPacketType.ALIVE, 0.5));
				Assert.NotEqual(new Vector3(5, 5, 5), Wellanor.Input.acceleration);
				Assert.Equal("Connected", mManager.GetCurrentStateName());
				phone.Disconnect();
			}
		}

		[Fact]
		public void UnfinishedPairingTimesOutAndRestarts()
		{
			using (TestPhone phone = new TestPhone())
			{
				bool failed = false;
				Action onFailed = () => failed = true;
				mManager.OnPairingFailedEvent += onFailed;
				// Pairing that is never finished stays in "Pairing" until the failure event fires
				// within 15 seconds, and then the game answers beacons again.
				Assert.NotNull(phone.Pair());
				Assert.Equal("Pairing", mManager.GetCurrentStateName());
				Host.WaitUntil(() => failed, 15);
				mManager.OnPairingFailedEvent -= onFailed;
				Host.WaitUntil(() => mManager.GetCurrentStateName() == "AppInfo");
				phone.SendBeacon();
				Assert.NotNull(phone.Receive((int)AppPacketType.APPINFO));
			}
		}

		[Fact]
		public void SilentPhoneWaitsForReconnectAndReturns()
		{
			using (TestPhone phone = new TestPhone())
			{
				phone.Connect();
				// A phone that stops sending moves the game to "WaitForReconnect" within 25
				// seconds. One data packet from it restores the connection, and keep-alives are
				// answered again.
				Host.WaitUntil(() => mManager.GetCurrentStateName() == "WaitForReconnect", 25);
				Assert.False(mManager.IsConnected);
				phone.SendData(TestPhone.Sensor(1280, 720, ScreenOrientation.Landscape));
				Host.WaitUntil(() => mManager.IsConnected);
				phone.Send(ClientPacketType.KEEP_ALIVE, phone.clientGuid.ToByteArray());
				Assert.NotNull(phone.Receive((int)AppPacketType.ALIVE));
				phone.Disconnect();
			}
		}
	}
}
