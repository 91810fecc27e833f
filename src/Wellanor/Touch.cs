/*
 * Mutable touch record mirroring the fields of a platform touch. Because it is a class, copies of
 * a reference share one object. Clone builds an independent copy, which Input uses so that
 * rescaling its virtual touches leaves the raw touches unchanged.
 */
using UnityEngine;

namespace Wellanor
{
	public class Touch
	{
		private Vector2 mDeltaPosition;
		private float mDeltaTime;
		private int mFingerId;
		private TouchPhase mPhase;
		private Vector2 mPosition;
		private int mTapCount;
		
		public Vector2 deltaPosition
		{
			get
			{
				return mDeltaPosition;
			}
			set
			{
				mDeltaPosition = value;
			}
		}
		
		public float deltaTime
		{
			get
			{
				return mDeltaTime;
			}
			set
			{
				mDeltaTime = value;
			}
		}
		
		public int fingerId
		{
			get
			{
				return mFingerId;
			}
			set
			{
				mFingerId = value;
			}
		}
		
		public TouchPhase phase
		{
			get
			{
				return mPhase;
			}
			set
			{
				mPhase = value;
			}
		}
		
		public Vector2 position
		{
			get
			{
				return mPosition;
			}
			set
			{
				mPosition = value;
			}
		}
		
		public int tapCount
		{
			get
			{
				return mTapCount;
			}
			set
			{
				mTapCount = value;
			}
		}
		
		/// <summary>
		/// Copies every field into a new object; cloneFrom must not be null.
		/// </summary>
		public static Touch Clone(Touch cloneFrom)
		{
			return new Touch()
			{
				deltaPosition = new Vector2(cloneFrom.deltaPosition.x, cloneFrom.deltaPosition.y),
				deltaTime = cloneFrom.deltaTime,
				fingerId = cloneFrom.fingerId,
				phase = cloneFrom.phase,
				position = new Vector2(cloneFrom.position.x, cloneFrom.position.y),
				tapCount = cloneFrom.tapCount
			};			
		}
	}
}
