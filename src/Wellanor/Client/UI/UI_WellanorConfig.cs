/*
 * Drives a Unity screen that lists apps found on the network, connects to one on tap, shows the
 * connection state, and hosts a small panel of sound, vibration and auto-rotation toggles.
 * ClientManager callbacks only copy data or raise bool flags, and Update drains those flags on the
 * main thread into the *_Impl handlers that touch the UI. Startup runs as a chain: PlayOpening
 * plays the ring animation, OpenHeader shows the buttons, IsOpeningPlayed is set, and only then
 * can the first non-empty app list open the scroll list and move the ring. Two scroll views, one
 * per orientation, both receive every added app and icon, while m_ScrollViewActive points at the
 * one shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Wellanor.Util;

namespace Wellanor.Client.UI
{
	/// <summary>
	/// Screen controller derived from UIControllerBase; its Open and Close only set visibility,
	/// while PlayOpening starts the opening sequence.
	/// </summary>
	public class UI_WellanorConfig : UIControllerBase
	{

		#region Prefab field

		/// <summary>
		/// Sound, vibration and rotation toggles; their parents are scaled for the panel open and
		/// close animations, and UpdateButtonScale lays the sprites out in a column or a row.
		/// </summary>
		[SerializeField]
		private UISprite m_Sound;
		
		[SerializeField]
		private UISprite m_Vibe;
		
		[SerializeField]
		private UISprite m_Rotate;

		/// <summary>
		/// Dimming backdrop behind the config panel; its alpha is tweened between 0 and 192 and it
		/// is hidden once the panel closes.
		/// </summary>
		[SerializeField]
		private UISprite m_Back;
		[SerializeField]
		private GameObject m_Header;

		/// <summary>
		/// Not serialized: SwitchScrollView sets it to the portrait or landscape view, so it stays
		/// null until Start calls SwitchScrollViewOrientation, and every handler that uses it
		/// depends on that having run.
		/// </summary>
		private ScrollViewController m_ScrollViewActive;

		[SerializeField]
		private ScrollViewController m_ScrollViewPortrait;

		[SerializeField]
		private ScrollViewController m_ScrollViewLandscape;

		[SerializeField]
		private UILabel m_ConnectedLabel;

		[SerializeField]
		private UILabel m_ConnectedHost;

		[SerializeField]
		private UILabel m_SSIDLabel;

		[SerializeField]
		private UITexture m_ConnectedAppIcon;

		[SerializeField]
		private UISprite m_ConfigButton;

		[SerializeField]
		private UISprite m_NetworkButton;

		[SerializeField]
		private NetworkOrbit m_NetworkOrbit;

		[SerializeField]
		private ConnectionStatus m_ConnectionStatus;

		[SerializeField]
		private RingIndicator m_RingIndicator;

		[SerializeField]
		private Punicon m_Punicon;

		#endregion

		/// <summary>
		/// Layout factor set by UpdateButtonScale: 1.0 in portrait, 1.5 otherwise.
		/// </summary>
		private float mButtonScale = 1.0f;

		#region Field

		[SerializeField]
		private GameObject m_ConfigPanelRoot;

		/// <summary>
		/// True only after the open animation's last tween completes; OnClick uses it to choose
		/// between opening and closing the panel.
		/// </summary>
		private bool mConfigPanelOpened = false;

		/// <summary>
		/// Guards the open and close animations so a second tap during a tween is ignored; cleared
		/// by the final tween callback.
		/// </summary>
		private bool mConfigPanelMoving = false;

		/// <summary>
		/// Set once an upward ring move completes; until then the orientation handler changes the
		/// ring's scale but not its position.
		/// </summary>
		private bool mIsInitAnimationFinished = false;

		private bool mIsKeepAliveFailed = false;

		/// <summary>
		/// This view's own connected state, set at the end of OnAuthSuccess_Impl and cleared on
		/// disconnect or reset; it gates app and icon refreshes and orientation handling.
		/// </summary>
		private bool mIsConnected = false;

        /// <summary>
        /// Raised by the ClientManager app list callback and by the 2 second poll; Update clears it
        /// and adds the stored apps to the scroll views.
        /// </summary>
        private bool mAppListUpdateRequested = false;
		
        /// <summary>
        /// Latest copy of the app list from ClientManager, replaced by a new dictionary on each
        /// callback under lock(this).
        /// </summary>
        private Dictionary<string, AppInfo> mAppList;
		
        private bool mIconListUpdateRequested = false;
		
        /// <summary>
        /// Icon textures by the same keys as mAppList, replaced on each callback;
        /// OnAuthSuccess_Impl also looks up the connected app's icon here.
        /// </summary>
        private Dictionary<string, Texture2D> mIconList;

		// request on sub thread
		private bool mAuthSuccessEventRequested = false;
		private bool mAuthFailedEventRequested = false;
		private bool mDisconnectedEventRequested = false;
		private bool mKeepAliveFailedEventRequested = false;
		private bool mKeepAliveSuccessEventRequested = false;
		private bool mResetEventEventRequested = false;
		private bool mWifiDisableEventEventRequested = false;
		private bool mManagerResumedEventRequested = false;
		/// <summary>
		/// Argument of the last manager resume callback; true makes OnManagerResumed_Impl clear the
		/// app lists, after which it is reset to false.
		/// </summary>
		private bool requireCleaningAtResume;

        /// <summary>
        /// Becomes true when the ring's open animation completes and false on disconnect or reset;
        /// OpenDisconnectDialog refuses to open before it.
        /// </summary>
        private bool mIsDisconnectable = false;

        /// <summary>
        /// Set by the first OpenComponentsCoroutine run; before that, orientation changes do not
        /// switch the scroll view.
        /// </summary>
        private bool mIsInitialized = false;

        /// <summary>
        /// Set by the first non-empty app list pass so OpenComponents runs only once; OnCloseConfig
        /// also uses it to decide whether the list shows.
        /// </summary>
        private bool mIsAppFound = false;

        private bool mIsResetOnResume = false;

        /// <summary>
        /// Orientation from the last handled change, used by MoveCenterRing; it is not updated
        /// while connected.
        /// </summary>
        private ScreenOrientation mCachedOrientation;
        public ScreenOrientation CachedOrientation
        {
        	get { return this.mCachedOrientation; }
        }
		#endregion

        void Awake()
        {
            // Orientation is inferred from the screen size: 1920x1080 gives Landscape, and a
            // square screen counts as Portrait because the comparison is strict.
            mCachedOrientation = Screen.width > Screen.height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
        }

		void Start ()
		{

            // Created before any callback is attached, since the callbacks call Clear on them.
            mAppList = new Dictionary<string, AppInfo>();
            mIconList = new Dictionary<string, Texture2D>();
			m_Back.gameObject.SetActive(false);
            m_ConnectionStatus.gameObject.SetActive(false);
			m_Punicon.gameObject.SetActive(false);
			m_Punicon.Reset();

            // Recomputed in case the screen changed since Awake; the scroll view choice below uses
            // this value.
            mCachedOrientation = Screen.width > Screen.height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

            m_ScrollViewPortrait.SetDefaultPosition();
            m_ScrollViewLandscape.SetDefaultPosition();
            // Picks m_ScrollViewActive before both views are deactivated on the next lines, so the
            // reference is set while nothing is shown yet.
            SwitchScrollViewOrientation(mCachedOrientation);

			m_ScrollViewPortrait.gameObject.SetActive(false);
			m_ScrollViewLandscape.gameObject.SetActive(false);
            m_ConfigButton.gameObject.SetActive(false);
            m_NetworkButton.gameObject.SetActive(false);
            m_ConnectionStatus.gameObject.SetActive(false);

			// -------------------<AppInfo Handler>-------------------
			// --------------<AppInfoEventCallbackHandler>--------------
            ClientManager.Instance.OnAppListUpdatedEvent += delegate(Dictionary<string, AppInfo> appList)
            {
                // Nested locks take the source list and then this object; OnAppListUpdated_Impl
                // enumerates mAppList under lock(this), so the swap cannot land in the middle of
                // that loop. The copy keeps later changes to ClientManager's dictionary out of
                // this view.
                lock (appList)
                lock (this)
                {
                    mAppList.Clear();
                    mAppList = new Dictionary<string, AppInfo>(appList);
                }
                // While connected the data is stored but no redraw is requested; the 2 second app
                // poll also pauses, so the list is redrawn only after disconnecting.
                if (!mIsConnected)
                {
                    mAppListUpdateRequested = true;
                }
            };
			
            ClientManager.Instance.OnIconTextureUpdatedEvent += delegate(Dictionary<string, Texture2D> iconList)
            {
                lock (iconList)
                lock (this)
                {
                    mIconList.Clear();
                    mIconList = new Dictionary<string, Texture2D>(iconList);
                }
                if (!mIsConnected)
                {
                    mIconListUpdateRequested = true;
                }
            };
			
            // This and the following callbacks only raise a flag; the guid is ignored and the UI
            // work happens in Update.
            ClientManager.Instance.OnAuthSuccessEvent += delegate(Guid guid)
            {
				mAuthSuccessEventRequested = true;
            };
			
            ClientManager.Instance.OnAuthFailedEvent += delegate()
            {
                mAuthFailedEventRequested = true;
            };
			
            ClientManager.Instance.OnDisconnectedEvent += delegate()
            {
                mDisconnectedEventRequested = true;
            };
			
            ClientManager.Instance.OnKeepAliveFailedEvent += delegate()
            {
                mKeepAliveFailedEventRequested = true;
            };
			
            ClientManager.Instance.OnKeepAliveSuccessEvent += delegate()
            {
                mKeepAliveSuccessEventRequested = true;
            };
			
            ClientManager.Instance.OnResetEvent += delegate()
            {
                mResetEventEventRequested = true;
            };
			
            ClientManager.Instance.OnWifiDisableEvent += delegate()
            {
                mWifiDisableEventEventRequested = true;
            };

			// The state value is kept for OnManagerResumed_Impl, which reads it when Update
			// handles the flag.
			ClientManager.Instance.OnManagerResumedEvent += delegate(bool state)
			{
				mManagerResumedEventRequested = true;
				requireCleaningAtResume = state;
			};

			// -------------<UIControllerEventCallbackHandler>-------------
			UIManager.Instance.OnOrientarionChangedUIEvent += delegate(ScreenOrientation orientation)
            {
                // Layout follows rotation only while disconnected; a rotation during a connection
                // is not recorded in mCachedOrientation and takes effect only at the next change
                // after disconnecting.
                if (!mIsConnected)
                {
                    if (orientation == ScreenOrientation.Portrait)
                    {
                        // Portrait puts the ring at (0, 240) at 0.65 scale; landscape puts it at
                        // (-450, 0) at full scale.
                        m_ScrollViewActive.SetDefaultPosition();
                        if (mIsInitAnimationFinished)
                        {
                            m_RingIndicator.transform.localPosition = new Vector3(0, 240.0f, 0);
                        }
                        m_RingIndicator.transform.localScale = Vector3.one * 0.65f;
                    }
                    else if (orientation == ScreenOrientation.Landscape)
                    {
                        m_ScrollViewActive.SetDefaultPosition();
                        if (mIsInitAnimationFinished)
                        {
                            m_RingIndicator.transform.localPosition = new Vector3(-450.0f, 0, 0);
                        }
                        m_RingIndicator.transform.localScale = Vector3.one;
                    }
                    UpdateButtonScale(orientation);
                    // Until OpenComponentsCoroutine sets mIsInitialized, m_ScrollViewActive keeps
                    // the view chosen in Start even after a rotation.
                    if (mIsInitialized)
                    {
                        SwitchScrollViewOrientation(orientation);
                    }
                    mCachedOrientation = orientation;
                }
            };
			
            // Completion of the ring's open animation is what enables the disconnect dialog.
            m_RingIndicator.OnCompleteOpenRingEvent += delegate()
            {
                mIsDisconnectable = true;
            };
			
            // SSID shown at start; CheckWifiStatus keeps it current, and both polls run for the
            // object's lifetime.
            m_SSIDLabel.text = Native.GetWifiSSID();
            StartCoroutine(CheckWifiStatus());
            StartCoroutine(CheckAppIconReceived());
        }
		
        /// <summary>
        /// Every 5 seconds compares the shown SSID with the current one, updating
        /// ClientProperty.wifiSSID and the label only on change, and always requests an icon pass,
        /// even while connected.
        /// </summary>
        private IEnumerator CheckWifiStatus()
        {
            while (true)
            {
                if (m_SSIDLabel.text != Native.GetWifiSSID())
                {
                    ClientProperty.wifiSSID = Native.GetWifiSSID();
                    m_SSIDLabel.text = ClientProperty.wifiSSID;
                }
                mIconListUpdateRequested = true;
                yield return new WaitForSeconds(5.0f);
            }
        }
		
        /// <summary>
        /// Every 2 seconds while disconnected, requests both an app pass and an icon pass, so the
        /// lists are redrawn from the stored copies even without new callbacks.
        /// </summary>
        private IEnumerator CheckAppIconReceived()
        {
            while (true)
            {
                if (!mIsConnected)
                {
                    mAppListUpdateRequested = true;
                    mIconListUpdateRequested = true;
                }
                yield return new WaitForSeconds(2.0f);
            }
        }

		/// <summary>
		/// Drains the flags raised by callbacks, one handler per flag per frame, in this fixed
		/// order. Each flag is cleared before its handler runs, so a flag raised again during the
		/// handler is handled next frame. If auth success and disconnect both arrive before one
		/// frame, OnAuthSuccess_Impl runs first and sets mIsConnected, and OnDisconnected_Impl then
		/// tears the connected view back down.
		/// </summary>
		void Update()
		{
            if (mAppListUpdateRequested)
            {
                mAppListUpdateRequested = false;
                OnAppListUpdated_Impl();
            }
            if (mIconListUpdateRequested)
            {
                mIconListUpdateRequested = false;
                OnIconListUpdated_Impl();
            }

			if (mAuthSuccessEventRequested)
			{
				mAuthSuccessEventRequested = false;
				OnAuthSuccess_Impl();
			}
			
			if (mAuthFailedEventRequested)
			{
				mAuthFailedEventRequested = false;
				OnAuthFailed_Impl();
			}
			
			if (mDisconnectedEventRequested)
			{
				mDisconnectedEventRequested = false;
				OnDisconnected_Impl();
			}
			
			if (mKeepAliveFailedEventRequested)
			{
				mKeepAliveFailedEventRequested = false;
				OnKeepAliveFailed_Impl();
			}
			
			if (mKeepAliveSuccessEventRequested)
			{
				mKeepAliveSuccessEventRequested = false;
				OnKeepAliveSuccess_Impl();
			}
			
			if (mResetEventEventRequested)
			{
				mResetEventEventRequested = false;
				OnReset_Impl();
			}
			
			if (mWifiDisableEventEventRequested)
			{
				mWifiDisableEventEventRequested = false;
				OnWifiDisable_Impl();
			}
			
			if (mManagerResumedEventRequested)
			{
				mManagerResumedEventRequested = false;
				OnManagerResumed_Impl();
			}
		}
		
        /// <summary>
        /// Adds every stored app to both scroll views so an orientation switch keeps the same list.
        /// Nothing happens until the opening sequence has set IsOpeningPlayed, and an empty list
        /// neither draws nor opens the components.
        /// </summary>
        private void OnAppListUpdated_Impl()
        {
            if (!UIManager.Instance.IsOpeningPlayed)
            {
                return;
            }
            if (mAppList == null || mAppList.Count == 0)
            {
                return;
            }
            lock (this)
            {
                try
                {
                    foreach (KeyValuePair<string, AppInfo> appEntry in mAppList)
                    {
                        m_ScrollViewPortrait.AddAppList(appEntry.Key, appEntry.Value, null);
                        m_ScrollViewLandscape.AddAppList(appEntry.Key, appEntry.Value, null);
                    }
                }
                catch (InvalidOperationException e)
                {
                    // An InvalidOperationException ends this pass with a log entry; the next poll
                    // tries again.
                    ClientLog.Info(ClientLog.TAG.UI, e.Message);
                }
            }
		
            // The first pass with at least one app opens the list and moves the ring; later passes
            // only add items.
            if (!mIsAppFound)
            {
                mIsAppFound = true;
                OpenComponents();
            }
        }
		
        /// <summary>
        /// Gives each listed app its icon in both views, skipping apps with no texture yet; unlike
        /// the app pass it runs on an empty list and does not wait for the opening.
        /// </summary>
        private void OnIconListUpdated_Impl()
        {
            if (mAppList == null)
            {
                return;
            }
            lock (this)
            {
                try
                {
                    foreach (KeyValuePair<string, AppInfo> appEntry in mAppList)
                    {
                        if (mIconList.ContainsKey(appEntry.Key) == false)
                        {
                            continue;
                        }
                        Texture2D iconTexture = mIconList[appEntry.Key];
                        m_ScrollViewPortrait.AddIconList(appEntry.Key, iconTexture);
                        m_ScrollViewLandscape.AddIconList(appEntry.Key, iconTexture);
                    }
                }
                catch (InvalidOperationException e)
                {
                    ClientLog.Info(ClientLog.TAG.UI, e.Message);
                }
            }
        }
		
        /// <summary>
        /// Switches from the list to the connected view: hides backdrop and list, fills name and
        /// host, shows the status widget and moves the ring down. mIsConnected is set last.
        /// </summary>
        private void OnAuthSuccess_Impl()
        {
			m_Back.gameObject.SetActive(false);
            m_ScrollViewActive.Hide();
				
            // The host name is preferred; an empty or null host name falls back to the IP.
            string subTitle = string.IsNullOrEmpty(ClientProperty.connectedApp.hostName) ?
                        ClientProperty.connectedApp.ip : ClientProperty.connectedApp.hostName;
            m_ConnectedLabel.text = ClientProperty.connectedApp.appName;
            m_ConnectedHost.text = subTitle;
				            
            // The icon is looked up by appName + ":" + ip; with no texture under that key the icon
            // object is hidden and its texture cleared.
            string iconKey = ClientProperty.connectedApp.appName + ":" + ClientProperty.connectedApp.ip;
            Texture2D iconTexture;
            lock (this)
                mIconList.TryGetValue(iconKey, out iconTexture);
            if (iconTexture != null)
            {
                m_ConnectedAppIcon.mainTexture = iconTexture;
                m_ConnectedAppIcon.SetDirty();
                m_ConnectedAppIcon.gameObject.SetActive(true);
            }
            else
            {
                m_ConnectedAppIcon.mainTexture = null;
                m_ConnectedAppIcon.gameObject.SetActive(false);
            }
				
            m_ConnectionStatus.gameObject.SetActive(true);
            m_ConnectionStatus.Connect(null);

            // Starts the status widget at zero scale and grows it to full size over 0.3 seconds.
            m_ConnectionStatus.gameObject.transform.localScale = Vector3.zero;
            Hashtable argsStatus = iTween.Hash(
                 "scale", Vector3.one,
                 "islocal", true,
                 "time", 0.3f,
                 "easetype", iTween.EaseType.easeInBack,
                 "oncomplete", (Action)(delegate()
                    {
                    }));
            iTween.ScaleTo(m_ConnectionStatus.gameObject , argsStatus);

            m_RingIndicator.Show();
            m_RingIndicator.HideSearchStatus();
            m_RingIndicator.ChangeState(RingIndicator.State.Connected);
			m_Punicon.gameObject.SetActive(true);
			m_Punicon.Reset();
			
            // false moves the ring to its lower position; that path does not touch
            // mIsInitAnimationFinished.
            MoveCenterRing(false);
            UpdateNetworkButton(true);
            mIsConnected = true;
        }
		
        /// <summary>
        /// On failed authentication, hides the list and shows an error dialog. Whatever closes it,
        /// the status widget's disconnect animation runs first, and its callback then disconnects
        /// and resets ClientManager and restores the list and a waiting ring.
        /// </summary>
        private void OnAuthFailed_Impl()
        {
            m_ScrollViewActive.Hide();
            SoundManager.Instance.PlaySE("ERROR");
			
            {
                UIManager.Instance.OpenDialog(
                    Dialog.Type.OK,
                    MessageManager.Instance.GetMessage(Message.Common_msg.ERR_CONNECTION),
                    MessageManager.Instance.GetMessage(Message.Common_msg.ERR_FAILED_CONNECT_APP),
                    delegate(Dialog.Result result)
                {
                    m_ConnectionStatus.Disconnect(delegate()
                    {
                        ClientManager.Instance.Disconnect();
                        ClientManager.Instance.Reset();
                        m_ScrollViewActive.Show();
                        m_RingIndicator.Show();
                        m_RingIndicator.ShowSearchStatus();
                        m_RingIndicator.ChangeState(RingIndicator.State.Wait);
                    });
                }
                );
            }
        }
		
        /// <summary>
        /// Does nothing unless this view is connected, so repeated disconnect events or a
        /// disconnect before authentication leave the UI alone.
        /// </summary>
        private void OnDisconnected_Impl()
        {
            if (!mIsConnected)
            {
                return;
            }

            // Shrinks the status widget to zero over 0.25 seconds after a 0.1 second delay.
            m_ConnectionStatus.gameObject.transform.localScale = Vector3.one;
            Hashtable argsStatus = iTween.Hash(
                 "scale", Vector3.zero,
                 "islocal", true,
                 "time", 0.25f,
                 "delay", 0.1f,
                 "easetype", iTween.EaseType.easeInBack,
                 "oncomplete", (Action)(delegate()
                    {
                    }));
            iTween.ScaleTo(m_ConnectionStatus.gameObject , argsStatus);

            // The list reappears and the label clears only once the sensor ring has closed.
            UIManager.Instance.CloseSensorRing(new Action(()=>{
                m_ScrollViewActive.Show();
                m_ConnectedLabel.text = string.Empty;
            }));
			
            UpdateNetworkButton(false);
            m_RingIndicator.Show();
            m_RingIndicator.ChangeState(RingIndicator.State.Wait);
            m_Punicon.gameObject.SetActive(false);
            m_Punicon.Reset();

            // mIsDisconnectable is cleared too, so the dialog stays blocked until the ring opens
            // again on the next connection.
            mIsConnected = false;
            mIsDisconnectable = false;
        }
		
        /// <summary>
        /// Records the failure and shows a lost-connection dialog; closing it disconnects and
        /// resets ClientManager after the status animation, without restoring the list here.
        /// </summary>
        private void OnKeepAliveFailed_Impl()
        {
            mIsKeepAliveFailed = true;

            SoundManager.Instance.PlaySE("ERROR");
            {
                UIManager.Instance.OpenDialog(
                    Dialog.Type.OK,
                    MessageManager.Instance.GetMessage(Message.Common_msg.ERR_CONNECTION),
                    MessageManager.Instance.GetMessage(Message.Common_msg.ERR_CONNECTION_LOST),
                    delegate(Dialog.Result result)
                {
                    m_ConnectionStatus.Disconnect(delegate()
                    {
                        ClientManager.Instance.Disconnect();
                        ClientManager.Instance.Reset();
                    });
                });
            }
		}
		
        /// <summary>
        /// Clears the failure mark once keep-alive succeeds again.
        /// </summary>
        private void OnKeepAliveSuccess_Impl()
        {
            if (mIsKeepAliveFailed)
            {
                mIsKeepAliveFailed = false;
            }
        }

        /// <summary>
        /// Returns to the search layout from any state. OnDisconnected_Impl runs first and does
        /// nothing when already disconnected, which is why the connected and disconnectable flags
        /// are cleared again here. The app list is emptied, the grid is reset, and the list slides
        /// up with the ring moved to its upper position.
        /// </summary>
        private void OnReset_Impl()
        {
            OnDisconnected_Impl();
            m_ConnectionStatus.Disconnect(null);
            m_ScrollViewActive.ResetAppList();
            if (mAppList != null)
            {              
                mAppList.Clear();
            }

            mIsConnected = false;
            mIsDisconnectable = false;
			
            m_ScrollViewActive.ResetGridPosition();
            m_RingIndicator.Show();
            m_RingIndicator.ChangeState(RingIndicator.State.Wait);
            m_Punicon.gameObject.SetActive(false);
            m_Punicon.Reset();

            m_ScrollViewActive.Show();
            MoveScrollArea(true);
            MoveCenterRing(true);
            UpdateNetworkButton(false);
        }
		
		
		
        /// <summary>
        /// Only informs the user; the dialog callback does nothing.
        /// </summary>
        private void OnWifiDisable_Impl()
        {
            UIManager.Instance.OpenDialog(
                Dialog.Type.OK,
                MessageManager.Instance.GetMessage(Message.Common_msg.ERR_SETTING),
                MessageManager.Instance.GetMessage(Message.Common_msg.ERR_NO_WIFI),
                delegate(Dialog.Result result)
            {
            });
        }


		/// <summary>
		/// Clears the active view's list and the stored app list only when the resume callback
		/// passed true; mAppList then stays empty until the next app list callback fills it.
		/// </summary>
		private void OnManagerResumed_Impl()
		{
			if (requireCleaningAtResume)
			{
				m_ScrollViewActive.ResetAppList();
				if (mAppList != null)
				{              
					mAppList.Clear();
				}

				requireCleaningAtResume = false;
			}
		}
		
        #region UIControllerBase
        /// <summary>
        /// Resets visibility to the header alone, with the config panel closed and the list grid
        /// reset.
        /// </summary>
        public override void Open(Action<bool> onComplete)
        {
            this.m_Header.gameObject.SetActive(true);
            this.m_ConfigPanelRoot.SetActive(false);
            this.m_Back.gameObject.SetActive(false);
            this.m_ScrollViewActive.gameObject.SetActive(false);
            this.m_ConnectionStatus.gameObject.SetActive(false);
			
            m_ScrollViewActive.ResetGridPosition();
			
            mConfigPanelOpened = false;
        }

        /// <summary>
        /// Hides the panel, backdrop, list and status widget before passing onComplete to the base
        /// close.
        /// </summary>
        public override void Close(Action<bool> onComplete)
        {
            this.mConfigPanelOpened = false;
            this.m_ConfigPanelRoot.SetActive(false);
            this.m_Back.gameObject.SetActive(false);
            this.m_ScrollViewActive.gameObject.SetActive(false);
            this.m_ConnectionStatus.gameObject.SetActive(false);
            base.Close(onComplete);
        }
        #endregion
		
        /// <summary>
        /// Entry point of the opening chain: ring animation, then OpenHeader, then after 0.2
        /// seconds the search status and IsOpeningPlayed, which unlocks OnAppListUpdated_Impl.
        /// </summary>
        public void PlayOpening()
        {
            m_RingIndicator.PlayOpeningAnimation(OpenHeader);
        }

        void OpenHeader()
        {
            this.m_Header.gameObject.SetActive(true);
            m_ConfigButton.gameObject.SetActive(true);
            m_NetworkButton.gameObject.SetActive(true);
            m_ConnectionStatus.gameObject.SetActive(false);
            OpenSearchStatus();
        }

        void OpenSearchStatus()
        {
            StartCoroutine(OpenSearchStatusCoroutine());
        }
		
        IEnumerator OpenSearchStatusCoroutine()
        {
            yield return new WaitForSeconds(0.2f);
            m_RingIndicator.ShowSearchStatus();
            // Until this flag is set, app list passes return early, so no items appear during the
            // opening.
            UIManager.Instance.IsOpeningPlayed = true;
        }

        void OpenComponents()
        {
            StartCoroutine(OpenComponentsCoroutine());
        }
		
        /// <summary>
        /// After 0.4 seconds shows the list, slides it up, moves the ring up and starts the line
        /// drawing; the first run also marks initialization so rotations switch scroll views from
        /// then on.
        /// </summary>
        IEnumerator OpenComponentsCoroutine()
        {
            yield return new WaitForSeconds(0.4f);
            m_ScrollViewActive.Show();
            MoveScrollArea(true);
            MoveCenterRing(true);
            m_RingIndicator.StartDrawLine();
            if (!mIsInitialized)
            {            
                mIsInitialized = true;
            }
        }

		/// <summary>
		/// true slides the active list in, false slides it out.
		/// </summary>
		public void MoveScrollArea(bool isUpper)
		{
			if (isUpper)
			{
                m_ScrollViewActive.SlideIn();
            }
			else
			{
                m_ScrollViewActive.SlideOut();
			}
		}
		
        /// <summary>
        /// Show() returns the ring so MovePosition can be chained. Only the upward move reports
        /// completion, setting mIsInitAnimationFinished and showing the search status.
        /// </summary>
        public void MoveCenterRing(bool isUpper)
        {
            if (isUpper)
            {
                m_RingIndicator.Show().MovePosition(isUpper, mCachedOrientation, delegate()
                    {
                        mIsInitAnimationFinished = true;
                        m_RingIndicator.ShowSearchStatus();
                    });
            }
            else
            {
                m_RingIndicator.Show().MovePosition(isUpper, mCachedOrientation, null);
            }
        }

        #region ConfigPanel

        /// <summary>
        /// Ignored while a panel animation runs. Toggles are refreshed first so the sprites match
        /// ClientProperty when they appear. The backdrop alpha goes from 0 to 192 over 0.2 seconds
        /// while the three toggle parents grow from zero over 0.3 seconds each, started at 0, 0.1
        /// and 0.2 seconds; the rotate tween therefore ends last, at 0.5 seconds, and its callback
        /// marks the panel open.
        /// </summary>
        void OpenConfigPanel()
        {
            if (mConfigPanelMoving)
            {
                return;
            }
            mConfigPanelMoving = true;
            UpdateToggle();
            m_ConfigPanelRoot.SetActive(true);
            m_Back.gameObject.SetActive(true);
            m_ConnectionStatus.gameObject.SetActive(false);
            m_ScrollViewActive.Hide();

            Action<float> onValueUpdate = (v) =>
            {
                // Tween values are floats cast to a byte alpha, so 96.7 gives 96; the range 0 to
                // 192 keeps the cast within 0 to 255.
                Color32 color32 = m_Back.color;
                color32.a = (byte)v;
                m_Back.color = color32;
            };
            Action onComplete = () =>
            {
                m_ConfigButton.transform.localScale = Vector3.one;
            };

            Hashtable args;
            args = iTween.Hash(
                "name", "open",
                "from", 0,
                "to", 192,
                "time", 0.2f,
                "onupdate", onValueUpdate,
                "oncomplete", onComplete);
            iTween.ValueTo(m_Back.gameObject, args);

            float openTime = 0.3f;
            m_Sound.transform.parent.localScale = Vector3.zero;
            m_Vibe.transform.parent.localScale = Vector3.zero;
            m_Rotate.transform.parent.localScale = Vector3.zero;

            Hashtable args_01 = iTween.Hash(
                "scale", Vector3.one,
                "islocal", true,
                "time", openTime,
                "easetype", iTween.EaseType.easeOutBack,
                "delay", 0.0f,
                "oncomplete", (Action)(delegate()
                    {
                        m_Sound.gameObject.transform.localScale = Vector3.one;
                    }));
            iTween.ScaleTo(m_Sound.transform.parent.gameObject , args_01);

            Hashtable args_02 = iTween.Hash(
                "scale", Vector3.one,
                "islocal", true,
                "time", openTime,
                "easetype", iTween.EaseType.easeOutBack,
                "delay", 0.1f,
                "oncomplete", (Action)(delegate()
                    {
                        m_Vibe.gameObject.transform.localScale = Vector3.one;
                    }));
            iTween.ScaleTo(m_Vibe.transform.parent.gameObject , args_02);

            Hashtable args_03 = iTween.Hash(
                "scale", Vector3.one,
                "islocal", true,
                "time", openTime,
                "easetype", iTween.EaseType.easeOutBack,
                "delay", 0.2f,
                "oncomplete", (Action)(delegate()
                    {
                        m_Rotate.gameObject.transform.localScale = Vector3.one;
                        mConfigPanelMoving = false;
                        mConfigPanelOpened = true;
                    }));
            iTween.ScaleTo(m_Rotate.transform.parent.gameObject , args_03);
		
        }

        /// <summary>
        /// Reverses OpenConfigPanel with the order flipped: rotate shrinks from 0.1 seconds, vibe
        /// from 0.2, sound from 0.3, each over 0.2 seconds. The sound tween finishes last, at 0.5
        /// seconds, so its callback hides the backdrop, clears the moving and open flags and calls
        /// OnCloseConfig.
        /// </summary>
        void CloseConfigPanel()
        {
            if (mConfigPanelMoving)
            {
                return;
            }
            mConfigPanelMoving = true;
            Action<float> onValueUpdate = (v) =>
            {
                Color32 color32 = m_Back.color;
                color32.a = (byte)v;
                m_Back.color = color32;
            };

            Action onBackComplete = () =>
            {
                m_Back.gameObject.SetActive(false);
                mConfigPanelMoving = false;
                mConfigPanelOpened = false;
                OnCloseConfig();
            };

            Hashtable args;
            args = iTween.Hash(
                "name", "open",
                "from", 192,
                "to", 0,
                "time", 0.2f,
                "onupdate", onValueUpdate,
                "oncomplete", (Action)(delegate()
                    {
                    }));
            // Fades the backdrop alpha from 192 to 0 over 0.2 seconds, before any toggle has
            // finished shrinking.
            iTween.ValueTo(m_Back.gameObject, args);
			
            Hashtable args_01 = iTween.Hash(
                "scale", Vector3.zero,
                "islocal", true,
                "time", 0.2f,
                "easetype", iTween.EaseType.easeOutCubic,
                "delay", 0.3f,
                "oncomplete", onBackComplete);
            iTween.ScaleTo(m_Sound.transform.parent.gameObject , args_01);

            Hashtable args_02 = iTween.Hash(
                "scale", Vector3.zero,
                "islocal", true,
                "time", 0.2f,
                "easetype", iTween.EaseType.easeOutCubic,
                "delay", 0.2f,
                "oncomplete", (Action)(delegate()
                    {
                    }));
            iTween.ScaleTo(m_Vibe.transform.parent.gameObject , args_02);

            Hashtable args_03 = iTween.Hash(
                "scale", Vector3.zero,
                "islocal", true,
                "time", 0.2f,
                "easetype", iTween.EaseType.easeOutCubic,
                "delay", 0.1f,
                "oncomplete", (Action)(delegate()
                    {
                    }));
            iTween.ScaleTo(m_Rotate.gameObject.transform.parent.gameObject , args_03);
        }

        /// <summary>
        /// Restores what the panel hid: the status widget while connected, otherwise the list if
        /// any app has been found.
        /// </summary>
        void OnCloseConfig()
        {
            mConfigPanelMoving = false;
            m_ConfigPanelRoot.SetActive(false);
            m_Back.gameObject.SetActive(false);
            mConfigPanelOpened = false;
            if (mIsConnected)
            {
                m_ConnectionStatus.gameObject.SetActive(true);
                m_ScrollViewActive.Hide();
            }
            else
            {
                m_ConnectionStatus.gameObject.SetActive(false);
                if (mIsAppFound)
                {
                    // Show() returns the view, allowing the slide-in to be chained.
                    m_ScrollViewActive.Show().SlideIn();
                }
                else
                {
                    m_ScrollViewActive.Hide();
                }
            }
        }

        #endregion

		#region Event handler

        public void OnDrag(UIButtonDragMessage info)
        {
        }

        public void OnDragEnd(UIButtonDragMessage info)
        {
        }

        /// <summary>
        /// Items whose object name starts with AppItem_ start a connection; every other name goes
        /// through the switch, after which the config is saved and the toggles redrawn, even for
        /// ButtonConnected or an unknown name.
        /// </summary>
        public void OnClick(GameObject buttonObj)
        {
            if (buttonObj.name.StartsWith("AppItem_"))
            {
                // Taps are ignored while ClientManager is not connectable or is already connected,
                // and an item without an AppInfoContainer does nothing.
                if (!ClientManager.Instance.IsConnectable ||
                   ClientManager.Instance.IsConnected)
                {
                    return;
                }
                AppInfoContainer container = buttonObj.GetComponent<AppInfoContainer>();
                if (container == null)
                {
                    return;
                }
                AppInfo app = container.App;
                // The ring switches to Connecting and the status widget plays pairing before
                // Connect; the outcome comes back through the auth success or failure flags.
                m_RingIndicator.ChangeState(RingIndicator.State.Connecting);
                SoundManager.Instance.PlaySE("TAP");
							
                m_ConnectionStatus.Pairing(null);
                ClientManager.Instance.Connect(app);
            }
            else
            {
                switch (buttonObj.name)
                {
                    case "ButtonConnected":
                        OpenDisconnectDialog();
                        break;
                    case "ButtonConfig":
                        SoundManager.Instance.PlaySE("TAP");
                        if (!mConfigPanelOpened)
                        {
                            OpenConfigPanel();
                        }
                        else
                        {
                            CloseConfigPanel();
                        }
                        break;
                    case "ButtonSound":
                        // Each toggle flips its ClientProperty flag and plays TAP when turned on
                        // or CANCEL when turned off.
                        ClientProperty.useSound = !ClientProperty.useSound;
                        
                        SoundManager.Instance.PlaySE(ClientProperty.useSound ? "TAP" : "CANCEL");
                        break;
                    case "ButtonVibe":
                        ClientProperty.useViberate = !ClientProperty.useViberate;
                        SoundManager.Instance.PlaySE(ClientProperty.useViberate ? "TAP" : "CANCEL");
                        break;
                    case "ButtonRotate":
                        ClientProperty.useAutoRotation = !ClientProperty.useAutoRotation;
                        SoundManager.Instance.PlaySE(ClientProperty.useAutoRotation ? "TAP" : "CANCEL");
                        break;
                    default:
                        break;
                }
                ClientProperty.SaveConfig();
                UpdateToggle();
            }
        }

        /// <summary>
        /// Opens the confirm dialog only when ClientManager is connected and not connectable, this
        /// view is connected, the ring has finished opening, and the config panel is neither open
        /// nor animating.
        /// </summary>
        public void OpenDisconnectDialog()
        {	
            if (ClientManager.Instance.IsConnectable)
            {
                return;
            }
            if (!ClientManager.Instance.IsConnected)
            {
                return;
            }
				
            if (!mIsConnected)
            {
                return;
            }
				
            if (!mIsDisconnectable)
            {
                return;
            }
				
            if (mConfigPanelOpened || mConfigPanelMoving)
            {
                return;
            }
							
            {
                SoundManager.Instance.PlaySE("CONFIRM");
                // The dialog inserts the connected app's name into the confirm message. Only Yes
                // acts: after the status disconnect animation, ClientManager disconnects and
                // resets, and the list and waiting ring return.
                UIManager.Instance.OpenDialog(
                    Dialog.Type.YesNo,
                    MessageManager.Instance.GetMessage(Message.Common_msg.MSG_DISCONNECT_TITLE),
                    string.Format(MessageManager.Instance.GetMessage(Message.Common_msg.MSG_DISCONNECT_CONFIRM), ClientProperty.connectedApp.appName),
                    delegate(Dialog.Result result)
                    {
                        if (result == Dialog.Result.Yes)
                        {
                            m_ConnectionStatus.Disconnect(delegate()
                            {
                                ClientManager.Instance.Disconnect();
                                ClientManager.Instance.Reset();
                                m_ScrollViewActive.Show();
                                m_RingIndicator.Show();
                                m_RingIndicator.ChangeState(RingIndicator.State.Wait);
                            });
                        }
                    }
                );
            }
        }
		#endregion

        #region Methods

        /// <summary>
        /// Portrait uses scale 1.0 with toggles in a column at y 150, 30 and -90; other
        /// orientations use 1.5 with toggles in a row at x -240, 0 and 240. Sizes are scaled and
        /// truncated to int: toggles go from 90 to 135, the two main buttons from 118 to 177, and
        /// the orbit offset (59, -59) becomes (88.5, -88.5).
        /// </summary>
        public void UpdateButtonScale(ScreenOrientation orientation)
        {
            mButtonScale = orientation == ScreenOrientation.Portrait ? 1.0f : 1.5f;

            if (orientation == ScreenOrientation.Portrait)
            {
                m_Sound.transform.localPosition = new Vector3(0, 150, 0);
                m_Vibe.transform.localPosition = new Vector3(0, 30, 0);
                m_Rotate.transform.localPosition = new Vector3(0, -90, 0);
            }
            else
            {
                m_Sound.transform.localPosition = new Vector3(-240, 0, 0);
                m_Vibe.transform.localPosition = new Vector3(0, 0, 0);
                m_Rotate.transform.localPosition = new Vector3(240, 0, 0);
            }
						
            m_NetworkOrbit.transform.localPosition = new Vector3(59, -59, 0) * mButtonScale;
            m_NetworkOrbit.transform.localScale = Vector3.one * mButtonScale;
            m_Sound.width = (int)(90 * mButtonScale);
            m_Sound.height = (int)(90 * mButtonScale);
            m_Vibe.width = (int)(90 * mButtonScale);
            m_Vibe.height = (int)(90 * mButtonScale);
            m_Rotate.width = (int)(90 * mButtonScale);
            m_Rotate.height = (int)(90 * mButtonScale);
						
            m_ConfigButton.width = (int)(118 * mButtonScale);
            m_ConfigButton.height = (int)(118 * mButtonScale);
            m_NetworkButton.width = (int)(118 * mButtonScale);
            m_NetworkButton.height = (int)(118 * mButtonScale);
        }

        /// <summary>
        /// The connected state picks the sprite and hides the orbit; the disconnected state shows
        /// it.
        /// </summary>
        private void UpdateNetworkButton(bool isConnected)
        {
            m_NetworkButton.spriteName = isConnected ? "wellanor_ui_net_icon_r" : "wellanor_ui_wellanor_ui_net_icon_b";
            m_NetworkOrbit.gameObject.SetActive(!isConnected);
        }

        private void UpdateToggle()
        {
            m_Sound.spriteName = ClientProperty.useSound ? "btn_bgm_on" : "btn_bgm_off";
            m_Vibe.spriteName = ClientProperty.useViberate ? "btn_vib_on" : "btn_vib_off";
            m_Rotate.spriteName = ClientProperty.useAutoRotation ? "btn_rote_on" : "btn_rote_off";
        }

        /// <summary>
        /// Portrait and Landscape map directly; any other value falls back to the screen size, so a
        /// 1080x1920 screen gets the portrait view.
        /// </summary>
        public void SwitchScrollViewOrientation(ScreenOrientation orientation)
        {
            switch (orientation)
            {
                case ScreenOrientation.Portrait:
                    SwitchScrollView(true);
                    break;
                case ScreenOrientation.Landscape:
                    SwitchScrollView(false);
                    break;
                default:
                    if (Screen.width > Screen.height)
                    {
                        SwitchScrollView(false);
                    }
                    else
                    {
                        SwitchScrollView(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Activates exactly one of the two views and repoints m_ScrollViewActive at it, then
        /// resets that view's scroll and grid positions.
        /// </summary>
        private void SwitchScrollView(bool isPortrait)
        {
            m_ScrollViewActive = isPortrait ? m_ScrollViewPortrait : m_ScrollViewLandscape;
            m_ScrollViewPortrait.gameObject.SetActive(isPortrait);
            m_ScrollViewLandscape.gameObject.SetActive(!isPortrait);
            m_ScrollViewActive.ResetPosition();
            m_ScrollViewActive.ResetGridPosition();
        }
		
        /// <summary>
        /// On resume only (pauseStatus false), resets the active view's position; the null check
        /// covers a resume before Start has chosen a view. The resume is also recorded in
        /// mIsResetOnResume.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                if (m_ScrollViewActive != null)
                {
                    m_ScrollViewActive.ResetPositionOnResume();
                }
                mIsResetOnResume = true;
            }
        }

        #endregion
    }
}
