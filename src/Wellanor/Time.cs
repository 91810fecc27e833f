using UnityEngine;

using Wellanor.Client;
using Wellanor.Util;
using Wellanor.Manager;

namespace Wellanor
{
	/// <summary>
	/// Mirrors the frame timing reported in received sensor packets instead of the local engine
	/// clock. The fields are static and shared by every instance.
	/// </summary>
	public sealed class Time : Singleton<Time>, ISensorReceiver
	{
		private SensorInfo mLastReceived;
		
		/// <summary>
		/// Sequence count. Number of packets [= sequenceCount]
		/// Do not use this.
		/// </summary>
		private static int mSequenceCount;
		
		/// <summary>
		/// Gets the frame count.
		/// </summary>
		/// <value>
		/// The frame count.
		/// </value>
		private static int mFrameCount;
		/// <summary>
		/// Stays 0 until the first packet is received.
		/// </summary>
		public static int frameCount
		{
			get { return mFrameCount; }
		}
		
		/// <summary>
		/// Gets the delta time.
		/// </summary>
		/// <value>
		/// The delta time.
		/// </value>
		private static float mDeltaTime;
		public static float deltaTime
		{
			get { return mDeltaTime; }
		}
		
		/// <summary>
		/// Gets the fixed delta time.
		/// </summary>
		/// <value>
		/// The fixed delta time.
		/// </value>
		private static float mFixedDeltaTime;
		public static float fixedDeltaTime
		{
			get { return mFixedDeltaTime; }
		}
		
		/// <summary>
		/// Gets the ticks.
		/// </summary>
		/// <value>
		/// The ticks.
		/// </value>
		private static long mTicks;
		public static long ticks
		{
			get { return mTicks; }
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
		}
		
		/// <summary>
		/// Every timing field is replaced from the same packet under one lock, so writers never
		/// interleave values from two frames.
		/// </summary>
		public void OnReceived(SensorInfo received)
		{	
			lock(this)
			{
				mSequenceCount = received.sequenceCount; // No Use
				mFrameCount = received.frameCount;
				mDeltaTime = received.deltaTime;
				mFixedDeltaTime = received.fixedDeltaTime;
				mTicks = received.ticks;
				
				mLastReceived = received;
			}
		}
	}
}
