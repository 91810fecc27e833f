// Stand-in for what a phone's hardware gives the Unity engine (UnityEngine.Screen, Input, Handheld, Network,
// AudioSource, AndroidJavaClass and their types): a small device state that typed commands change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace UnityEngine
{
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { Escape = 27, LeftCommand = 310 }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public class Gyroscope
	{
		public bool enabled;
		public Quaternion attitude = Quaternion.identity;
		public Vector3 gravity = new Vector3(0, -1, 0);
		public Vector3 rotationRate, rotationRateUnbiased, userAcceleration;
		public float updateInterval = 0.01f;
	}

	public class Compass
	{
		public bool enabled;
		public float headingAccuracy, trueHeading;
		public Vector3 rawVector;
		public double timestamp;
	}

	/// <summary>
	/// The phone: its screen, its finger, its sensors, its Wi-Fi and what it did (vibrations, sounds),
	/// changed by typed commands.
	/// </summary>
	public static class Device
	{
		public static int width = 720, height = 1280;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static bool autoRotation;
		public static bool wifi = true;
		public static string ssid = "WellanorLAN";
		public static Vector3 acceleration = new Vector3(0, 0, -1);
		public static int vibrations;
		public static readonly List<string> sounds = new List<string>();
		internal static Vector2? sFinger;
		internal static bool sBackKey;

		/// <summary>Turns the phone a quarter; the screen follows when the app lets it rotate.</summary>
		public static void Rotate()
		{
			if (!autoRotation) { Debug.Log("[device] turned; the screen is locked to " + orientation); return; }
			Turn();
		}

		// The screen turns a quarter: width and height swap.
		internal static void Turn()
		{
			int w = width; width = height; height = w;
			orientation = width > height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
			Debug.Log("[device] screen " + width + "x" + height + " " + (width > height ? "Landscape" : "Portrait"));
		}

		/// <summary>touch X Y, release, accel X Y Z, back, rotate, wifi on|off, pause, resume; false for other lines.</summary>
		public static bool Command(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return false;
			Func<int, float> f = i => float.Parse(w[i], CultureInfo.InvariantCulture);
			switch (w[0])
			{
			case "touch": sFinger = new Vector2(f(1), f(2)); return true;
			case "release": sFinger = null; return true;
			case "accel": acceleration = new Vector3(f(1), f(2), f(3)); return true;
			case "back": sBackKey = true; return true;
			case "rotate": Rotate(); return true;
			case "wifi": wifi = w.Length > 1 && w[1] == "on"; Debug.Log("[device] Wi-Fi " + (wifi ? "on" : "off")); return true;
			case "pause": PlayerLoop.Pause(true); return true;
			case "resume": PlayerLoop.Pause(false); return true;
			}
			return false;
		}

		internal static string Address()
		{
			IPAddress address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault();
			return address == null ? "" : address.ToString();
		}
	}

	public static class Screen
	{
		public static int width { get { return Device.width; } }
		public static int height { get { return Device.height; } }
		public static ScreenOrientation orientation
		{
			get { return Device.orientation; }
			set
			{
				Device.autoRotation = value == ScreenOrientation.AutoRotation;
				// PortraitUpsideDown counts as not Portrait here, so setting it from Portrait
				// turns the screen to landscape; Unity shows it as upside-down portrait.
				if (!Device.autoRotation && value != Device.orientation && (value == ScreenOrientation.Portrait) != (Device.orientation == ScreenOrientation.Portrait))
					Device.Turn();
			}
		}
	}

	public static class Input
	{
		private static readonly Gyroscope sGyro = new Gyroscope();
		private static readonly Compass sCompass = new Compass();
		private static Touch[] sTouches = new Touch[0];
		private static bool sBackUp;

		public static Gyroscope gyro { get { return sGyro; } }
		public static Compass compass { get { return sCompass; } }
		public static Vector3 acceleration { get { return Device.acceleration; } }
		public static Touch[] touches { get { return sTouches; } }
		public static int touchCount { get { return sTouches.Length; } }
		public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Escape && sBackUp; }
		/// <summary>
		/// Always false here; Unity reports whether the key is held down.
		/// </summary>
		public static bool GetKey(KeyCode key) { return false; }

		// Each frame: the finger's phase from where it was the frame before, as the phone reports it.
		internal static void NextFrame()
		{
			sBackUp = Device.sBackKey;
			Device.sBackKey = false;
			bool down = sTouches.Length > 0 && sTouches[0].phase != TouchPhase.Ended;
			if (Device.sFinger.HasValue)
			{
				Vector2 at = Device.sFinger.Value;
				Touch t = down ? sTouches[0] : new Touch { tapCount = 1 };
				t.deltaPosition = down ? at - t.position : Vector2.zero;
				t.phase = !down ? TouchPhase.Began : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
				t.position = at;
				t.deltaTime = Time.deltaTime;
				// At most one touch here; Unity reports every finger.
				sTouches = new[] { t };
			}
			else if (down)
			{
				Touch t = sTouches[0];
				t.phase = TouchPhase.Ended; t.deltaPosition = Vector2.zero;
				sTouches = new[] { t };
			}
			else sTouches = new Touch[0];
			// Seconds since startup here; Unity gives seconds since 1970.
			sCompass.timestamp = Time.realtimeSinceStartup;
		}
	}

	public static class Handheld
	{
		public static void Vibrate() { Device.vibrations++; Debug.Log("[device] vibrates"); }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return Device.Address(); } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}

	public class AudioClip : Object { }

	/// <summary>The phone's audio output: a clip played is printed and remembered in Device.sounds.</summary>
	public class AudioSource : Behaviour
	{
		public bool loop;
		public AudioClip clip;
		public float volume = 1f;
		/// <summary>
		/// Plays once and ignores loop; Unity repeats the clip while loop is set.
		/// </summary>
		public void Play() { PlayOneShot(clip, volume); }
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			if (c == null) return;
			lock (Device.sounds) Device.sounds.Add(c.name);
			Debug.Log("[audio] plays " + c.name);
		}
	}

	/// <summary>
	/// The app's Android side, which cannot run here: it answers the calls that the app makes from the
	/// device state and this machine's address, and prints what a side effect would do.
	/// </summary>
	public class AndroidJavaClass
	{
		private readonly string mName;
		public AndroidJavaClass(string className)
		{
			if (Application.platform != RuntimePlatform.Android) throw new Exception("AndroidJavaClass: not on Android");
			mName = className;
		}
		public void CallStatic(string method, params object[] args)
		{
			Debug.Log("[android] " + mName + "." + method + "(" + string.Join(", ", args) + ")" +
				(method.Contains("Kill") ? ": the app's process would end here" : ""));
		}
		public T CallStatic<T>(string method, params object[] args)
		{
			object r;
			switch (method)
			{
			case "getWifiStatus": r = Device.wifi ? 1 : 0; break;
			case "getWifiIpAddress": r = Device.wifi ? Device.Address() : ""; break;
			case "getWifiSSID": r = Device.wifi ? Device.ssid : ""; break;
			default: throw new Exception("AndroidJavaClass: no " + method);
			}
			return (T)r;
		}
	}
}
