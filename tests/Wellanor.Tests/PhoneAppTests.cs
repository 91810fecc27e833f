/*
 * Integration tests that run the phone app inside the same process as the game side, Host.Server.
 * They drive the app with typed commands such as click, touch, back and wifi, and wait on the
 * results across both sides. The constructor builds the app once per process. Before every test it
 * waits until the app is back at its searching menu with no dialog and no link. Connect and
 * Disconnect pair and unpair through the app's own buttons, and tests that change shared settings,
 * the language or the game's server set them back before they end.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using UnityEngine;
using Wellanor.Client;
using Wellanor.Client.UI;
using Wellanor.Server;
using Xunit;

namespace Wellanor.Tests
{
	/// <summary>
	/// The phone app from its own start, against the game side in the same process, driven by typed commands.
	/// </summary>
	public class PhoneAppTests
	{
		/// <summary>
		/// The name of the list item for a discovered game: "AppItem_(" followed by the app name, a
		/// colon, the IP address and ")".
		/// </summary>
		private const string GameItem = "AppItem_(TestGame:127.0.0.1)";
		/// <summary>
		/// Static because xUnit makes a new instance for each test, while the app must be built
		/// only once.
		/// </summary>
		private static bool sBuilt;
		/// <summary>
		/// The same game-side ServerManager that ServerTests uses.
		/// </summary>
		private readonly ServerManager mGame = Host.Server;

		public PhoneAppTests()
		{
			// The lock keeps test instances created at the same time from building the app twice.
			lock (typeof(PhoneAppTests))
			{
				if (!sBuilt)
				{
					Host.OnLoop(() =>
					{
						UDPSender.broadcastAddress = IPAddress.Loopback;
						Application.platform = RuntimePlatform.Android;
						WellanorApp.Build();
					});
					sBuilt = true;
				}
			}
			// The waits bring every test to the same start: the opening has played, any dialog
			// left by the previous test is closed with no result, and the client is connectable
			// but not connected.
			Host.WaitUntil(() => UIManager.Instance.IsOpeningPlayed, 10);
			if (UIManager.Instance.IsDialogOpened()) Host.OnLoop(() => UIManager.Instance.CloseDialog(Dialog.Result.None));
			Host.WaitUntil(() => ClientManager.Instance.IsConnectable && !ClientManager.Instance.IsConnected);
		}

		/// <summary>
		/// Commands run inside Host.OnLoop, so they act on the loop just as a frame's input would.
		/// </summary>
		private static void Do(string command) { Host.OnLoop(() => WellanorApp.Execute(command)); }

		private static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

		private static string Message(Message.Common_msg id) { return MessageManager.Instance.GetMessage(id); }

		/// <summary>
		/// Waits up to the given number of seconds for a dialog, then checks its body against the
		/// message for that id.
		/// </summary>
		private static void AssertDialog(Message.Common_msg body, double seconds = 5)
		{
			Host.WaitUntil(() => UIManager.Instance.IsDialogOpened(), seconds);
			Assert.Equal(Message(body), Label("DialogBody"));
		}

		private void Connect()
		{
			Host.WaitUntil(() => GameObject.Find(GameItem) != null, 10);
			// The click is the action Host.Connect performs. The test goes on only once both the
			// client and the game report a connection.
			Host.Connect(mGame, () => Do("click " + GameItem), () => ClientManager.Instance.IsConnected && mGame.IsConnected);
		}

		private void Disconnect()
		{
			// the button answers once the ring has played its connected animation
			Host.WaitUntil(() => { Do("click ButtonConnected"); return UIManager.Instance.IsDialogOpened(); });
			Do("click ButtonYes");
			// The game is counted as released only when it has gone back to its "AppInfo" state
			// and no longer reports a connection.
			Host.WaitUntil(() => ClientManager.Instance.IsConnectable && mGame.GetCurrentStateName() == "AppInfo" && !mGame.IsConnected);
		}

		[Fact]
		public void StartShowsTheMenuInTheSystemLanguage()
		{
			Assert.True(UIManager.Instance.Splash == null);
			Assert.True(GameObject.Find("SearchStatus") != null);
			Assert.Equal("Quit", Message(global::Message.Common_msg.MSG_QUIT_TITLE));

			// Init is private and reloads messages for the current system language. Calling it
			// after the switch to Japanese changes the quit title to "終了". The language is then
			// set back to English and reloaded so later tests see English.
			MethodInfo init = typeof(MessageManager).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic);
			Application.systemLanguage = SystemLanguage.Japanese;
			init.Invoke(MessageManager.Instance, null);
			Assert.Equal("終了", Message(global::Message.Common_msg.MSG_QUIT_TITLE));
			Application.systemLanguage = SystemLanguage.English;
			init.Invoke(MessageManager.Instance, null);
		}

		[Fact]
		public void DiscoveryListsTheGameWithItsIcon()
		{
			Host.WaitUntil(() => GameObject.Find(GameItem) != null, 10);
			AppInfoContainer item = GameObject.Find(GameItem).GetComponent<AppInfoContainer>();
			Assert.Equal("TestGame", item.Label.text);
			// The item's host label shows the machine's host name, while its name still carries
			// 127.0.0.1.
			Assert.Equal(Dns.GetHostName(), item.Host.text);
			Host.WaitUntil(() => item.Icon.mainTexture != null, 10);
			// The icon arrives after the item, so the test waits for the texture, which must be
			// 128 pixels wide.
			Assert.Equal(128, item.Icon.mainTexture.width);
		}

		[Fact]
		public void PairingShowsTheConnectedGame()
		{
			Connect();
			Assert.Equal("TestGame", Label("ConnectedApp"));
			Assert.Equal("Connected", mGame.GetCurrentStateName());
			Disconnect();
		}

		[Fact]
		public void UnansweredPairingOpensTheConnectionFailedDialog()
		{
			// A UDP socket bound to a free loopback port never answers, so pairing with it can
			// only fail. The using block closes it afterwards.
			using (System.Net.Sockets.UdpClient silent = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				int port = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
				AppInfo app = new AppInfo("Silent", "127.0.0.1", "silent", port, Capability.Orientation.Configurable, Capability.Vibration.Configurable);
				// Dispatching the APP_INFO event directly lists the silent game without any
				// discovery.
				ClientManager.Instance.DispatchEvent(ServerPacketType.APP_INFO, app);
				Host.WaitUntil(() => GameObject.Find("AppItem_(Silent:127.0.0.1)") != null);
				Do("click AppItem_(Silent:127.0.0.1)");
				AssertDialog(global::Message.Common_msg.ERR_FAILED_CONNECT_APP, 10);
				Do("click ButtonOK");
				// Dismissing the failure removes the silent game's item and makes the client
				// connectable again.
				Host.WaitUntil(() => ClientManager.Instance.IsConnectable && GameObject.Find("AppItem_(Silent:127.0.0.1)") == null);
			}
		}

		[Fact]
		public void StreamingReachesTheGame()
		{
			Connect();
			Do("accel 0.25 0.5 -0.75");
			Do("touch 100 200");
			Host.WaitUntil(() => Wellanor.Input.acceleration == new Vector3(0.25f, 0.5f, -0.75f) &&
				Wellanor.Input.touchCount == 1 && Wellanor.Input.rawTouches[0].position == new Vector2(100, 200));
			Assert.Equal(720, Wellanor.Screen.displayWidth);
			Assert.Equal(1280, Wellanor.Screen.displayHeight);
			Assert.Equal(ScreenOrientation.Portrait, Wellanor.Screen.orientation);
			Do("release");
			Host.WaitUntil(() => Wellanor.Input.touchCount == 0);
			Disconnect();
		}

		[Fact]
		public void KeepAliveHoldsTheLinkUntilTheGameHasGone()
		{
			Connect();
			int alive = 0;
			Action onAlive = () => alive++;
			// The handler is removed after two successful keep-alives so it does not count during
			// later tests.
			ClientManager.Instance.OnKeepAliveSuccessEvent += onAlive;
			Host.WaitUntil(() => alive >= 2);
			ClientManager.Instance.OnKeepAliveSuccessEvent -= onAlive;

			// the game's process goes away without a word
			ServerReceiver.Instance.StopDataReceiverThread();
			AssertDialog(global::Message.Common_msg.ERR_CONNECTION_LOST, 15);
			Do("click ButtonOK");
			Host.WaitUntil(() => ClientManager.Instance.IsConnectable && !ClientManager.Instance.IsConnected);
			mGame.RestartServer();
		}

		[Fact]
		public void CommandsFromTheGameObeyTheSettings()
		{
			Connect();
			int vibrations = Device.vibrations;
			mGame.ClientVibrate();
			Host.WaitUntil(() => Device.vibrations == vibrations + 1);
			mGame.ClientPlaySound(SoundID.ERROR);
			Host.WaitUntil(() => Device.sounds.Contains("error"));

			Device.sounds.Clear();
			// With both settings off, the sleep of one second is the window in which a vibration
			// or sound would have shown up. The settings are turned back on before the asserts, so
			// a failure does not leave them off for later tests.
			ClientProperty.useViberate = ClientProperty.useSound = false;
			mGame.ClientVibrate();
			mGame.ClientPlaySound(SoundID.ERROR);
			System.Threading.Thread.Sleep(1000);
			ClientProperty.useViberate = ClientProperty.useSound = true;
			Assert.Equal(vibrations + 1, Device.vibrations);
			Assert.DoesNotContain("error", Device.sounds);
			Disconnect();
		}

		[Fact]
		public void DisconnectFromEitherSideStartsTheSearchAgain()
		{
			Connect();
			Disconnect();
			Connect();
			// This time the game side ends the link, and the app must drop its connection and list
			// the game again.
			mGame.Disconnect();
			Host.WaitUntil(() => !ClientManager.Instance.IsConnected && ClientManager.Instance.IsConnectable);
			Host.WaitUntil(() => GameObject.Find(GameItem) != null, 10);
		}

		[Fact]
		public void SettingsToggleAndAreReadBack()
		{
			Do("click ButtonConfig");
			Host.WaitUntil(() => GameObject.Find("ConfigPanel") != null);
			Do("click ButtonSound");
			Do("click ButtonVibe");
			Do("click ButtonRotate");
			// After one click each, sound and vibration show their "off" sprites and rotation
			// shows its "on" sprite.
			Assert.Equal("btn_bgm_off", GameObject.Find("ButtonSound").GetComponent<UISprite>().spriteName);
			Assert.Equal("btn_vib_off", GameObject.Find("ButtonVibe").GetComponent<UISprite>().spriteName);
			Assert.Equal("btn_rote_on", GameObject.Find("ButtonRotate").GetComponent<UISprite>().spriteName);

			// what a restart reads
			ClientProperty.useSound = ClientProperty.useViberate = true;
			ClientProperty.useAutoRotation = false;
			ClientProperty.Init();
			Assert.False(ClientProperty.useSound);
			Assert.False(ClientProperty.useViberate);
			Assert.True(ClientProperty.useAutoRotation);

			Do("click ButtonSound");
			Do("click ButtonVibe");
			Do("click ButtonRotate");
			// The second round of clicks puts everything back, and USE_ROTATE is stored as 0.
			Assert.Equal(0, PlayerPrefs.GetInt("USE_ROTATE"));
			// the panel closes once its opening has played
			System.Threading.Thread.Sleep(600);
			Do("click ButtonConfig");
			Host.WaitUntil(() => GameObject.Find("ConfigPanel") == null && GameObject.Find(GameItem) != null);
		}

		[Fact]
		public void BackKeyClosesDialogsAndOffersToQuitOrDisconnect()
		{
			Do("back");
			AssertDialog(global::Message.Common_msg.MSG_QUIT_MESSAGE);
			Do("back");
			Host.WaitUntil(() => !UIManager.Instance.IsDialogOpened());

			Connect();
			Host.WaitUntil(() => { Do("back"); return UIManager.Instance.IsDialogOpened(); });
			Assert.Equal(Message(global::Message.Common_msg.MSG_DISCONNECT_TITLE), Label("DialogTitle"));
			Do("click ButtonNo");
			Assert.True(ClientManager.Instance.IsConnected);
			Disconnect();
		}

		[Fact]
		public void WifiOffOpensTheNoWifiDialog()
		{
			Do("wifi off");
			AssertDialog(global::Message.Common_msg.ERR_NO_WIFI);
			Do("wifi on");
			Do("click ButtonOK");
		}

		[Fact]
		public void PauseResumesTheConnectionUnlessAnHourHasPassed()
		{
			Connect();
			// A pause and resume straight away keeps the link, which the next successful
			// keep-alive shows.
			Host.OnLoop(() => PlayerLoop.Pause(true));
			Host.OnLoop(() => PlayerLoop.Pause(false));
			int alive = 0;
			Action onAlive = () => alive++;
			ClientManager.Instance.OnKeepAliveSuccessEvent += onAlive;
			Host.WaitUntil(() => alive >= 1);
			ClientManager.Instance.OnKeepAliveSuccessEvent -= onAlive;
			Assert.True(ClientManager.Instance.IsConnected);

			Host.OnLoop(() => PlayerLoop.Pause(true));
			// Moving SAVED_APP_DATE an hour back while paused makes the resume drop the link, and
			// the game returns to "AppInfo".
			PlayerPrefs.SetString("SAVED_APP_DATE", DateTime.Now.AddHours(-1).ToString());
			Host.OnLoop(() => PlayerLoop.Pause(false));
			Host.WaitUntil(() => !ClientManager.Instance.IsConnected && ClientManager.Instance.IsConnectable);
			Host.WaitUntil(() => mGame.GetCurrentStateName() == "AppInfo");
		}

		[Fact]
		public void RotationSwitchesTheLayout()
		{
			UIRoot root = UIManager.Instance.GetComponent<UIRoot>();
			ClientProperty.useAutoRotation = true;
			Do("rotate");
			// A rotation with auto-rotate on switches the UI root's manual width from 720 to 1920,
			// and a second rotation switches it back.
			Host.WaitUntil(() => root.manualWidth == 1920);
			Do("rotate");
			Host.WaitUntil(() => root.manualWidth == 720);
			ClientProperty.useAutoRotation = false;
		}

		[Fact]
		public void EffectsPlayWhileTheirStateIsCurrent()
		{
			Transform search = GameObject.Find("SearchEffects").transform, connected = GameObject.Find("ConnectedEffects").transform;
			Host.WaitUntil(() => search.childCount > 0);
			GameObject first = search.GetChild(0).gameObject;
			bool aliveAtPreDestroy = false;
			// The handler records whether the effect still existed when onPreDestroy fired. first
			// == null then uses Unity's check for a destroyed object to wait up to 6 seconds for
			// it to go.
			Host.OnLoop(() => first.GetComponent<AutoDestroy>().onPreDestroy += () => aliveAtPreDestroy = first != null);
			Host.WaitUntil(() => first == null, 6);
			Assert.True(aliveAtPreDestroy);

			Connect();
			// Once connected, the connected effects start with BloomingSnowEffect while the search
			// effects die out. After disconnecting, search effects appear again.
			Host.WaitUntil(() => connected.childCount > 0 && connected.GetChild(0).name == "BloomingSnowEffect(Clone)");
			Host.WaitUntil(() => search.childCount == 0, 6);
			Disconnect();
			Host.WaitUntil(() => search.childCount > 0);
		}

		[Fact]
		public void TouchEffectFollowsTheFinger()
		{
			Transform effects = GameObject.Find("TouchEffects").transform;
			Do("touch 360 640");
			// A touch at (360, 640) puts the effect at its parent's origin. Moving to (540, 960)
			// shifts it by (180, 320), one unit per screen pixel.
			Host.WaitUntil(() => effects.childCount == 1 && effects.GetChild(0).localPosition == Vector3.zero);
			Do("touch 540 960");
			Host.WaitUntil(() => effects.GetChild(0).localPosition == new Vector3(180, 320, 0));
			Do("release");
			Host.WaitUntil(() => effects.childCount == 0);
		}
	}
}
