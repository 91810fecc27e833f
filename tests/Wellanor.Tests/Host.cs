using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Wellanor.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wellanor.Tests
{
	/// <summary>
	/// Runs the player loop on a thread of its own for the whole test run, as the host program would.
	/// </summary>
	public static class Host
	{
		/// <summary>
		/// sLock guards only sServer; sStarted is guarded by the lock on typeof(Host) in OnLoop.
		/// </summary>
		private static readonly object sLock = new object();
		private static bool sStarted;
		private static ServerManager sServer;

		/// <summary>The game side, joined as the game example joins it, answering beacons.</summary>
		public static ServerManager Server
		{
			get
			{
				lock (sLock)
				{
					// Built on the loop thread and only once, however many tests ask for it at the
					// same time.
					if (sServer == null) OnLoop(() => sServer = GameExample.Build("TestGame"));
				}
				// An empty name means no state yet; wait for one before deciding whether to
				// restart.
				WaitUntil(() => sServer.GetCurrentStateName() != "");
				// a test that failed half way leaves its phone behind
				if (sServer.GetCurrentStateName() != "AppInfo") sServer.RestartServer();
				WaitUntil(() => sServer.GetCurrentStateName() == "AppInfo" && !sServer.IsConnected);
				return sServer;
			}
		}

		/// <summary>Runs the action on the loop's thread between two frames, starting the loop first if need be.</summary>
		public static void OnLoop(Action action)
		{
			lock (typeof(Host))
			{
				if (!sStarted)
				{
					sStarted = true;
					Thread loop = new Thread(PlayerLoop.Run);
					loop.IsBackground = true;
					loop.Start();
				}
			}
			ManualResetEventSlim done = new ManualResetEventSlim();
			Action once = null;
			// The handler removes itself before running, so the action runs on exactly one frame.
			once = () => { PlayerLoop.OnFrame -= once; action(); done.Set(); };
			PlayerLoop.OnFrame += once;
			Assert.True(done.Wait(10000), "the player loop did not run");
		}

		/// <summary>
		/// Starts a connection, then waits until the condition holds and the game has raised its connected event:
		/// only then has the game handled the connection (it stops its beacon receiver after it counts the phone connected).
		/// </summary>
		public static void Connect(ServerManager game, Action start, Func<bool> condition)
		{
			bool connected = false;
			Action onConnected = () => connected = true;
			game.OnClientConnectedEvent += onConnected;
			start();
			WaitUntil(() => condition() && connected);
			game.OnClientConnectedEvent -= onConnected;
		}

		public static void WaitUntil(Func<bool> condition, double seconds = 5)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				// Fails the test once the limit passes; the condition is polled every 10 ms.
				Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
				Thread.Sleep(10);
			}
		}
	}
}
