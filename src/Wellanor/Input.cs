using UnityEngine;
using System;

using Wellanor.Client;
using Wellanor.Util;
using Wellanor.Manager;

namespace Wellanor
{
	/// <summary>
	/// Holds the latest phone sensor state in static fields; OnReceived writes them under
	/// lock(this), and the static getters read them without that lock.
	/// </summary>
	public sealed class Input : Singleton<Input>, ISensorReceiver
	{
		/// <summary>
		/// Default struct before the first packet: touchCount 0 and touches null, so no Ended touch
		/// is made from it.
		/// </summary>
		private SensorInfo mLastReceived;
		
		/// <summary>
		/// Sequence count. Number of packets [= count]
		/// Do not use this.
		/// </summary>
		private static int mSequenceCount;
		
		/// <summary>
		/// Gets the acceleration.
		/// </summary>
		/// <value>
		/// The acceleration.
		/// </value>
		private static Vector3 mAcceleration;
		public static Vector3 acceleration
		{
			get { return mAcceleration; }
		}
		
		/// <summary>
		/// Gets the compass.
		/// </summary>
		/// <value>
		/// The compass.
		/// </value>
		private static Compass mCompass;
		public static Compass compass
		{
			get { return mCompass; }
		}
		
		private static Gyro mGyro;
		
		/// <summary>
		/// Gets the gyro.
		/// </summary>
		/// <value>
		/// The gyro.
		/// </value>
		public static Gyro gyro
		{
			get { return mGyro; }
		}
		
		private static int mTouchCount;
		
		/// <summary>
		/// Gets the touches in the scale of wellanor base resolution.
		/// </summary>
		/// <value>
		/// The touches.
		/// </value>
		private static Touch[] mTouches;
		/// <summary>
		/// Positions as the phone reported them, in its display pixels. With touchCount 0 this
		/// holds one slot; read only up to touchCount.
		/// </summary>
		public static Touch[] rawTouches
		{
			get { return mTouches; }
		}
		
		/// <summary>
		/// Gets the touch count.
		/// </summary>
		/// <value>
		/// The touch count.
		/// </value>
		public static int touchCount
		{
			get { return mTouchCount; }
		}
		
