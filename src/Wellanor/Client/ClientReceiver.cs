/*
 * Runs a background thread that blocks on a UDP socket bound to networkConf.port and decodes each
 * datagram by the int32 type in its first 4 bytes. Each decoded packet goes to
 * ClientManager.DispatchEvent, so all manager handling for a packet happens on this thread.
 * StartReceiver is called from ClientManager.Start and on resume once the manager is initialized.
 * StopReceiver runs on pause, disable and quit and nulls the socket, endpoint and thread so a
 * later start builds fresh ones.
 */
using Wellanor.Util;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Wellanor.Client
{
	/// <summary>
	/// Parse received packet and distribute to ClientManager.
	/// This class use background thread.
	/// </summary>
	public class ClientReceiver : Singleton<ClientReceiver>
	{
		/// <summary>
		/// Polled at the top of each loop pass. Because Receive blocks, setting it alone does not
		/// end the loop until a datagram arrives or the socket is closed.
		/// </summary>
		private volatile bool exitThreadRequest = false;
		private Thread mReceiverThread = null;
		private UdpClient mClient = null;
		private IPEndPoint mEndPoint = null;

		/// <summary>
		/// Receiver main loop.
		/// </summary>
		private void ReceiverThread()
		{
			ClientLog.Info(ClientLog.TAG.Receiver, "Start Client Receiver Thread");

			while (true)
			{
				// After StopReceiver nulls the client or endpoint, the next pass leaves the loop.
				if (exitThreadRequest || mClient == null || mEndPoint == null)
					break;
				try
				{
					// Receive overwrites mEndPoint with the sender's address. Replies are not sent
					// from here, so this only records who sent the datagram.
					byte[] buffer = mClient.Receive(ref mEndPoint);

					if (buffer == null || buffer.Length == 0)
						continue;

					ServerPacketType type = GetPacketType(buffer);

					switch (type)
					{
						case ServerPacketType.APP_INFO:
					      	{
						        // The payload after the 4-byte type header is unpacked as an
						        // AppInfo.
						        AppInfo info = buffer.SubArray(4, buffer.Length - 4).Unpack<AppInfo>();
						        ClientLog.Info(ClientLog.TAG.Receiver, "APPINFO RECV> " + info.Dump());
							
						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.APP_INFO, info);
						        break;
					      	}

						case ServerPacketType.WAIT_FOR_AUTH:
					      	{
						        // Layout: type in bytes 0-3, client GUID in bytes 4-19, server
						        // GUID in bytes 20-35.
						        Guid clientGuid = new Guid(buffer.SubArray(4, 16));
						        Guid serverGuid = new Guid(buffer.SubArray(20, 16));
						        ClientLog.Info(ClientLog.TAG.Receiver, "AUTH RECV> " + clientGuid + " " + serverGuid);
							
						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.WAIT_FOR_AUTH, clientGuid, serverGuid);
						        break;
					      	}

						case ServerPacketType.ACK:
					      	{
						        Guid serverGuid = new Guid(buffer.SubArray(4, 16));
						        ClientLog.Info(ClientLog.TAG.Receiver, "ACK RECV> " + serverGuid);
						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.ACK, serverGuid);
						        break;
					      	}

						case ServerPacketType.NCK:
					      	{
						        break;
					      	}

						case ServerPacketType.COMMAND:
					      	{
						        // Layout: command number at byte 4, server GUID in bytes 8-23, and
						        // any remaining bytes from 24 on as arguments. A 24-byte packet
						        // gives null arguments.
						        ServerCommandType cmdType = (ServerCommandType)BitConverter.ToInt32(buffer, 4);
						        Guid serverGuid = new Guid(buffer.SubArray(8, 16));

						        byte[] commandArgs = null;
						        if (buffer.Length > 24)
						        {
						            commandArgs = buffer.SubArray(24, buffer.Length - 24);
						        }

						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.COMMAND, cmdType, serverGuid, commandArgs);
						        break;
					      	}

						case ServerPacketType.DISCONNECT:
					      	{
						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.DISCONNECT);
						        break;
					      	}

						case ServerPacketType.RES_HAS_ICON:
					      	{
						        IconInfo info = buffer.SubArray(4, buffer.Length - 4).Unpack<IconInfo>();
						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.RES_HAS_ICON, info);
						        break;
					      	}

						case ServerPacketType.RES_NO_ICON:
					      	{
						        ClientLog.Info(ClientLog.TAG.Receiver, "ICON> Server has no icon");
						        break;
					      	}

						case ServerPacketType.RES_ICON_CHUNK:
					      	{
						        // Layout: GUID in bytes 4-19, chunk number at 20, payload size at
						        // 24, and size bytes of payload from byte 28.
						        Guid guid = new Guid(buffer.SubArray(4, 16));

						        int chunkNo = BitConverter.ToInt32(buffer.SubArray(20, 4), 0);
						        int size = BitConverter.ToInt32(buffer.SubArray(24, 4), 0);
						        byte[] chunk = buffer.SubArray(28, size);

						        ClientLog.Info(ClientLog.TAG.Receiver, "ICON_CHUNK> " + guid + "  " + chunkNo + "  " + size + "  " + chunk.Length);

						        Singleton<ClientManager>.Instance.DispatchEvent(ServerPacketType.RES_ICON_CHUNK, guid, chunkNo, size, chunk);
						        break;
					      	}

						default:
							break;
					}
				}
				catch (System.Exception e)
				{
					// Any decode or socket error is logged and the loop goes on. A datagram
					// shorter than 4 bytes fails in GetPacketType and ends up here.
					UnityEngine.Debug.Log(e.ToString());
				}
			}

			// Leaves the flag cleared once the thread has exited.
			exitThreadRequest = false;
		}


		/// <summary>
		/// Gets the type of the packet.
		/// </summary>
		/// <returns>The packet type.</returns>
		/// <param name="received">Received Buffer from Server</param>
		ServerPacketType GetPacketType(byte[] received)
		{
			// get packet type
			byte[] typeBuff = new byte[4];
			Buffer.BlockCopy(received, 0, typeBuff, 0, 4);
			// BitConverter reads the four bytes in the host's byte order.
			return (ServerPacketType)BitConverter.ToInt32(typeBuff, 0);
		}

		/// <summary>
		/// Receiver Thread Lifecycle
		/// Guarantee that server brain lifecycle should be below Unity Lifecycle.
		/// ////////////////////////////////
		/// 
		/// Constructors 
		/// ////////////////////////////////
		/// </summary>

		void Start()
		{
		}

		////////////////////////////////
		/// OnApplicationPause() -> ClientManager.OnApplicationPause
		/// OnApplicationPause -> OnDisable
		/// 


		////////////////////////////////
		/// Thread Management
		/// 

		public void StartReceiver()
		{
			// Returns early while a thread is alive, so a second call does not bind the port
			// twice.
			if (mReceiverThread != null && mReceiverThread.IsAlive)
				return;

			ClientLog.Info(ClientLog.TAG.Receiver, "StartReceiver> Thread Port " + ClientProperty.networkConf.port);
			exitThreadRequest = false;

			mClient = new UdpClient(ClientProperty.networkConf.port);
			// Accepts datagrams from any address. The loop checks this field as well as the
			// socket.
			mEndPoint = new IPEndPoint(IPAddress.Any, ClientProperty.networkConf.port);

			mReceiverThread = new Thread(ReceiverThread);
			// A background thread does not keep the process alive on exit.
			mReceiverThread.IsBackground = true;

			mReceiverThread.Start();
		}

		public void StopReceiver()
		{
			// Set first so that the loop exits if it gets past the abort or the close below.
			exitThreadRequest = true;
			try
			{  
				if (mReceiverThread != null && mReceiverThread.IsAlive)
				{
					mReceiverThread.Abort();
					mReceiverThread = null;
				}
			}
			catch
			{ }
			finally
			{
				// The fields are nulled even if Abort or Close throws, so StartReceiver always
				// creates new ones.
				mReceiverThread = null;
			}

			try
			{
				if (mClient != null)
				{
					// Closing the socket makes a blocked Receive throw, which the loop catches
					// before it sees the nulled fields.
					mClient.Close();					
					mClient = null;
				}
			}
			catch
			{ }
			finally
			{
				mEndPoint = null;
				mClient = null;
			}

			ClientLog.Info(ClientLog.TAG.Receiver, "StopReceiver>");
		}

		void OnDisable()
		{
			StopReceiver();
		}

		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus) 
			{
				StopReceiver();	
			}
			else
			{
				// On resume the receiver only restarts once ClientManager.Start has finished,
				// because the port is chosen there.
				if (ClientManager.IsInitialized)
					StartReceiver();
			}
		}
	}
}
