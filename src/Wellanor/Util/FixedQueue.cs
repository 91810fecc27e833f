using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wellanor.Util
{
	//
	// Fixed size queue, which can acs as a FIFO(first in first out)
	// It does not allow more data then the assigned size.
	// Use this to handle live data such as sensors
	//
	public class FixedQueue<T>
	{
		#region ---------- Internal Variable(s) ----------
		//
		private Queue<T> q = new Queue<T>();
		/// <summary>
		/// Default capacity 100. Lowering Limit drops nothing until the next Enqueue.
		/// </summary>
		private int limit = 100;
		
		//
		public FixedQueue()
		{
		}
		#endregion
		
		#region ---------- Property or Accessor(s) ----------
		//
		public int Limit
		{
			get { return limit; }
			set { limit = value; }
		}
		//
		public int Count
		{
			get { return q.Count; }
		}
		#endregion
		
		#region ---------- Public Method(s) ----------
		//
		public void Enqueue(T obj)
		{
			lock(this)
			{
				q.Enqueue(obj);
				// Oldest items go after the add, so Count never exceeds Limit after Enqueue; Limit
				// 0 empties the queue each time.
				while( q.Count > Limit )
					q.Dequeue();
			}
		}
		//
		public T Dequeue()
		{
			T t;
			lock(this)
			{
				try
				{
					t = q.Dequeue();
				}
				catch(InvalidOperationException ioe)
				{
					// An empty queue throws InvalidOperationException to the caller.
					throw ioe;
				}
				return t;
			}
		}
		//
		public T Peek()
		{
			T t;
			try
			{
				t = q.Peek();
			}
			catch(Exception e)
			{
				throw e;
			}
			return t;
		}
		//
		public void Clear()
		{
			lock(this)
				q.Clear();
		}
		//
		public void ForEach(Action<T> callback)
		{
			foreach( T obj in q )
			{
				callback( obj );
			}
		}
		#endregion
	}
}
