/*
 * Builds a Wellanor server scene in code, logs each server event, then runs a loop that prints the
 * phone's input whenever it changes and carries out typed commands. Build creates a "Wellanor"
 * object holding ServerManager, a "Services" child with seven UDP services, a "Receivers" child
 * with Input, Screen and Time, and finally ServerReceiver. Main runs Build before it subscribes
 * OnFrame and starts the loop, and both OnFrame and Execute work on ServerManager.Instance.
 * sLastInput carries the last logged description from one frame to the next.
 */
using System;
using UnityEngine;
using Wellanor;
using Wellanor.Server;

/// <summary>
/// A game's part: the objects that a game's scene would hold for the Wellanor SDK, its events printed,
/// and the phone's input printed while connected.
/// </summary>
public static class GameExample
{
	/// <summary>
	/// Null at start, and DescribeInput never returns null, so the first connected frame always
	/// logs.
	/// </summary>
	private static string sLastInput;

	/// <summary>
	/// Creates ServerManager, ServerReceiver, the server services and the Input/Screen/Time receivers,
	/// in the order that lets each Start find what it needs.
	/// </summary>
	public static ServerManager Build(string appName)
	{
		ServerProperty.appInfo.appName = appName;

		GameObject wellanor = new GameObject("Wellanor");
		ServerManager manager = wellanor.AddComponent<ServerManager>();
		GameObject services = new GameObject("Services");
		services.transform.parent = wellanor.transform;
		services.AddComponent<UDPAppInfoReplyService>();
		services.AddComponent<UDPIconTransferService>();
		services.AddComponent<UDPPairingReplyService>();
		services.AddComponent<UDPSensorReceiveService>();
		services.AddComponent<UDPKeepAliveReplyService>();
		services.AddComponent<UDPCommandDispatchService>();
		services.AddComponent<UDPDisconnectReplyService>();
		GameObject receivers = new GameObject("Receivers", typeof(Wellanor.Input), typeof(Wellanor.Screen), typeof(Wellanor.Time));
		receivers.transform.parent = wellanor.transform;
		wellanor.AddComponent<ServerReceiver>();

		manager.OnServerStartedEvent += () => Debug.Log("GAME> server started");
		manager.OnServerSuspendedEvent += () => Debug.Log("GAME> server suspended");
		manager.OnClientConnectedEvent += () => Debug.Log("GAME> phone connected");
		manager.OnDisconnectedEvent += () => Debug.Log("GAME> phone disconnected");
		manager.OnPairingFailedEvent += () => Debug.Log("GAME> pairing failed");
		manager.OnKeepAliveFailedEvent += () => Debug.Log("GAME> keep-alive failed");
		manager.OnReconnectEvent += () => Debug.Log("GAME> phone reconnected");
		manager.OnWaitForReconnectTimeOutEvent += () => Debug.Log("GAME> reconnect timed out");
		return manager;
	}

	/// <summary>
	/// The phone's acceleration, touches and screen, as a game reads them.
	/// </summary>
	public static string DescribeInput()
	{
		string touches = "";
		// Stops at touchCount, at a null array or at the array's end, whichever comes first; e.g.
		// touchCount 3 with two touches lists two.
		for (int i = 0; i < Wellanor.Input.touchCount && Wellanor.Input.touches != null && i < Wellanor.Input.touches.Length; i++)
		{
			Wellanor.Touch t = Wellanor.Input.touches[i];
			touches += " " + t.fingerId + ":" + t.phase + t.position;
		}
		// With no touches the text reads " touches none".
		return "accel " + Wellanor.Input.acceleration + " touches" + (touches.Length > 0 ? touches : " none") +
			" screen " + Wellanor.Screen.displayWidth + "x" + Wellanor.Screen.displayHeight + " " + Wellanor.Screen.orientation;
	}

	private static void OnFrame()
	{
		// Input is not read while disconnected, so sLastInput keeps its old value and a reconnect
		// logs only if the description differs.
		if (ServerManager.Instance.IsConnected)
		{
			string input = DescribeInput();
			if (input != sLastInput) Debug.Log("GAME> " + input);
			sLastInput = input;
		}
	}

	private static void Execute(string line)
	{
		ServerManager manager = ServerManager.Instance;
		// Empty entries are dropped, so "  sound   tap " gives ["sound", "tap"], and a blank line
		// does nothing.
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		switch (words[0])
		{
		case "vibrate": manager.ClientVibrate(); break;
		case "sound":
			SoundID id;
			// Matching ignores case, so "sound tap" plays SoundID.TAP; a missing or unknown name
			// lists the sound names instead.
			if (words.Length > 1 && Enum.TryParse(words[1], true, out id)) manager.ClientPlaySound(id);
			else Debug.Log("GAME> sounds: " + string.Join(" ", Enum.GetNames(typeof(SoundID))));
			break;
		case "disconnect": manager.Disconnect(); break;
		case "restart": manager.RestartServer(); break;
		case "stop": manager.StopServer(); break;
		case "start": manager.StartServer(); break;
		case "quit": Application.Quit(); break;
		default: Debug.Log("GAME> commands: vibrate, sound NAME, disconnect, restart, stop, start, quit"); break;
		}
	}

	public static void Main(string[] args)
	{
		// The first argument names the app; with none it is "GameExample".
		Build(args.Length > 0 ? args[0] : "GameExample");
		PlayerLoop.OnFrame += OnFrame;
		Debug.Log("GAME> " + ServerProperty.appInfo.appName + " started; type vibrate, sound NAME, disconnect, restart, stop, start or quit");
		PlayerLoop.Run(Execute);
	}
}
