/*
 * Waits a number of real seconds regardless of Time.timeScale, either as an IEnumerator object
 * whose MoveNext stays true until the deadline or through the static Wait coroutine. The
 * constructor fixes the deadline, and Reset moves it to now plus the same seconds.
 */
using System.Collections;
using UnityEngine;

public class WaitForSecondsIgnoreTimeScale : YieldInstruction, IEnumerator
{
	private float mSeconds;
	private float mFinishTime;

	public WaitForSecondsIgnoreTimeScale(float seconds)
	{
		this.mSeconds    = seconds;
		this.mFinishTime = Time.realtimeSinceStartup + seconds;
	}

	object IEnumerator.Current
	{
		get
		{
			return null;
		}
	}

	bool IEnumerator.MoveNext()
	{
		return Time.realtimeSinceStartup < this.mFinishTime;
	}
	
	void IEnumerator.Reset()
	{
		this.mFinishTime = Time.realtimeSinceStartup + this.mSeconds;
	}
	
	public static IEnumerator Wait(float seconds)
	{
		float start = Time.realtimeSinceStartup;
		
		while(Time.realtimeSinceStartup < start + seconds)
		{
			yield return null;
		}
		
		yield break;
	}
}
