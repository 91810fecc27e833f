/*
 * Builds the phone app's scene in code and runs it: a ClientManager object with ClientReceiver and
 * a Services child, the message and sound managers, effect and app-item templates registered with
 * Resources, and the UI tree under "UI Root". Wire takes the place of inspector assignments by
 * setting serialized fields, private ones included, through reflection. Objects whose components
 * need those references are created inactive and activated only after Wire has filled them. Main
 * reads an optional broadcast address, sets the platform to Android, builds, then hands Execute to
 * the player loop for typed commands.
 */
using System;
using System.Net;
using System.Reflection;
using UnityEngine;
using Wellanor;
using Wellanor.Client;
using Wellanor.Client.UI;
using Wellanor.Client.UI.Service;

/// <summary>
/// The phone app's start: it builds what the Unity scene would hold, wired as the inspector would,
/// then runs the player loop and reads typed commands in place of a finger and the sensors.
/// </summary>
public static class WellanorApp
{
	/// <summary>Sets the serialized fields of a component by name, as the inspector does.</summary>
	public static T Wire<T>(T component, params object[] fieldsAndValues)
	{
		// Arguments come in pairs, a field name then its value; e.g. Wire(x, "m_A", a, "m_B", b)
		// sets two fields, and an odd count throws IndexOutOfRangeException on the last name.
		for (int i = 0; i < fieldsAndValues.Length; i += 2)
		{
			FieldInfo field = null;
			// Climbs the base types because GetField with NonPublic does not return private fields
			// declared in a base class; the first class that declares the name wins.
			for (Type t = component.GetType(); field == null && t != null; t = t.BaseType)
				field = t.GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// A name that no class declares leaves field null and throws NullReferenceException
			// here; a value of the wrong type makes SetValue throw ArgumentException.
			field.SetValue(component, fieldsAndValues[i + 1]);
		}
		return component;
	}

