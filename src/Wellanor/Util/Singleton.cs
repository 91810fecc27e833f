/*
 * Base for MonoBehaviour singletons: the first instance to Awake becomes Instance and gets Init
 * called. Later instances leave Instance unchanged and are not destroyed. Instance is null until
 * the first Awake and again after OnApplicationQuit.
 */
using UnityEngine;

namespace Wellanor.Util
{
	public class Singleton<T> : MonoBehaviour where T : Singleton<T>
	{
	    private static T mInstance;
	
		public static T Instance
		{
			get { return mInstance; }
			private set { mInstance = value; }
		}
	
	    private void Awake()
		{
	        if (mInstance == null)
			{
	            mInstance = this as T;
	            mInstance.Init();
	        }
		}

		protected virtual void Init()
		{
		}
		
		protected virtual void OnApplicationQuit()
		{
			mInstance = null;
		}
	}
}
