/*
 * Coordinates the client side of a UDP link to a server app. The receiver thread hands decoded
 * packets to DispatchEvent, which feeds the current state of a Beacon/Pairing/Connected state
 * machine and then updates the app, icon and texture tables and raises the public events. State
 * changes, server commands, icon bytes and page-view tracking are queued, and FixedUpdate drains
 * at most one item of each per step. Connect starts pairing, a matching WAIT_FOR_AUTH moves to
 * Connected, and Reset or DISCONNECT returns to Beacon. On pause and resume the connection is
 * either saved and restored through PlayerPrefs or dropped.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Wellanor.FSM;
using Wellanor.Util;

namespace Wellanor.Client
{
	/// <summary>
	/// Client manager.
	/// Implement "Observer Design Pattern"
	/// 
	/// </summary>
	public class ClientManager : Singleton<ClientManager>
	{
		/// <summary>
		/// //////// Delegate (Publish/Subscribe mechanism) //////////
		/// 
		/// </summary>
		public event System.Action<Dictionary<string, AppInfo>> OnAppListUpdatedEvent;
		/// <summary>
		/// Events raised along the DispatchEvent path run on the receiver thread that called it:
		/// app list updates, auth results and disconnects. The icon texture event runs from
		/// FixedUpdate on the main loop.
		/// </summary>
		public event System.Action<Dictionary<string, Texture2D>> OnIconTextureUpdatedEvent;
		public event System.Action<AppInfo> OnAppListSelectedEvent;
		public event System.Action<Guid> OnAuthSuccessEvent;
		public event System.Action OnAuthFailedEvent;
		public event System.Action OnKeepAliveSuccessEvent;
		public event System.Action OnKeepAliveFailedEvent;
		public event System.Action OnDisconnectedEvent;
		public event System.Action OnResetEvent;
		public event System.Action OnWifiDisableEvent;
		public event System.Action<bool> OnManagerResumedEvent;

		//////// Main Propeties //////////

		Dictionary<string, AppInfo> mAppList;
		Dictionary<string, IconInfo> mIconList;
		Dictionary<string, Texture2D> mTextureList;
		/// <summary>
		/// Icon bytes from AddAppTexture wait here until FixedUpdate turns them into textures, so
		/// Texture2D creation happens on the main loop.
		/// </summary>
		Queue<KeyValuePair<Guid, byte[]>> mReceivedTextureQueue;

		StateMachine<StateBase> mStateMachine;
		/// <summary>
		/// State names requested through ChangeState, including ones requested from the receiver
		/// thread. They are applied one per FixedUpdate, so CurrentName keeps the old state until
		/// that step runs.
		/// </summary>
		volatile System.Collections.Generic.Queue<string> mStateQueue;
		/// <summary>
		/// Server commands that passed the GUID check. Each waits here until FixedUpdate runs it
		/// against whatever state is current at that step.
		/// </summary>
		volatile System.Collections.Generic.Queue<CommandQueue> mCommandQueue;
		volatile System.Collections.Generic.Queue<string> mGATrackingQueue;

		public UDPSender Sender
		{ 
			get; 
			private set; 
		}

		public bool IsConnected
		{ 
			get; 
			private set; 
		}

		public bool IsConnectable
		{ 
			// True only while the state machine's current state is "Beacon". A change that is
			// queued but not yet applied is not reflected.
			get { return mStateMachine.CurrentName.Equals("Beacon"); }
		}

		/// <summary>
		/// Set at the end of Start. ClientReceiver reads it on resume so it only reopens its socket
		/// after the manager has set up the network.
		/// </summary>
		private static bool isInitialized = false;

		public static bool IsInitialized
		{ 
			get { return isInitialized;}
		}

		public Dictionary<string, AppInfo> AppList
		{ 
			get { return mAppList; }
		}

		public Dictionary<string, IconInfo> IconList
		{ 
			get { return mIconList; }
		}

		public Dictionary<string, Texture2D> TextureList
		{ 
			get { return mTextureList; }
		}

		////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Init this Instance.
		/// </summary>
		protected override void Init()
		{
			Application.targetFrameRate = 60;

			// Loads the user settings from PlayerPrefs before any other setup reads them.
			ClientProperty.Init();

			// set start orientation
			mLastOrientation = Screen.orientation;

			mStateMachine = new StateMachine<StateBase>();

			mAppList = new Dictionary<string, AppInfo>();
			mIconList = new Dictionary<string, IconInfo>();
			mTextureList = new Dictionary<string, Texture2D>();
			mStateQueue = new Queue<string>();
			mCommandQueue = new Queue<CommandQueue>();
			mReceivedTextureQueue = new Queue<KeyValuePair<Guid, byte[]>>();
			mGATrackingQueue = new Queue<string>();
		}

		private void Start()
		{
			// Must run before StartReceiver, because it picks the local IP and the port that the
			// receiver then binds.
			ClientNetworkUtil.Init();

			mStateMachine.Add("Beacon", new StateBeacon());
			mStateMachine.Add("Pairing", new StatePairing());
			mStateMachine.Add("Connected", new StateConnected());
			// States are registered before Init. "Beacon" is only entered at the first
			// FixedUpdate, because ChangeState below just queues it.
			mStateMachine.Init();

			// start Receiver Thread
			Singleton<ClientReceiver>.Instance.StartReceiver();
			ChangeState("Beacon");

			isInitialized = true;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		/// 

		void FixedUpdate()
		{
			// The current state updates first. A command dequeued in the same step as a state
			// change therefore executes under the state that was current before the change.
			mStateMachine.OnUpdate();

			// execute command / 
			if (mCommandQueue.Count > 0)
			{
				CommandQueue c = mCommandQueue.Dequeue();
				ExecuteCommandFromServer_Impl(c.type, c.args);
			}

			if (mReceivedTextureQueue.Count > 0)
			{
				var tex = mReceivedTextureQueue.Dequeue();
				AddAppTexture_Impl(tex.Key, tex.Value);
			}

			// change state
			if (mStateQueue.Count > 0)
			{
				string state = mStateQueue.Dequeue();
				mStateMachine.Change(state);
			}

			if (mGATrackingQueue.Count > 0)
			{
				Native.TrackPageView(mGATrackingQueue.Dequeue());
			}
		}

		void Update()
		{
			UpdateClientOrientation();
		}

		//////// Client Core Utilities /////////

		public void ChangeState(string state)
		{
			// Deferred so that callers on the receiver thread never switch states directly. The
			// switch happens in the next FixedUpdate that reaches this item.
			mStateQueue.Enqueue(state);
		}

		public bool HasError()
		{
			return false;
		}

		/// <summary>
		/// Connect to server by IP.
		/// This method is for App List Selection
		/// </summary>
		/// <param name="appInfo">Server app info</param>
		public void Connect(AppInfo appInfo)
		{
			// create request queue
			Sender = new UDPSender();
			// Each Connect replaces the previous sender with a new one aimed at the chosen app's
			// ip and port.
			Sender.Init(appInfo.ip, appInfo.port);
			// change state by event publish
			OnAppListSelected(appInfo);
		}

		/// <summary>
		/// Reconnect to server.
		/// This method is for the connection retry in timeout
		/// </summary>
		public void Reconnect(AppInfo appInfo)
		{
			// Goes straight to "Connected" without pairing again. It relies on connectedApp and
			// serverGuid still holding the earlier session, as after ResumeConection.
			Sender = null;
			Sender = new UDPSender();
			Sender.Init(appInfo.ip, appInfo.port);
			ChangeState("Connected");
		}

		public void Disconnect()
		{
			try
			{
				// Only states that provide a disconnect service send a request. A
				// KeyNotFoundException from the lookup is logged rather than propagated.
				var service = mStateMachine.Current.GetService<UDPDisconnectRequestService>();
				if (service != null)
					service.Request();
			}
			catch (System.Collections.Generic.KeyNotFoundException)
			{
				ClientLog.Info(ClientLog.TAG.Manager, "ClientManager Service/State is not found currently");
			}
		}

		/// <summary>
		/// STATE to STATE-BEACON
		/// </summary>
		public void Reset()
		{
			// Clears the session identity and the app list but leaves the icon and texture tables.
			// Because the Beacon change is only queued, subscribers of OnResetEvent still see the
			// old state name.
			Sender = null;
			ClientProperty.connectedApp = default(AppInfo);
			ClientProperty.serverGuid = default(Guid);

			mAppList.Clear();

			IsConnected = false;

			ChangeState("Beacon");
			OnReset();
		}

		/// /////////////////////////////////////
		/// Event from PacketFilter
		/// ///////////////////////////////////

		public void DispatchEvent(ServerPacketType type, params System.Object[] args)
		{
			// Called from the ClientReceiver thread. The current state first gets the numeric
			// packet type as a one-shot event, then the manager's own handling runs.
			ClientLog.Info(ClientLog.TAG.Manager, "ClientManager DispatchEvent");
			// One Shot Event for State Machine
			mStateMachine.Current.OnOneShotEvent((int)type, args);

			// Event for Observer
			OnLocalEvent(type, args);
		}

		/// <summary>
		/// /////////////////////////////////////////
		/// /////////////////////////////////////////
		/// Here is insider methods
		/// /////////////////////////////////////////
		/// /////////////////////////////////////////
		/// </summary>

		/// /////////////////////////////////////
		/// /////////////////////////////////////
		///  OBSERVER
		/// EVENT : State Machine -> Event -> This method
		/// /////////////////////////////////////
		/// /////////////////////////////////////
		void OnLocalEvent(ServerPacketType type, params System.Object[] args)
		{
			switch (type)
			{
				case ServerPacketType.APP_INFO:
				{
					// Packet types with no case here, such as RES_ICON_CHUNK, reach only the state
					// machine's one-shot handler.
					AppInfo appInfo = (AppInfo)args[0];
					AddAppList(appInfo);
					break;
				}

				case ServerPacketType.WAIT_FOR_AUTH:
				{
					CheckAuth((Guid)args [0], (Guid)args [1]);
					break;
				}

				case ServerPacketType.ACK:
				{
					break;

				}

				case ServerPacketType.NCK:
				{
					break;
				}

				case ServerPacketType.COMMAND:
				{
					// AUTH TEST
					if (IsAcceptableCommand((Guid)args [1]))
					{
						ExecuteCommandFromServer((ServerCommandType)(int)args [0], args [2]);
					}
					break;
				}

				case ServerPacketType.DISCONNECT:
				{
					OnDisconnected();
					break;
				}

				case ServerPacketType.RES_HAS_ICON:
				{
					AddAppIconList((IconInfo)args [0]);
					break;
				}

				default:
					break;
			}
		}

		void AddAppList(AppInfo appInfo)
		{
			lock (mAppList)
			{
				ClientLog.Info(ClientLog.TAG.Manager, "ClientManager AddAppList");
				// The key joins name and ip, so one app name on two hosts gives two entries. A
				// repeat from the same host overwrites the stored info with the newest one.
				var appName = appInfo.appName + ":" + appInfo.ip;

				if (!mAppList.ContainsKey(appName))
				{
					mAppList.Add(appName, appInfo);
				}
				else
				{
					mAppList[appName] = appInfo;
				}
			}
			// Raised outside the lock, passing the live dictionary rather than a snapshot.
			OnAppListUpdated();
		}

		void AddAppIconList(IconInfo iconInfo)
		{
			lock (mIconList)
			{
				ClientLog.Info(ClientLog.TAG.Manager, "ClientManager AddAppIconList");
				var appName = iconInfo.appInfo.appName + ":" + iconInfo.appInfo.ip;
				// Unlike the app list, the first icon info for a key is kept and later ones are
				// ignored.
				if (!mIconList.ContainsKey(appName))
				{
					mIconList.Add(appName, iconInfo);
				}
			}
		}

		public void AddAppTexture(Guid guid, byte[] buffer)
		{
			var tex = new KeyValuePair<Guid, byte[]>(guid, buffer);
			mReceivedTextureQueue.Enqueue(tex);
		}

		void AddAppTexture_Impl(Guid guid, byte[] buffer)
		{
			// The buffer matches an app by its temporaryGuid. Each match gets a texture under the
			// same name:ip key used by the app list and raises the update event.
			foreach (var it in mIconList)
			{
				IconInfo info = it.Value;
				if (!GuidUtil.IsSame(info.appInfo.temporaryGuid,guid))
					continue;

				Texture2D texture = IconInfo.GetTexture(buffer, it.Value.textureSize, it.Value.format);
				var textureName = it.Value.appInfo.appName + ":" + it.Value.appInfo.ip;
				if (!mTextureList.ContainsKey(textureName))
				{
					mTextureList.Add(textureName, texture);
				}
				else
				{
					mTextureList[textureName] = texture;
				}
				ClientLog.Info(ClientLog.TAG.Manager, "ClientManager AddAppTexture Icon texture received");
				OnIconTextureUpdated();
			}
		}

		/// //////////////////
		/// AUTH FUNCTION = START!!!
		/// /////////////////

		/// <summary>
		/// Check AUTH CODE
		/// </summary>
		/// <param name="clientGuid"></param>
		/// <param name="serverGuid"></param>
		void CheckAuth(Guid clientGuid, Guid serverGuid)
		{
			// The check passes when the client GUID echoed in the packet equals this client's own
			// GUID. The server GUID is stored only on success.
			if (!ClientProperty.clientGuid.Equals(clientGuid))
			{
				ClientLog.Error(ClientLog.TAG.Manager, "AUTH FAILED");

				// auth failed action
				OnAuthFailed();
			}
			else
			{
				ClientLog.Info(ClientLog.TAG.Manager, "CLI AUTH SUCCESS");

				// auth success action
				OnAuthSuccess(serverGuid);
			}
		}

		bool IsAcceptableCommand(Guid serverGuid)
		{
			if (ClientProperty.serverGuid.Equals(serverGuid))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Executes the command from server.
		/// 
		/// FIXED TIMESTEP: Queue the Command 
		/// </summary>
		/// <param name="type">Command Type.</param>
		/// <param name="args">Arguments.</param>
		void ExecuteCommandFromServer(ServerCommandType type, params System.Object[] args)
		{
			var command = new CommandQueue(type, args);

			mCommandQueue.Enqueue(command);
			ClientLog.Info(ClientLog.TAG.Manager, "Command Queued =================================");
		}

		void ExecuteCommandFromServer_Impl(ServerCommandType type, params System.Object[] args)
		{
			// Commands are dropped silently when the current state has no execution service or the
			// service is disabled.
			CommandExecutionService service = mStateMachine.Current.GetService<CommandExecutionService>();
			if (service == null)
				return;

			if (!service.IsServiceEnabled())
				return;

			service.Execute(type, args);
		}

		/// <summary>
		/// /////////////////////////////////////////
		/// /////////////////////////////////////////
		/// PUBLIC interface
		/// /////////////////////////////////////////
		/// /////////////////////////////////////////
		/// </summary>

		/// /////////////////////////////////////
		/// /////////////////////////////////////
		///  OBSERVER
		/// EVENT : Trigger Event functions
		/// /////////////////////////////////////
		/// /////////////////////////////////////

		public void OnAppListUpdated()
		{
			if (OnAppListUpdatedEvent != null)
				OnAppListUpdatedEvent(mAppList);
		}

		public void OnIconTextureUpdated()
		{
			if (OnIconTextureUpdatedEvent != null)
				OnIconTextureUpdatedEvent(mTextureList);
		}

		public void OnAppListSelected(AppInfo appInfo)
		{
			ClientProperty.connectedApp = appInfo;

			if (OnAppListSelectedEvent != null)
				OnAppListSelectedEvent(appInfo);

			ClientLog.Info(ClientLog.TAG.Manager, "CLI Pairing Start =================================");
			ChangeState("Pairing");
		}

		public void OnAuthSuccess(Guid guid)
		{
			// Stored before the event fires so that subscribers and later COMMAND checks see the
			// new server GUID.
			ClientProperty.serverGuid = guid;

			if (OnAuthSuccessEvent != null)
				OnAuthSuccessEvent(guid);		

			ClientLog.Info(ClientLog.TAG.Manager, "Auth Success =================================");
			ClientLog.Info(ClientLog.TAG.Manager, "GUID " + ClientProperty.clientGuid + " " + ClientProperty.serverGuid);

			ChangeState("Connected");
			IsConnected = true;

			// Spaces are stripped from the app name, so "My App" is tracked as "/connect/MyApp".
			mGATrackingQueue.Enqueue("/connect/" + ClientProperty.connectedApp.appName.Replace(" ", string.Empty));
		}

		public void OnAuthFailed()
		{
			if (OnAuthFailedEvent != null)
				OnAuthFailedEvent();

			ClientLog.Info(ClientLog.TAG.Manager, "Auth Failed =================================");
		}

		public void OnKeepAliveSuccess()
		{
			if (OnKeepAliveSuccessEvent != null)
				OnKeepAliveSuccessEvent();

			ClientLog.Info(ClientLog.TAG.Manager, "Keep Alive =================================");
		}

		public void OnKeepAliveFailed()
		{
			if (OnKeepAliveFailedEvent != null)
				OnKeepAliveFailedEvent();

			ClientLog.Info(ClientLog.TAG.Manager, "Keep Alive Failed =================================");
		}

		public void OnDisconnected()
		{
			if (OnDisconnectedEvent != null)
				OnDisconnectedEvent();

			// Subscribers are told first, then the session is cleared and Beacon is queued.
			Reset();
			ClientLog.Info(ClientLog.TAG.Manager, "Disconneted =================================");
		}

		public void OnReset()
		{
			if (OnResetEvent != null)
				OnResetEvent();
		}

		public void OnWifiDisable()
		{
			if (OnWifiDisableEvent != null)
				OnWifiDisableEvent();
		}

		public void OnManagerResumed()
		{
			// Read before any queued change is applied. After a Reset in the resume path this can
			// still report the pre-reset state.
			bool isBeacon = mStateMachine.CurrentName.Equals("Beacon");
			if (OnManagerResumedEvent != null)
				OnManagerResumedEvent(isBeacon);

			if (isBeacon)
				mAppList.Clear();
		}

		/// ////////////////////////////////////////
		/// Orientation State Management

		private UnityEngine.ScreenOrientation mLastOrientation;

		public void UpdateClientOrientation()
		{
			UnityEngine.ScreenOrientation currentOrientation = UnityEngine.Screen.orientation;

			// apply client property
			UnityEngine.Screen.orientation = (ClientProperty.useAutoRotation) ?
				UnityEngine.ScreenOrientation.AutoRotation :
				currentOrientation;

			// check landscape/portrait orientation
			UnityEngine.ScreenOrientation layoutOrientation = (UnityEngine.Screen.width < UnityEngine.Screen.height) ?
				UnityEngine.ScreenOrientation.Portrait :
				UnityEngine.ScreenOrientation.LandscapeLeft;

			if (layoutOrientation != mLastOrientation)
			{
				// interrupt UI layout event
				Singleton<Client.UI.UIManager>.Instance.OnOrientationChanged(layoutOrientation);
				mLastOrientation = layoutOrientation;
			}
		}

		public void UpdateSettingsFromServer()
		{
		}

		/// ///////////////////////////////////////
		/// callbacked from PauseController by Main Activity
		/// 
		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				if (this != null)
				{
					// With resume enabled, the receiver keeps the session data in PlayerPrefs.
					// Otherwise the server is told to disconnect, the state is reset and any open
					// dialog is closed.
					if (ClientProperty.useConnectionResume)
					{
						ClientLog.Info(ClientLog.TAG.Manager, "Save Connection =================================");
						SaveConnection();

					}
					else
					{
						ClientLog.Info(ClientLog.TAG.Manager, "Disconnect due to PAUSE =================================");
						Disconnect();
						Reset();

						if (Singleton<UI.UIManager>.Instance.IsDialogOpened())
							Singleton<UI.UIManager>.Instance.CloseDialog(UI.Dialog.Result.None);
					}
				}
			}
			else
			{
				if (this != null)
				{
					if (ClientProperty.useConnectionResume)
					{
						ClientLog.Info(ClientLog.TAG.Manager, "Load Connection =================================");
						// Restores connectedApp only if a save exists and is less than an hour
						// old. Otherwise the session is dropped exactly as on pause.
						if (ResumeConection())
						{
							Reconnect(ClientProperty.connectedApp);
						}
						else
						{
							ClientLog.Info(ClientLog.TAG.Manager, "Disconnect due to resume time has expired =================================");
							Disconnect();
							Reset();

							if (Singleton<UI.UIManager>.Instance.IsDialogOpened())
								Singleton<UI.UIManager>.Instance.CloseDialog(UI.Dialog.Result.None);
						}
					}
				}
				// Runs on every resume, whichever path was taken above.
				OnManagerResumed();
			}
		}

		private void SaveConnection()
		{
			// Nothing is saved unless authentication has succeeded, so pausing during pairing
			// leaves the previous save in place.
			if (IsConnected)
			{
				PlayerPrefs.SetString("SAVED_APP_NAME", ClientProperty.connectedApp.appName);
				PlayerPrefs.SetString("SAVED_APP_HOST", ClientProperty.connectedApp.hostName);
				PlayerPrefs.SetString("SAVED_APP_IP", ClientProperty.connectedApp.ip);
				PlayerPrefs.SetInt("SAVED_APP_PORT", ClientProperty.connectedApp.port);
				PlayerPrefs.SetString("SAVED_APP_DATE", DateTime.Now.ToString());
				PlayerPrefs.SetInt("SAVED_APP_FLAG", 1);
				PlayerPrefs.Save();
			}
		}

		private bool ResumeConection()
		{
			bool isResumable = false;

			// A missing flag reads as 1, but then the date is empty and the resume fails. The flag
			// is cleared before checking, so each save supports only one resume.
			if (PlayerPrefs.GetInt("SAVED_APP_FLAG", 1) == 1)
			{
				PlayerPrefs.SetInt("SAVED_APP_FLAG", 0);
				PlayerPrefs.Save();

				string savedDate = PlayerPrefs.GetString("SAVED_APP_DATE", string.Empty);
				if (!string.IsNullOrEmpty(savedDate))
				{
					DateTime oldDate;
					if (DateTime.TryParse(savedDate, out oldDate))
					{
						TimeSpan compare = DateTime.Now - oldDate;
						// Resumable only when under one hour has passed. For example, 45 minutes
						// gives Days 0 and Hours 0 and is accepted, while 1 hour 10 minutes gives
						// Hours 1 and is rejected.
						if (compare.Days < 1 && compare.Hours < 1)
						{
							isResumable = true;
						}
					}
				}
				else
				{
					isResumable = false;
				}

				if (isResumable)
				{
					ClientProperty.connectedApp = new AppInfo
					{
						appName = PlayerPrefs.GetString("SAVED_APP_NAME", string.Empty),
						hostName = PlayerPrefs.GetString("SAVED_APP_HOST", string.Empty),
						ip = PlayerPrefs.GetString("SAVED_APP_IP", string.Empty),
						port = PlayerPrefs.GetInt("SAVED_APP_PORT", 0)
					};
				}
			}
			return isResumable;
		}

		void OnApplicationQuit()
		{
			// Closes the socket and ends the background thread before the native process call.
			Singleton<ClientReceiver>.Instance.StopReceiver();

			if (!ClientProperty.isDebug)
			{
				Native.ProcessKillCommit();
			}
		}
	}
}
