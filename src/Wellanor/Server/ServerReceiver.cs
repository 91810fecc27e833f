/*
 * Listens for client UDP packets on two background threads. One is bound to
 * ServerProperty.broadcastPort and handles BEACON packets. The other is bound to the data port
 * chosen by ServerManager and handles pairing, keep-alive, sensor data, disconnect and icon
 * requests. Each packet starts with a 4-byte type, most then carry a 16-byte client guid, and the
 * parsed fields go to ServerManager.DispatchEvent on the receiving thread. Start opens broadcast
 * listening, a beacon starts the data thread, the first accepted data stops broadcast listening,
 * and OnDestroy stops both threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using UnityEngine;

using Wellanor;
using Wellanor.FSM;
using Wellanor.Util;
using Wellanor.Server;

namespace Wellanor.Server
{
	public class ServerReceiver : Singleton<ServerReceiver>
	{
		private Thread mBroadcastReceiverThread;
		private Thread mDataReceiverThread;

		private UdpClient mClient;
		private IPEndPoint mEndPoint;

		private UdpClient mBcClient;
		private IPEndPoint mBcEndPoint;

		/// <summary>
		/// Polled by the receive loops; set by the Stop methods and cleared by the Start methods
		/// before a new thread launches.
		/// </summary>
		private volatile bool requestBroadcastReceiverWillStop = false;
		private volatile bool requestDataReceiverWillStop = false;
		/// <summary>
		/// Set to true by the exception handlers when an unhandled exception reaches the AppDomain.
		/// </summary>
		private volatile bool requestRestartBroadcastReceiver = false;
		private volatile bool requestRestartDataReceiver = false;
		private UnhandledExceptionEventHandler mBroadcastReceiverExceptionHandler;
		private UnhandledExceptionEventHandler mDataReceiverExceptionHandler;
		
		private void BroadcastReceiverThread()
		{
			// The previous handler is removed before a new one is added, so restarting the thread
			// leaves only one handler attached. It fires for any unhandled exception in the
			// domain, not only this thread's.
			AppDomain.CurrentDomain.UnhandledException -= mBroadcastReceiverExceptionHandler;
			mBroadcastReceiverExceptionHandler = new UnhandledExceptionEventHandler((sender, args) => {
				ServerLog.Error(ServerLog.TAG.Receiver, "BroadcastReceiverThread UnhandledException thrown");
				requestRestartBroadcastReceiver = true;
				return;
			});
			AppDomain.CurrentDomain.UnhandledException += mBroadcastReceiverExceptionHandler;
			
			ServerLog.Info(ServerLog.TAG.Receiver, "Start Broadcast Receiver Thread");
			while ( true != requestBroadcastReceiverWillStop )
			{
				try
				{
					if (mBcClient == null || mBcEndPoint == null) continue;
					// Blocks until a datagram arrives and overwrites mBcEndPoint with the sender's
					// address.
					byte[] received = mBcClient.Receive(ref mBcEndPoint);
					if (received == null || received.Length == 0)
						continue;
					
					// Type
					ClientPacketType type = GetPacketType(received);
					
					// Only BEACON is handled on the broadcast port; other types are read and
					// dropped.
					switch(type)
					{
					case ClientPacketType.BEACON:
						try
						{
							// Beacon Info
							byte[] packedBeacon = PacketUtil.SubArray<byte>(received, 4, received.Length - 4);
	
							// The beacon body follows the 4-byte type and runs to the end of the
							// datagram; a malformed body throws, is logged here, and the loop
							// keeps running.
							BeaconInfo beacon = PacketUtil.Unpack<BeaconInfo>(packedBeacon);
							ServerLog.Info(ServerLog.TAG.Receiver, "BEACON RECV> " + beacon.Dump());
							
							// dispatch event
							ServerManager.Instance.DispatchEvent(type, beacon);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;
					}
				}
				catch (System.Exception e)
				{
					// Receive errors, including the one raised when a Stop method closes the
					// client, are logged, and the loop rechecks its stop flag.
					Debug.Log(e.ToString());
				}
			}
		}

		private void DataReceiverThread()
		{
			AppDomain.CurrentDomain.UnhandledException -= mDataReceiverExceptionHandler;
			mDataReceiverExceptionHandler = new UnhandledExceptionEventHandler((sender, args) => {
				ServerLog.Error(ServerLog.TAG.Receiver, "DataReceiverThread UnhandledException thrown");
				requestRestartDataReceiver = true;
				return;
			});
			AppDomain.CurrentDomain.UnhandledException += mDataReceiverExceptionHandler;
			
			ServerLog.Info(ServerLog.TAG.Receiver, "Start Data Receiver Thread");
			while ( true != requestDataReceiverWillStop )
			{
				try
				{
					// Until StartDataReceiverThread has created the socket, the loop retries
					// without receiving.
					if (mClient == null || mEndPoint == null) continue;
					byte[] received = mClient.Receive(ref mEndPoint);
					if (received == null || received.Length == 0)
						continue;

					// Type
					ClientPacketType type = GetPacketType(received);

					switch(type)
					{
					// Layout is type at bytes 0-3, client guid at 4-19, and the beacon body from
					// 20 to the end. Client conf and guid are stored before dispatch, and the
					// event goes to Pairing whatever state is current.
					case ClientPacketType.WAIT_FOR_AUTH:
						try
						{
							// GUID
							byte[] packedGuid = PacketUtil.SubArray<byte>(received, 4, 16);

							// Beacon Info
							byte[] packedBeacon = PacketUtil.SubArray<byte>(received, 20, received.Length - 20);

							Guid clientGuid = new Guid(packedGuid);
							BeaconInfo clientBeacon = PacketUtil.Unpack<BeaconInfo>(packedBeacon);
							ServerLog.Info(ServerLog.TAG.Receiver, "GUID RECV> " + clientGuid.ToString() + "   " +  clientBeacon.Dump());
							
							// set client properties
							ServerProperty.clientConf = clientBeacon;
							ServerProperty.clientGuid = clientGuid;

							// dispatch event
							ServerManager.Instance.DispatchEvent("Pairing", type, clientBeacon, clientGuid);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;

					// A keep-alive carries only the guid at bytes 4-19 and is dispatched to the
					// current state.
					case ClientPacketType.KEEP_ALIVE:
						try
						{
							Guid clientGuid = new Guid(PacketUtil.SubArray <byte> (received, 4, 16));
							ServerLog.Info(ServerLog.TAG.Receiver, "KEEP ALIVE GUID> " + clientGuid.ToString());

							// dispatch event
							ServerManager.Instance.DispatchEvent(type, clientGuid);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;

						case ClientPacketType.DATA:
						try
						{
							// Sensor data is discarded while suspended; this break leaves the
							// switch from inside the try.
							if (ServerManager.Instance.GetCurrentStateName().Equals("Suspended")) break;

							// GUID
							byte[] packedGuid = PacketUtil.SubArray<byte>(received, 4, 16);
							
							// Sensor Info
							byte[] packedSensor = PacketUtil.SubArray<byte>(received, 20, received.Length - 20);
							
							// Uses the same guid-then-body layout as WAIT_FOR_AUTH, with a sensor
							// record as the body.
							Guid clientGuid = new Guid(packedGuid);
							SensorInfo clientSensor = PacketUtil.Unpack<SensorInfo>(packedSensor);
							
							// dispatch event
							ServerManager.Instance.DispatchEvent(type, clientGuid, clientSensor);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;

						// A disconnect carries only the guid; ServerManager answers it with a
						// restart.
						case ClientPacketType.DISCONNECT:
						try
						{
							Guid clientGuid = new Guid(PacketUtil.SubArray <byte> (received, 4, 16));
							ServerLog.Info(ServerLog.TAG.Receiver, "DISCONNECT " + clientGuid.ToString());
							ServerManager.Instance.DispatchEvent(type, clientGuid);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;
						
						// Like a broadcast beacon, an icon request has its beacon directly after
						// the type, with no guid.
						case ClientPacketType.REQ_ICON:
						try
						{
							// beaconinfo
							byte[] packedBeacon = PacketUtil.SubArray<byte>(received, 4, received.Length - 4);
							BeaconInfo clientInfo = PacketUtil.Unpack<BeaconInfo>(packedBeacon);
							ServerLog.Info(ServerLog.TAG.Receiver, "ICON_REQ FROM> " + clientInfo.Dump());

							ServerManager.Instance.DispatchEvent(type, clientInfo);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;

						case ClientPacketType.REQ_ICON_CHUNK:
						try
						{
							// GUID
							byte[] packedGuid = PacketUtil.SubArray<byte>(received, 4, 16);
							
							// chunk no
							byte[] packedChunk = PacketUtil.SubArray<byte>(received, 20, 4);
							
							Guid clientGuid = new Guid(packedGuid);
							// The chunk number is a 4-byte integer at offset 20, read in host byte
							// order; bytes 02 00 00 00 give chunk 2 on a little-endian host.
							int chunkNo = BitConverter.ToInt32(packedChunk, 0);

							ServerManager.Instance.DispatchEvent(type, clientGuid, chunkNo);
						}
						catch (System.Exception e)
						{
							Debug.Log(e.Message);
						}
						break;
					}
				}
				catch (System.Exception e)
				{
					Debug.Log(e.ToString());
				}
			}
		}
		
		/// <summary>
		/// Reads the first four bytes as an Int32 in host byte order and casts it to
		/// ClientPacketType; values with no matching case fall through. A datagram shorter than 4
		/// bytes makes BlockCopy throw, which the loop's catch logs.
		/// </summary>
		private ClientPacketType GetPacketType(byte[] received)
		{
			// Type
			byte[] packedType = new byte[4];
			Buffer.BlockCopy(received, 0, packedType, 0, 4);
			int type = BitConverter.ToInt32(packedType, 0);
			return (ClientPacketType)type;
		}
		
		public void StartDataReceiverThread()
		{
			// A running thread is kept as is, so repeated beacons do not rebind the port.
			if (mDataReceiverThread != null && mDataReceiverThread.IsAlive)
				return;
			
			// Binds the data port chosen in ServerManager.Start; a SocketException is thrown if
			// another socket already holds it.
			mClient = new UdpClient(ServerProperty.appInfo.port);
			mEndPoint = new IPEndPoint(IPAddress.Any, ServerProperty.appInfo.port);
			
			requestDataReceiverWillStop = false;
			
			mDataReceiverThread = new Thread(new ThreadStart(DataReceiverThread));
			mDataReceiverThread.IsBackground = true;
			// As a background thread it does not keep the process alive.
			mDataReceiverThread.Priority = System.Threading.ThreadPriority.Highest;
			mDataReceiverThread.Start();
			ServerLog.Info(ServerLog.TAG.Receiver, "StartDataReceiverThread");
		}

		public void StopDataReceiverThread()
		{
			// The flag is set first so a loop that is not blocked exits by itself; Abort and
			// closing the socket deal with a thread blocked in Receive.
			requestDataReceiverWillStop = true;
			
			try
			{
				if (mDataReceiverThread != null && mDataReceiverThread.IsAlive) {
					mDataReceiverThread.Abort ();
					mDataReceiverThread = null;
				}
			}
			catch
			{
			}
			finally
			{
				// Cleared in every case so that the next Start creates a fresh thread.
				mDataReceiverThread = null;
			}
            
			try
			{
				if (mClient != null)
					mClient.Close();
			}
			catch
			{
			}
			finally
			{
				// With the socket and endpoint null, a loop that is still running skips Receive
				// until it sees its stop flag.
				mClient = null;
				mEndPoint = null;
			}

			ServerLog.Info(ServerLog.TAG.Receiver, "StopDataReceiverThread");
		}
		
		/// <summary>
		/// Called from Start and from ServerManager.Disconnect; skipped while the thread is alive.
		/// </summary>
		public void StartBroadcastReceiverThread()
		{
			if (mBroadcastReceiverThread != null && mBroadcastReceiverThread.IsAlive)
				return;
			
			mBcClient = new UdpClient(ServerProperty.broadcastPort);
			mBcEndPoint = new IPEndPoint(IPAddress.Any, ServerProperty.broadcastPort);
			
			requestBroadcastReceiverWillStop = false;
			
			mBroadcastReceiverThread = new Thread(new ThreadStart(BroadcastReceiverThread));
			mBroadcastReceiverThread.IsBackground = true;
			mBroadcastReceiverThread.Start();
			
			ServerLog.Info(ServerLog.TAG.Receiver, "StartBroadcastReceiverThread");
		}

		public void StopBroadcastReceiverThread()
		{
			requestBroadcastReceiverWillStop = true;

			try
			{
				if (mBroadcastReceiverThread != null && mBroadcastReceiverThread.IsAlive) {
					mBroadcastReceiverThread.Abort ();
					mBroadcastReceiverThread = null;
				}
			}
			catch
			{
			}
			finally
			{
				mBroadcastReceiverThread = null;
			}
			
			try
			{
				if (mBcClient != null) {
					mBcClient.Close();
					mBcClient = null;
				}
			}
			catch
			{
			}
			finally
			{
				mBcClient = null;
				mBcEndPoint = null;
			}
			
			ServerLog.Info(ServerLog.TAG.Receiver, "StopBroadcastReceiverThread");
		}

		private void Start()
		{
			StartBroadcastReceiverThread();
		}

		private void Update()
		{
		
		}

		/// <summary>
		/// Stops both threads when the component is destroyed so their ports are released.
		/// </summary>
		private void OnDestroy()
		{
			StopBroadcastReceiverThread();
			StopDataReceiverThread();
		}
	}
}
