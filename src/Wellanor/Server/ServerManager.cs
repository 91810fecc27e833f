/*
 * Runs the host side of a UDP link with one client at a time, driving a named state machine
 * through Suspended, AppInfo, Pairing, Connected and WaitForReconnect. Receiver threads report
 * parsed packets through DispatchEvent, which passes each one to a state and then to OnLocalEvent.
 * State changes requested through ChangeState and outgoing commands are only queued. A main-loop
 * coroutine applies at most one of each per pass, roughly every 0.01 s. Start must run first: it
 * writes the host IPv4 address and a free data port into ServerProperty.appInfo, registers the
 * states and starts the server.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.Collections.Generic;

using Wellanor;
using Wellanor.FSM;
using Wellanor.Util;
using Wellanor.Server;

namespace Wellanor.Server
{
	public class ServerManager : Singleton<ServerManager> {
		// event delegation
		public event Action OnKeepAliveSuccessEvent;
		public event Action OnKeepAliveFailedEvent;
		public event Action OnPairingFailedEvent;
		public event Action OnClientConnectedEvent;
		public event Action OnDisconnectedEvent;
		public event Action OnServerStartedEvent;
		public event Action OnServerSuspendedEvent;
		public event Action OnReconnectEvent;
		public event Action OnWaitForReconnectTimeOutEvent;
		
		private StateMachine<StateBase> mStateMachine;

		private UDPCommandDispatchService mCommandService;
		/// <summary>
		/// Filled by ChangeState, possibly from receiver threads, and drained by
		/// FixedUpdateIgnoreTimeScale on the main loop; StopServer clears it.
		/// </summary>
		private volatile Queue<string> mStateQueue;
		/// <summary>
		/// Commands wait here until the update loop sends them, one per pass, through the Connected
		/// state's command service.
		/// </summary>
		private volatile Queue<CommandQueue> mCommandQueue;
		/// <summary>
		/// Set by the first accepted DATA packet so that the Connected transition and
		/// OnClientConnected happen once per pairing; Reset clears it.
		/// </summary>
		private bool isFirstDataReceiced = false;
			
		/// <summary>
		/// True only after a queued change to Connected has been applied; applying any other queued
		/// state, or calling StopServer, sets it false.
		/// </summary>
		private bool mIsConnected = false;

		public bool IsConnected {
			get { return mIsConnected; }
		}

		public string GetCurrentStateName()
		{
			return mStateMachine.CurrentName;
		}
		
		protected override void Init()
		{
			mStateMachine = new StateMachine<StateBase>();
			mStateQueue = new Queue<string>();
			mCommandQueue = new Queue<CommandQueue>();
			ServerTime.Init();
		}

		private void Start()
		{
			// get host info
			String strHostName = Dns.GetHostName();
			// The first IPv4 address in the list becomes the advertised ip; other entries are only
			// logged, and with no IPv4 entry the ip keeps its earlier value.
			IPAddress[] addressList = Dns.GetHostAddresses(strHostName);
			
			foreach (IPAddress addr in addressList)
			{
				Debug.Log(addr.ToString());
				if (addr.AddressFamily == AddressFamily.InterNetwork)
				{
					ServerProperty.appInfo.ip = addr.ToString();
					ServerProperty.appInfo.hostName = strHostName;
					break;
				}
			}

			// get usable port for data transfer
			bool succeeded = false;
			// Probes random ports until one can be bound. Random.Range with ints excludes the
			// upper bound, so candidates run from 49200 to 64999, and the broadcast port is
			// skipped. The probe socket is closed at once; StartDataReceiverThread binds the same
			// port later.
			while (!succeeded)
			{
				int randomPort = UnityEngine.Random.Range(49200, 65000);

				if (ServerProperty.broadcastPort == randomPort) continue;
				try
				{
					UdpClient client = new UdpClient(randomPort);
					ServerProperty.appInfo.port = randomPort;
					succeeded = true;
					ServerLog.Info(ServerLog.TAG.Manager, "Usable port is " + randomPort);
					client.Close();
					break;
				}
				catch(System.Net.Sockets.SocketException e)
				{
					// A bind failure lands here and the loop draws another port.
					Debug.Log(e.Message);
				}
			}

			// initial state conditions
			mStateMachine.Add("Suspended", new StateSuspended());
			mStateMachine.Add("AppInfo", new StateAppInfoReply());
			mStateMachine.Add("Pairing", new StatePairingReply());
			mStateMachine.Add("Connected", new StateSensorReceiving());
			mStateMachine.Add("WaitForReconnect", new StateWaitForReconnect());
			mStateMachine.Init();
			// Commands go out only through the Connected state's dispatch service, so it is looked
			// up once after Init.
			mCommandService = mStateMachine.Get("Connected").GetService<UDPCommandDispatchService> ();
			// The machine starts in Suspended, and StartServer then moves it straight to AppInfo.
			mStateMachine.Change("Suspended");
			
			StartServer();
			
			// sync server timer
			StartCoroutine(FixedUpdateIgnoreTimeScale());
		}
		
		/// <summary>
		/// Advances ServerTime and the current state, then sends at most one queued command and
		/// applies at most one queued state change per pass, so a burst of three commands takes
		/// three passes.
		/// </summary>
		IEnumerator FixedUpdateIgnoreTimeScale()
		{
			while (true)
			{
				ServerTime.Update();
				mStateMachine.OnUpdate();

				if (mCommandQueue.Count > 0)
				{
					CommandQueue nextCommand = mCommandQueue.Dequeue();
					SendCommandToClient_Impl(nextCommand.type, nextCommand.args);
				}
				
				if (mStateQueue.Count > 0)
				{
					string nextState = mStateQueue.Dequeue();
					mStateMachine.Change(nextState);
					// The flag follows the applied state, so leaving Connected for
					// WaitForReconnect clears it.
					mIsConnected = nextState.Equals("Connected");
				}
					
				yield return new WaitForSecondsIgnoreTimeScale(0.01f);
			}
		}

		/// <summary>
		/// Requests a transition without performing it; the update loop applies it later. A request
		/// for the state that is already current is dropped.
		/// </summary>
		private void ChangeState(string nextState)
		{
			if (mStateMachine.CurrentName == nextState)
				return;
			mStateQueue.Enqueue(nextState);
		}

		public bool HasError()
		{
			return false;
		}

		/// <summary>
		/// Switches to AppInfo immediately rather than through the queue, then raises
		/// OnServerStartedEvent.
		/// </summary>
		public void StartServer()
		{
			mStateMachine.Change("AppInfo");
			OnServerStarted();
		}

		/// <summary>
		/// Disconnect queues AppInfo, so the queue is cleared afterwards; without that, the next
		/// update pass would move the machine out of Suspended. Suspended is then set directly.
		/// </summary>
		public void StopServer()
		{
			Disconnect();
			mStateQueue.Clear();
			mIsConnected = false;
			mStateMachine.Change("Suspended");
			OnServerSuspended();
		}

		public void RestartServer()
		{
			StopServer();
			StartServer();
		}

		private void Reconnect()
		{
			ChangeState("Connected");
		}
		
		public void Disconnect()
		{
			// Only a current state that owns a UDPDisconnectReplyService tells the client; for
			// other states the lookup gives null and nothing is sent.
			UDPDisconnectReplyService service = mStateMachine.Current.GetService<UDPDisconnectReplyService>();
			if (service != null)
				service.Reply();

			// Broadcast listening resumes so a new client can find the server; the call returns
			// early if that thread is still alive.
			Singleton<ServerReceiver>.Instance.StartBroadcastReceiverThread();

			Reset();
			OnDisconnected();
			ChangeState("AppInfo");
		}
		
		/// <summary>
		/// Forgets the paired client by clearing the first-data flag, the client beacon, the client
		/// guid and the server guid, so DATA packets carrying the old client's guid no longer match
		/// and are ignored.
		/// </summary>
		private void Reset()
		{
			isFirstDataReceiced = false;
			ServerProperty.clientConf = default(BeaconInfo);
			ServerProperty.clientGuid = default(Guid);
			ServerProperty.serverGuid = default(Guid);
			ServerLog.Info(ServerLog.TAG.Manager, "RESET > " + ServerProperty.clientConf.Dump() + "  " + ServerProperty.clientGuid + " " + ServerProperty.serverGuid);
		}

		/// <summary>
		/// Hands the packet to the current state first, then runs the manager's own handling; both
		/// run on the caller's thread, which for received packets is a receiver thread.
		/// </summary>
		public void DispatchEvent(ClientPacketType type, params object[] args)
		{
			mStateMachine.Current.OnOneShotEvent((int)type, args);
			OnLocalEvent(type, args);
		}
		
		/// <summary>
		/// Targets a named state even when it is not current, as the receiver does for
		/// WAIT_FOR_AUTH with Pairing.
		/// </summary>
		public void DispatchEvent(string state, ClientPacketType type, params object[] args)
		{
			mStateMachine.Get(state).OnOneShotEvent((int)type, args);
			OnLocalEvent(type, args);
		}

		private void OnLocalEvent(ClientPacketType type, params object[] args)
		{
			switch (type)
			{
			// A beacon records the client's details and starts the data receiver;
			// StartDataReceiverThread does nothing if that thread is already running.
			case ClientPacketType.BEACON:
				ServerProperty.clientConf = (BeaconInfo)args[0];
				// start reciver thread
				Singleton<ServerReceiver>.Instance.StartDataReceiverThread();
				break;
				
			// args[0] is the client beacon and args[1] its guid, matching the receiver's
			// WAIT_FOR_AUTH dispatch; Pairing is only queued here.
			case ClientPacketType.WAIT_FOR_AUTH:
				ChangeState("Pairing");
				ServerProperty.clientConf = (BeaconInfo)args[0];
				ServerProperty.clientGuid = (Guid)args[1];
				ServerLog.Info(ServerLog.TAG.Manager, "AUTH RECEIVED EVENT " + ServerProperty.clientConf.Dump() + " " + ServerProperty.clientGuid);
				break;
				
			case ClientPacketType.KEEP_ALIVE:
				break;

			case ClientPacketType.DATA:
				// Sensor data is dropped while the machine is in Suspended or AppInfo.
				if (mStateMachine.CurrentName.Equals("Suspended") || 
				    mStateMachine.CurrentName.Equals("AppInfo"))
					return;
				// data still on its way from a phone that has been disconnected
				if (!ServerProperty.clientGuid.Equals(args[0]))
					return;

				// Only the first accepted packet after a Reset queues Connected, stops broadcast
				// listening and raises OnClientConnected; later packets pass through.
				if (!isFirstDataReceiced)
				{
					ChangeState ("Connected");
					isFirstDataReceiced = true;
					Singleton<ServerReceiver>.Instance.StopBroadcastReceiverThread ();

					// client connection has made
					OnClientConnected ();
				}
				break;

			// A client disconnect restarts the server, which runs Disconnect, sets Suspended and
			// then sets AppInfo.
			case ClientPacketType.DISCONNECT:
				RestartServer();
				break;
			}
		}

		public void ClientVibrate()
		{
			SendCommandToClient(ServerCommandType.VIBRATE);
		}

		public void ClientPlaySound(SoundID id)
		{
			SendCommandToClient(ServerCommandType.PLAY_SOUND, id);
		}
		
		/// <summary>
		/// Only queues the command; it is packed and sent on a later update pass, and only while
		/// the Connected state's dispatch service is enabled.
		/// </summary>
		public void SendCommandToClient(ServerCommandType type, params object[] args)
		{
			CommandQueue que = new CommandQueue(type, args);
			mCommandQueue.Enqueue(que);
			ServerLog.Info(ServerLog.TAG.Manager, "Command Queued =================================");
		}
		
		/// <summary>
		/// Returns false without sending when the service is missing or disabled; otherwise returns
		/// what Dispatch returns, which is also false for a second command in the same frame.
		/// </summary>
		private bool SendCommandToClient_Impl(ServerCommandType type, params object[] args)
		{
			if (mCommandService == null || !mCommandService.IsServiceEnabled()) return false;
			ServerLog.Info(ServerLog.TAG.Manager, "Command EXEC =================================");
			bool res = mCommandService.Dispatch(type, args);
			return res;
		}

		public void OnKeepAliveSuccess()
		{
			if (OnKeepAliveSuccessEvent != null)
				OnKeepAliveSuccessEvent();

			ServerLog.Info(ServerLog.TAG.Manager, "Keep Alive =================================");
		}

		/// <summary>
		/// Raises the event, then queues WaitForReconnect; the connected flag drops once that
		/// change is applied.
		/// </summary>
		public void OnKeepAliveFailed()
		{
			if (OnKeepAliveFailedEvent != null)
				OnKeepAliveFailedEvent();

			ChangeState("WaitForReconnect");
			ServerLog.Info(ServerLog.TAG.Manager, "Keep Alive Failed =================================");
		}

		/// <summary>
		/// After notifying listeners, a pairing failure falls back to a full restart.
		/// </summary>
		public void OnPairingfailed()
		{
			if (OnPairingFailedEvent != null)
				OnPairingFailedEvent();
			
			ServerLog.Info(ServerLog.TAG.Manager, "Pairing Failed =================================");
			RestartServer();
		}

		public void OnClientConnected()
		{
			if (OnClientConnectedEvent != null)
				OnClientConnectedEvent();

			ServerLog.Info(ServerLog.TAG.Manager, "Client Connected =================================");
		}

		public void OnDisconnected()
		{
			if (OnDisconnectedEvent != null)
				OnDisconnectedEvent();
			
			ServerLog.Info(ServerLog.TAG.Manager, "Client Disconneted =================================");
		}

		public void OnServerStarted()
		{
			if (OnServerStartedEvent != null)
				OnServerStartedEvent();

			ServerLog.Info(ServerLog.TAG.Manager, "Started =================================");
		}

		public void OnServerSuspended()
		{
			if (OnServerSuspendedEvent != null)
				OnServerSuspendedEvent();

			ServerLog.Info(ServerLog.TAG.Manager, "Suspended =================================");
		}

		/// <summary>
		/// Raises the event, then queues a return to Connected.
		/// </summary>
		public void OnReconnect()
		{
			if (OnReconnectEvent != null)
				OnReconnectEvent();
			
			Reconnect();
		}

		/// <summary>
		/// Giving up on reconnection restarts the server from AppInfo.
		/// </summary>
		public void OnWaitForReconnectTimeOut()
		{
			if (OnWaitForReconnectTimeOutEvent != null)
				OnWaitForReconnectTimeOutEvent();
			
			RestartServer();
		}

		/// <summary>
		/// Stops both receiver threads on quit so their sockets close.
		/// </summary>
		public void OnApplicationQuit()
		{
			Singleton<ServerReceiver>.Instance.StopBroadcastReceiverThread();
			Singleton<ServerReceiver>.Instance.StopDataReceiverThread();
		}
	}
}