		/// <summary>
		/// Gets the virtual touchs in the scale of current screen resolution.
		/// </summary>
		/// <value>
		/// The virtual touchs.
		/// </value>
		private static Touch[] mVirtualTouches;
		/// <summary>
		/// The same touches scaled to Screen.WellanorBaseResolution; empty, not null, when
		/// touchCount is 0, and null only before the first packet.
		/// </summary>
		public static Touch[] touches
		{
			get { return mVirtualTouches; }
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
		
		void LateUpdate()
		{
		}
		
		/// <summary>
		/// Order matters: touches are built first, UpdateVirtualTouch reads them, and mLastReceived
		/// is replaced last because the Ended-touch check needs the previous packet.
		/// </summary>
		public void OnReceived(SensorInfo received)
		{	
			lock(this)
			{
				//------------------------------------------------
				// Set Sensor info received
				//------------------------------------------------
				mSequenceCount = received.sequenceCount; // No Use
				
				// Accelerometer
				mAcceleration = new Vector3(received.acceleration.x, received.acceleration.y, received.acceleration.z);
				
				// Compass
				mCompass = null;
				// A new object per packet, so a Compass taken from the getter earlier keeps the
				// older values.
				mCompass = new Compass();
				
				mCompass.headingAccuracy = received.compass.headingAccuracy;
				mCompass.rawVector = new Vector3(received.compass.rawVector.x, received.compass.rawVector.y, received.compass.rawVector.z);
				mCompass.timeStamp = received.compass.timeStamp;
				mCompass.trueHeading = received.compass.trueHeading;
				
				// Gyroscope
				mGyro = null;
				mGyro = new Gyro();
				
				mGyro.attitude = new Quaternion(received.gyro.attitude.x, received.gyro.attitude.y, received.gyro.attitude.z, received.gyro.attitude.w);
				mGyro.gravity = new Vector3(received.gyro.gravity.x, received.gyro.gravity.y, received.gyro.gravity.z);
				mGyro.rotationRate = new Vector3(received.gyro.rotationRate.x, received.gyro.rotationRate.y, received.gyro.rotationRate.z);
				mGyro.rotationRateUnbiased = new Vector3(received.gyro.rotationRateUnbiased.x, received.gyro.rotationRateUnbiased.y, received.gyro.rotationRateUnbiased.z);
				mGyro.updateInterval = received.gyro.updateInterval;
				mGyro.userAcceleration = new Vector3(received.gyro.userAcceleration.x, received.gyro.userAcceleration.y, received.gyro.userAcceleration.z);
				
				/* !!! BUG !!!
				 * When Touch Update, Android OS stops sending data and restarts
				 * Use only last received(already existed)
				 */
				// Touch Case 1 : touchcount == 0
				// Reset touch state constanly
				int receivedTouchLength = (received.touches != null) ? received.touches.Length : 0;
				// Cut to the array actually sent so the loop below cannot index past it:
				// touchCount 3 with 2 touches gives 2; a negative count gives 0.
				mTouchCount = Mathf.Clamp(received.touchCount, 0, receivedTouchLength);
				if (mTouchCount == 0)
				{
					mTouches = null;
					mTouches = new Touch[1];

					// No touch now, but the previous packet from another frame still had a finger
					// down: one Ended touch is made from it so readers see the finger lift.
					if (mLastReceived.touchCount > 0 && 
					    mLastReceived.touches != null &&
					    mLastReceived.touches.Length > 0 &&
					    mLastReceived.touches[0] != null &&
					    mLastReceived.touches[0].phase != TouchPhase.Ended && 
					    mLastReceived.frameCount != received.frameCount)
					{
						mTouches[0] = mLastReceived.touches[0];
						mTouches[0].phase = TouchPhase.Ended;
						// Moved on by its last delta: (100, 200) with delta (5, -3) ends at (105,
						// 197).
						mTouches[0].position += mLastReceived.touches[0].deltaPosition;
						mTouchCount = 1;
					}
				}
				// Touch Case 2 : touchcount > 0
				// Read touch states always
				else
				{
					mTouches = null;
					mTouches = new Touch[mTouchCount];
					
					for(int i = 0; i < mTouchCount; i++)
					{
						mTouches[i] = new Touch();
						
						mTouches[i].deltaPosition = new Vector2(
							received.touches[i].deltaPosition.x,
							received.touches[i].deltaPosition.y
						);
						mTouches[i].deltaTime = received.touches[i].deltaTime;
						mTouches[i].fingerId = received.touches[i].fingerId;
						mTouches[i].phase = received.touches[i].phase;
						mTouches[i].position = new Vector2(
							received.touches[i].position.x,
							received.touches[i].position.y
						);
						mTouches[i].tapCount = received.touches[i].tapCount;
					}
				}
				// Update Virtual Touch base on Screen scale
				UpdateVirtualTouch(received);
				
				// Reset last received packet
				mLastReceived = received;
			}
		}
		
		private void UpdateVirtualTouch(SensorInfo received)
		{
			if(mTouchCount == 0) { mVirtualTouches = new Touch[0]; return; }
			
			// Wellanor Base Resolution
			Vector2 baseResolution = Screen.WellanorBaseResolution;
			// Screen Orientation
			ScreenOrientation current = received.orientation;
			
			// Alloc New Array
			// NEVER USE mTouches.clone();
			mVirtualTouches = null;
			mVirtualTouches = new Touch[mTouchCount];
			
			// Case : Portrait
			if(current == ScreenOrientation.Portrait || current == ScreenOrientation.PortraitUpsideDown)
			{
				// Portrait scales x by base.y / displayWidth and y by base.x / displayHeight. With
				// base 1280x720 on a 1080x1920 display both are 2/3: (540, 960) becomes (360,
				// 640).
				float modifier = baseResolution.y / (float)received.displayWidth;
				
				for(int i = 0; i < mTouchCount; i++)
				{
					// Cloned so the scaling below leaves mTouches unchanged.
					mVirtualTouches[i] = Touch.Clone(mTouches[i]);
					
					// Positions are floored to whole base pixels; deltaPosition is scaled by the x
					// factor and not floored.
					Vector2 vpos = new Vector2(
					       Mathf.FloorToInt((mVirtualTouches[i].position.x * baseResolution.y)  / (float)received.displayWidth),
					       Mathf.FloorToInt((mVirtualTouches[i].position.y * baseResolution.x)  / (float)received.displayHeight)
					);
					
					mVirtualTouches[i].position = vpos;
					mVirtualTouches[i].deltaPosition *= modifier;
				}
			}
			// Case : Landscape
			else
			{
				// Every other orientation, AutoRotation included, lands here. Base 1280x720 on
				// 1920x1080 gives 2/3 on both axes; deltaPosition uses the y factor.
				float modifier = baseResolution.y / (float)received.displayHeight;
				
				for(int i = 0; i < mTouchCount; i++)
				{
					mVirtualTouches[i] = Touch.Clone(mTouches[i]);
					
					Vector2 vpos = new Vector2(
					       Mathf.FloorToInt((mVirtualTouches[i].position.x * baseResolution.x)  / (float)received.displayWidth),
					       Mathf.FloorToInt((mVirtualTouches[i].position.y * baseResolution.y)  / (float)received.displayHeight)
					);
					
					mVirtualTouches[i].position = vpos;
					mVirtualTouches[i].deltaPosition *= modifier;
				}
			}
		}
	}
}
