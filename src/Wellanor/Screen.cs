using UnityEngine;

using System.Collections.Generic;

using Wellanor.Client;
using Wellanor.Server;
using Wellanor.Util;
using Wellanor.Manager;

namespace Wellanor
{
	/// <summary>
	/// Mirrors the display size and orientation reported in received sensor packets. The fields are
	/// static, so every instance shares them.
	/// </summary>
	public sealed class Screen : Singleton<Screen>, ISensorReceiver
	{
		private SensorInfo mLastReceived;
		
		/// <summary>
		/// Sequence count. Number of packets [= sequenceCount]
		/// Do not use this.
		/// </summary>
		private static int mSequenceCount;
		
		/// <summary>
		/// Gets the width of the display.
		/// </summary>
		/// <value>
		/// The width of the display.
		/// </value>
		private static int mDisplayWidth;
		/// <summary>
		/// Holds the portrait default set in Start until the first packet arrives, then holds the
		/// last reported value.
		/// </summary>
		public static int displayWidth
		{
			get { return mDisplayWidth; }
		}
		
		/// <summary>
		/// Gets the height of the display.
		/// </summary>
		/// <value>
		/// The height of the display.
		/// </value>
		private static int mDisplayHeight;
		public static int displayHeight
		{
			get { return mDisplayHeight; }
		}
		
		/// <summary>
		/// Gets the screen orientation.
		/// </summary>
		/// <value>
		/// The screen orientation.
		/// </value>
		private static ScreenOrientation mOrientation;
		public static ScreenOrientation orientation
		{
			get { return mOrientation; }
		}
		
		/// <summary>
		/// Candidate base resolutions keyed by name. Lookups assume these keys exist.
		/// </summary>
		private static Dictionary<string, Vector2> mBaseResolutionList;
		private static Vector2 mBaseResolution;
		
		static Screen()
		{
			mBaseResolutionList = new Dictionary<string, Vector2>();
			mBaseResolutionList.Add("Generic", new Vector2(1280, 720));
			mBaseResolutionList.Add("iPhone4", new Vector2(1280, 854));
			mBaseResolutionList.Add("iPad", new Vector2(1280, 960));
			
			// Used until a packet reports a recognised size.
			mBaseResolution = new Vector2(1280, 720);
		}
		
		/// <summary>
		/// Gets the wellanor base resolution.
		/// </summary>
		/// <value>
		/// The wellanor base resolution.
		/// </value>
		public static Vector2 WellanorBaseResolution
		{
			get { return mBaseResolution; }
			private set { mBaseResolution = value; }
		}
		
		public SensorInfo lastReceived
		{
			get
			{
				return mLastReceived;
			}
			private set
			{
				mLastReceived = value;
			}
		}
		
		/// <summary>
		/// Gets the sequence count.
		/// </summary>
		/// <value>
		/// The sequence count. This value is number of packets for a frame
		/// </value>
		public static int sequenceCount
		{
			get
			{
				return mSequenceCount;
			}
			private set
			{
				mSequenceCount = value;
			}
		}

		void Start()
		{
			// Base x and y are swapped for portrait. With the 1280x720 default, width becomes 720
			// and height 1280.
			mDisplayWidth = (int)mBaseResolution.y;
			mDisplayHeight = (int)mBaseResolution.x;
			mOrientation = ScreenOrientation.Portrait;
		}
		
		public void OnReceived(SensorInfo received)
		{
			// Must run before the fields below are overwritten, because it compares the packet
			// against the previous size.
			CheckAndChangeBaseResolution(received);
			
			lock(this)
			{
				// This runs outside the lock.
				mSequenceCount = received.sequenceCount; // No Use
				mDisplayWidth = received.displayWidth;
				mDisplayHeight = received.displayHeight;
				mOrientation = received.orientation;
				
				mLastReceived = received;
			}
		}
		
		private void CheckAndChangeBaseResolution(SensorInfo received)
		{
			// Only a size change triggers a lookup. Repeated packets with the same size keep the
			// current base.
			if(mDisplayWidth == received.displayWidth && mDisplayHeight == received.displayHeight)
			{
				// NOTHING TO CHANGE
				return;
			}
			else
			{
				// Each size matches in either orientation, so rotating the device selects the same
				// base.
				if((received.displayWidth == 960 && received.displayHeight == 640) || 
					(received.displayWidth == 640 && received.displayHeight == 960))
				{
					mBaseResolution = mBaseResolutionList["iPhone4"];
					ServerLog.Info(ServerLog.TAG.Input, "Base resolution is set to iPhone");
				}
				else if((received.displayWidth == 1024 && received.displayHeight == 768) || 
						(received.displayWidth == 768 && received.displayHeight == 1024))
				{
					mBaseResolution = mBaseResolutionList["iPad"];
					ServerLog.Info(ServerLog.TAG.Input, "Base resolution is set to iPad");
				}
				else if((received.displayWidth == 2048 && received.displayHeight == 1536) || 
						(received.displayWidth == 1536 && received.displayHeight == 2048))
				{
					mBaseResolution = mBaseResolutionList["iPad"];
					ServerLog.Info(ServerLog.TAG.Input, "Base resolution is set to iPad");
				}
				else
				{
					ServerLog.Info(ServerLog.TAG.Input, "Base resolution is set to generic");
					mBaseResolution = mBaseResolutionList["Generic"];
				}
			}
		}
	}
}
