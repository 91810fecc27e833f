/*
 * Static values shared by the server classes: the broadcast port, this app's advertised info, the
 * paired client's beacon and guid, and the server guid; ServerManager.Reset clears the last three.
 */
using UnityEngine;

using System;
using System.Net.Sockets;
using Wellanor.Capability;
using IPAddress = System.Net.IPAddress;

namespace Wellanor.Server
{
	public class ServerProperty {
		/** Broadcast Port used for pairing **/
		public static int broadcastPort = 50123;
		
		/** APP Information **/
		public static AppInfo appInfo = new AppInfo("AppName", String.Empty, String.Empty, 11113, Orientation.Configurable, Vibration.Configurable);

		/** Client Information **/
		public static BeaconInfo clientConf;
		public static Guid clientGuid;
		public static Guid serverGuid;
	}
}
