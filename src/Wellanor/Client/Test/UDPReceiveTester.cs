/*
 * Test component that listens for UDP datagrams on port 55555 and logs each non-empty one as hex.
 * Start opens the socket and launches a background thread running a blocking receive loop, and
 * OnDisable aborts that thread and closes the socket. Receive errors are logged and the loop keeps
 * going.
 */
using UnityEngine;
using System;

using Ionic.Zlib;

using Wellanor.Util;
using Wellanor.Server;

namespace Wellanor.Client.Test
{
	public class UDPReceiveTester : Singleton<UDPReceiveTester>
	{
		private System.Threading.Thread mReceiverThread;
		private System.Net.Sockets.UdpClient mClient;
		private System.Net.IPEndPoint mEndPoint;
		
		private void ReceiverThread()
		{
			Debug.LogWarning("[TEST] Start Client Receiver Thread");
			
			while(true)
			{
				try
				{
					// Blocks until a datagram arrives and overwrites mEndPoint with the sender's
					// address.
					byte[] packet = mClient.Receive(ref mEndPoint);
					if(packet == null || packet.Length == 0) continue;
					
					Debug.Log("[TEST] RECV " + BitConverter.ToString(packet));
				}
				catch(System.Exception e)
				{
					Debug.Log(e.ToString());
				}
			}
		}

		protected override void Init()
		{
		}
		
		// Use this for initialization
		void Start()
		{
			StartReceiver();
		}
		
		public void StartReceiver()
		{
			// The log runs before the guard, so repeated calls still log. Only the first call, or
			// one made after the thread has died, binds a new socket.
			Debug.Log("[TEST] Thread Port " + 55555);
			
			// Check Flag
			if(mReceiverThread != null && mReceiverThread.IsAlive) return;
			
			// Start Thread for UIO UDP Server
			mClient = new System.Net.Sockets.UdpClient(55555);
			mEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 55555);
			mReceiverThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReceiverThread));
			// Background thread, so it does not keep the process alive at exit.
			mReceiverThread.IsBackground = true;
			mReceiverThread.Start();
		}
		
		void OnDisable()
		{
			try
			{
				if(mReceiverThread != null && mReceiverThread.IsAlive) mReceiverThread.Abort();
				if(mClient != null) mClient.Close();
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
	}
}
