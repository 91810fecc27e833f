/*
 * Runs an Action on a thread-pool thread and logs any exception it throws instead of letting it
 * escape. RunAsyncRambda always returns null, not a Thread.
 */
using UnityEngine;
using System;
using System.Threading;

namespace Wellanor.Util
{
	public class ThreadUtil
	{
		public ThreadUtil()
		{
		}
		
		public static Thread RunAsyncRambda(Action action)
		{
			lock(action)
			{
				ThreadPool.QueueUserWorkItem(RunAsyncAction, action);
			}
			
			return null;
		}
		
		private static void RunAsyncAction(System.Object action)
		{
			try
			{
				(action as Action).Invoke();
			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
			}
		}
	}
}