	private static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		return go;
	}

	private static T Child<T>(GameObject parent, string name, params Type[] components) where T : Component
	{
		GameObject go = Child(parent, name, components);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	/// <summary>A button that sends OnClick(button) to the target, as NGUI's UIButtonMessage does.</summary>
	private static UISprite Button(GameObject parent, string name, GameObject target)
	{
		UISprite sprite = Child<UISprite>(parent, name);
		UIButtonMessage message = sprite.gameObject.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = "OnClick";
		return sprite;
	}

	/// <summary>
	/// The scene: ClientManager with its services and receiver, the message and sound managers, and the UI.
	/// </summary>
	public static void Build()
	{
		// StateConnected finds the services through ClientManager.Instance.GetComponentInChildren,
		// so they must stay under this object.
		GameObject manager = new GameObject("ClientManager", typeof(ClientManager), typeof(ClientReceiver));
		Child(manager, "Services", typeof(UDPBeaconService), typeof(UDPIconRequestService), typeof(UDPPairingRequestService),
			typeof(UDPSensorService), typeof(UDPKeepAliveService), typeof(UDPDisconnectRequestService), typeof(CommandExecutionService));
		new GameObject("MessageManager", typeof(MessageManager));
		new GameObject("SoundManager", typeof(AudioSource), typeof(SoundManager));

		BuildAppItemTemplate();
		// Lifetimes are in seconds: search effects go after 4 and blooming snow after 5, while the
		// touch effect below gets 0 and so never destroys itself.
		Template("SearchEffect", 4.0f);
		Template("BloomingSnowEffect", 5.0f);

		// UI Root: the manager waits for its screens to be wired before its Start
		GameObject root = new GameObject("UI Root");
		root.SetActive(false);
		UIRoot uiRoot = root.AddComponent<UIRoot>();
		root.AddComponent<UIPanel>();
		UICamera camera = Child<UICamera>(root, "Camera", typeof(Camera));
		// StateConnected looks up UIConnectedEffectService through
		// UIManager.Instance.GetComponentInChildren, and UIManager is added to this root below.
		Child(root, "SearchEffects", typeof(UISearchEffectService));
		Child(root, "ConnectedEffects", typeof(UIConnectedEffectService));
		Wire(Child<UI_TouchEffect>(root, "TouchEffects"), "uiRoot", uiRoot, "touchEffectPrefab", Template("TouchEffect", 0));

		BGController background = Child<BGController>(root, "Background");
		UISprite noise = Child<UISprite>(background.gameObject, "Noise", typeof(UISpriteAnimation));
		// Hidden until BGController.PlayNoise shows it and plays its UISpriteAnimation.
		noise.gameObject.SetActive(false);
		Wire(background, "m_Back", Child<UISprite>(background.gameObject, "BackgroundSprite"), "m_Noise", noise);

		UI_WellanorConfig config = BuildConfig(root);

		UI_Splash splash = Child<UI_Splash>(root, "Splash");
		Wire(splash, "m_Back", Child<UISprite>(splash.gameObject, "SplashBack"),
			"m_SpriteAnimation", Child<UISprite>(splash.gameObject, "SplashLogo"),
			"m_BallSpriteAnimation", Child<UISprite>(splash.gameObject, "SplashBall", typeof(UISpriteAnimation)));

		UI_Dialog dialog = Child<UI_Dialog>(root, "Dialog");
		// All three buttons send their clicks to the dialog's own object, where UI_Dialog.OnClick
		// maps No to Result.No and both OK and Yes to Result.Yes.
		Wire(dialog, "m_Title", Child<UILabel>(dialog.gameObject, "DialogTitle"), "m_Body", Child<UILabel>(dialog.gameObject, "DialogBody"),
			"m_ButtonOK", Button(dialog.gameObject, "ButtonOK", dialog.gameObject).gameObject,
			"m_ButtonYes", Button(dialog.gameObject, "ButtonYes", dialog.gameObject).gameObject,
			"m_ButtonNo", Button(dialog.gameObject, "ButtonNo", dialog.gameObject).gameObject);

		// UIManager is added last, once every screen it references exists, and the root is
		// activated only after it is wired.
		Wire(root.AddComponent<UIManager>(), "m_Splash", splash, "m_Config", config, "m_Dialog", dialog,
			"m_BgController", background, "m_UICamera", camera);
		root.SetActive(true);
	}

	private static UI_WellanorConfig BuildConfig(GameObject root)
	{
		GameObject go = Child(root, "Config");
		go.SetActive(false);
		UI_WellanorConfig config = go.AddComponent<UI_WellanorConfig>();

		GameObject header = Child(go, "Header");
		// The header button and the three toggles below all send OnClick to the Config object
		// itself.
		UISprite configButton = Button(header, "ButtonConfig", go);
		UISprite networkButton = Child<UISprite>(header, "ButtonNetwork");
		NetworkOrbit orbit = Child<NetworkOrbit>(networkButton.gameObject, "NetworkOrbit");
		UILabel ssid = Child<UILabel>(header, "SSID");

		GameObject panel = Child(go, "ConfigPanel");
		UISprite sound = Button(Child(panel, "SoundToggle"), "ButtonSound", go);
		UISprite vibe = Button(Child(panel, "VibeToggle"), "ButtonVibe", go);
		UISprite rotate = Button(Child(panel, "RotateToggle"), "ButtonRotate", go);

		ConnectionStatus status = Child<ConnectionStatus>(go, "ConnectionStatus");
		Wire(status, "m_Status", Button(status.gameObject, "ButtonConnected", go));
		UILabel connectedLabel = Child<UILabel>(status.gameObject, "ConnectedApp");
		UILabel connectedHost = Child<UILabel>(status.gameObject, "ConnectedHost");
		UITexture connectedIcon = Child<UITexture>(status.gameObject, "ConnectedIcon");

		Wire(config, "m_Sound", sound, "m_Vibe", vibe, "m_Rotate", rotate,
			"m_Back", Child<UISprite>(go, "ConfigBack"), "m_Header", header,
			"m_ScrollViewPortrait", BuildScrollView(go, "ScrollViewPortrait"),
			"m_ScrollViewLandscape", BuildScrollView(go, "ScrollViewLandscape"),
			"m_ConnectedLabel", connectedLabel, "m_ConnectedHost", connectedHost, "m_SSIDLabel", ssid,
			"m_ConnectedAppIcon", connectedIcon, "m_ConfigButton", configButton, "m_NetworkButton", networkButton,
			"m_NetworkOrbit", orbit, "m_ConnectionStatus", status,
			"m_RingIndicator", BuildRingIndicator(go, networkButton.transform),
			"m_Punicon", Child<Punicon>(go, "Punicon"), "m_ConfigPanelRoot", panel);
		go.SetActive(true);
		return config;
	}

	private static ScrollViewController BuildScrollView(GameObject parent, string name)
	{
		ScrollViewController scroll = Child<ScrollViewController>(parent, name, typeof(UIScrollView));
		// The controller gets the Config object, the scroll view created with it, and a Grid child
		// for the items.
		return Wire(scroll, "m_WellanorConfig", parent, "m_ScrollView", scroll.GetComponent<UIScrollView>(),
			"m_ScrollGrid", Child<UIGrid>(scroll.gameObject, "Grid"));
	}

	private static RingIndicator BuildRingIndicator(GameObject parent, Transform networkButton)
	{
		GameObject go = Child(parent, "RingIndicator");
		RingIndicator ring = go.AddComponent<RingIndicator>();
		GameObject center = Child<UISprite>(go, "Center").gameObject;
		// The line starts at the Center sprite and ends at the network button, which lies outside
		// this ring.
		Wire(ring, "m_ConnectionLine", Wire(Child<ConnectionLine>(go, "ConnectionLine", typeof(UISprite)), "m_From", center.transform, "m_To", networkButton),
			"m_Center", center, "m_CenterSprite", Child<UISprite>(go, "CenterSprite").gameObject,
			"m_Wave", Child<UISprite>(go, "Wave").gameObject, "m_SearchStatusBar", Child<UISprite>(go, "SearchStatus").gameObject);
		// Speeds in order for Ring1 to Ring6; the loop gives ring i the entry i - 1, e.g.
		// m_Ring6Speed gets 2.0.
		float[] speeds = { 0.5f, -0.8f, 1.2f, -0.6f, 0.4f, 2.0f };
		for (int i = 1; i <= 6; i++)
			Wire(ring, "m_Ring" + i, Child<UISprite>(go, "Ring" + i).gameObject, "m_Ring" + i + "Speed", speeds[i - 1]);
		return ring;
	}

	/// <summary>The app list's item, as its prefab: Resources.Load("AppItem_Template") gives it.</summary>
	private static void BuildAppItemTemplate()
	{
		GameObject item = new GameObject("AppItem_Template");
		item.SetActive(false);
		UITexture icon = Child<UITexture>(item, "AppIcon");
		icon.gameObject.SetActive(false);
		Wire(item.AddComponent<AppInfoContainer>(), "m_Label", Child<UILabel>(item, "AppName"), "m_Host", Child<UILabel>(item, "AppHost"),
			"m_Icon", icon, "m_MaterialOrigin", new Material(Shader.Find("Unlit/Transparent Colored")));
		item.AddComponent<UIButtonMessage>();
		item.AddComponent<UIButtonDragMessage>();
		// Registered so that Resources.Load("AppItem_Template") returns this object, which
		// Resources then treats as a template.
		Resources.Register("AppItem_Template", item);
	}

	/// <summary>An effect's prefab: a sprite that destroys itself after its lifetime (none when 0).</summary>
	private static GameObject Template(string name, float lifeTime)
	{
		GameObject effect = new GameObject(name);
		effect.SetActive(false);
		effect.AddComponent<UISprite>();
		// AutoDestroy is added only for a positive lifetime, so 0 gives an effect that stays until
		// it is destroyed elsewhere.
		if (lifeTime > 0) Wire(effect.AddComponent<AutoDestroy>(), "m_LifeTime", lifeTime);
		Resources.Register(name, effect);
		return effect;
	}

	/// <summary>A typed command: click NAME, quit, or one of the device's (touch, back, rotate, ...).</summary>
	public static void Execute(string line)
	{
		// A count of 2 splits off only the first word, so "click Button OK" looks for an object
		// named "Button OK".
		string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		// "click" with no name falls through to Device.Command with the whole line.
		if (words[0] == "click" && words.Length > 1)
		{
			GameObject target = GameObject.Find(words[1]);
			if (target == null) Debug.Log("[app] nothing to click named " + words[1]);
			else target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		else if (words[0] == "quit") Application.Quit();
		else if (!Device.Command(line)) Debug.Log("[app] commands: click NAME, back, touch X Y, release, accel X Y Z, rotate, wifi on|off, pause, resume, quit");
	}

	public static void Main(string[] args)
	{
		// Stops before the last argument so that a value after --broadcast always exists; a later
		// --broadcast overrides an earlier one, and a bad address makes IPAddress.Parse throw
		// FormatException.
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--broadcast") UDPSender.broadcastAddress = IPAddress.Parse(args[i + 1]);
		// Set before Build, so anything created there that reads the platform sees Android.
		Application.platform = RuntimePlatform.Android;

		Build();
		Debug.Log("[app] Wellanor started; broadcast to " + UDPSender.broadcastAddress);
		PlayerLoop.Run(Execute);
	}
}
