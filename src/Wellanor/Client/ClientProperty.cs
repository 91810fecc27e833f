using System;

namespace Wellanor.Client
{
	/// <summary>
	/// Constants
	/// Current Client Property - wifi, app list, configuration etc..
	/// Key-value Persis Storage - use SavePrefs and
	/// </summary>
	public class ClientProperty
	{
		// Wifi
		public static string wifiSSID;
		public static AppInfo connectedApp;

		//SESSION INFO
		public static Guid clientGuid;
		public static Guid serverGuid;

		//////// Constants, NEVER CHANGE IT /////////

		public static string BundleIdentifier = "jp.brarovik.vr.wellanor";

		// Debug Flag
		public static bool isDebug = false;

		// Client Communication ( target Server )
		public static int broadcastPost = 50123;
	
		//Debug_Server
		public static BeaconInfo networkConf = new BeaconInfo("CLPD", string.Empty, 11112, string.Empty);

		//////// Configurable Properties /////////
		public static bool useConnectionResume = true;
		public static bool useViberate = true;
		public static bool useSound = true;
		public static bool useAutoRotation = false;
		public static bool useLandscape = false;

		public static void Init()
		{
			// Only a stored 1 counts as true. When a key is missing, vibration and sound default
			// on and rotation and landscape default off.
			useViberate = UnityEngine.PlayerPrefs.GetInt("USE_VIBE", 1) == 1 ? true : false;
			useSound = UnityEngine.PlayerPrefs.GetInt("USE_SOUND", 1) == 1 ? true : false;
			useAutoRotation = UnityEngine.PlayerPrefs.GetInt("USE_ROTATE", 0) == 1 ? true : false;
			useLandscape = UnityEngine.PlayerPrefs.GetInt("USE_LAND", 0) == 1 ? true : false;
		}

		public static void SaveConfig()
		{
			UnityEngine.PlayerPrefs.SetInt("USE_VIBE", useViberate ? 1 : 0);
			UnityEngine.PlayerPrefs.SetInt("USE_SOUND", useSound ? 1 : 0);
			UnityEngine.PlayerPrefs.SetInt("USE_ROTATE", useAutoRotation ? 1 : 0);
			UnityEngine.PlayerPrefs.SetInt("USE_LAND", useLandscape ? 1 : 0);
			UnityEngine.PlayerPrefs.Save();
		}
	}
}
