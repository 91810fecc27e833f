/*
 * Compass and Gyro are plain mutable holders for one sensor reading each, with no checks in their
 * setters. SensorInfo carries them as fields, and Input.OnReceived builds a new instance of each
 * for every packet and copies the received values into it.
 */
using UnityEngine;

namespace Wellanor
{
	/// <summary>
	/// A class, so a reference read from Input.compass keeps its old values after the next packet
	/// replaces Input's instance with a new one.
	/// </summary>
	public class Compass
	{
		private float mHeadingAccuracy;
		private Vector3 mRawVector;
		private double mTimeStamp;
		private float mTrueHeading;
		
		public float headingAccuracy
		{
			get
			{
				return mHeadingAccuracy;
			}
			set
			{
				mHeadingAccuracy = value;
			}
		}
		
		public Vector3 rawVector
		{
			get
			{
				return mRawVector;
			}
			set
			{
				mRawVector = value;
			}
		}
		
		public double timeStamp
		{
			get
			{
				return mTimeStamp;
			}
			set
			{
				mTimeStamp = value;
			}
		}
		
		public float trueHeading
		{
			get
			{
				return mTrueHeading;
			}
			set
			{
				mTrueHeading = value;
			}
		}
	}
	
	/// <summary>
	/// The same replacement rule applies to Input.gyro: each packet brings a fresh Gyro, and
	/// earlier references keep the earlier readings.
	/// </summary>
	public class Gyro
	{
		private Quaternion mAttitude;
		private Vector3 mGravity;
		private Vector3 mRotationRate;
		private Vector3 mRotationRateUnbiased;
		private float mUpdateInterval;
		private Vector3 mUserAcceleration;
		
		public Quaternion attitude
		{
			get
			{
				return mAttitude;
			}
			set
			{
				mAttitude = value;
			}
		}
		
		public Vector3 gravity
		{
			get
			{
				return mGravity;
			}
			set
			{
				mGravity = value;
			}
		}
		
		public Vector3 rotationRate
		{
			get
			{
				return mRotationRate;
			}
			set
			{
				mRotationRate = value;
			}
		}
		
		public Vector3 rotationRateUnbiased
		{
			get
			{
				return mRotationRateUnbiased;
			}
			set
			{
				mRotationRateUnbiased = value;
			}
		}
		
		public float updateInterval
		{
			get
			{
				return mUpdateInterval;
			}
			set
			{
				mUpdateInterval = value;
			}
		}
		
		public Vector3 userAcceleration
		{
			get
			{
				return mUserAcceleration;
			}
			set
			{
				mUserAcceleration = value;
			}
		}
	}
}
