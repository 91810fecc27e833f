/*
 * One sensor packet's snapshot of display size and orientation, frame timing, accelerometer,
 * compass, touches and gyroscope. Input, Screen and Time each take a SensorInfo in OnReceived and
 * copy out the parts they expose.
 */
using UnityEngine;
using System;


using Wellanor.Client;
using Wellanor.Util;
using Wellanor.Manager;

namespace Wellanor
{
	#region UioHostUnity Data Structures
	[Serializable]
	public struct SensorInfo
	{
		public int sequenceCount;
		public PacketPriority priority;
	
		public int displayWidth;
		public int displayHeight;
		public ScreenOrientation orientation;
		
		public int frameCount;
		public float deltaTime;
		public float fixedDeltaTime;
		
		public long ticks;
		
		public Vector3 acceleration;
		public Compass compass;
		
		/// <summary>
		/// Can differ from touches.Length; Input clamps it to the array length before reading
		/// touches.
		/// </summary>
		public int touchCount;
		public Touch[] touches;
		
		public Gyro gyro;
		
		/// <summary>
		/// Reads touches, compass and gyro without null checks, so all three must be set before
		/// calling.
		/// </summary>
		public string Dump()
		{
			string tr = touchCount + ">";
			for(int i = 0; i < touches.Length; i++) tr += "T" + touches[i].fingerId + ":" + touches[i].position;
			
			string str = " SQC " + sequenceCount + 
				" FC " + frameCount + 
				" DT " + deltaTime + 
				" AC " + acceleration + 
				" TS " + compass.timeStamp + 
				" HA " + compass.headingAccuracy + 
				" RV " + compass.rawVector + 
				" TC " + touchCount + 
				" TL " + touches.Length + 
				" GYA " + gyro.attitude + 
				" GRA " + gyro.gravity + 
				" GUA " + gyro.userAcceleration + 
				" TOU " + tr;
				
			return str;
		}
	}
	#endregion
}
