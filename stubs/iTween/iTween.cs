// Stand-in for iTween: MoveTo, ScaleTo and ValueTo run over "delay" + "time" seconds in the player loop, as a
// component on the target, linearly (the ease type is taken and ignored), and call the onstart, onupdate
// (with the final value last) and oncomplete delegates of their hash; Stop ends the tweens of a GameObject.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInBack, easeInCirc, easeInExpo,
		easeOutBack, easeOutBounce, easeOutCirc, easeOutCubic, easeOutExpo, easeOutQuint, easeOutSine,
	}

	private enum Kind { Move, Scale, Value }

	private Kind mKind;
	private Hashtable mArgs;
	private float mDelay, mTime, mElapsed;
	private bool mLocal, mBegun, mDone, mVector;
	private Vector3 mFrom, mTo;

	/// <summary>Pairs of key and value.</summary>
	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0) Debug.LogError("iTween.Hash: the last key has no value");
		var hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	/// <summary>Moves to "position" (or "x", "y", "z"), in the parent's space when "islocal" is true.</summary>
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }

	/// <summary>Scales to "scale" (or "x", "y", "z").</summary>
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }

	/// <summary>Gives onupdate the values from "from" to "to" (numbers or Vector3).</summary>
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }

	/// <summary>Ends every tween of the GameObject where it is, without their oncomplete.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.End();
	}

	private static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		// A new move or scale takes the transform over from the one it would fight with.
		if (kind != Kind.Value)
			foreach (iTween t in target.GetComponents<iTween>())
				if (t.mKind == kind) t.End();
		iTween tween = target.AddComponent<iTween>();
		tween.mKind = kind;
		tween.mArgs = args;
		tween.mDelay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.mTime = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.mLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
	}

	private void End()
	{
		if (mDone) return;
		mDone = true;
		Destroy(this);
	}

	private void Update()
	{
		if (mDone) return;
		mElapsed += Time.deltaTime;
		if (mElapsed < mDelay) return;
		if (!mBegun)
		{
			mBegun = true;
			Begin();
			Call("onstart", null);
			if (mDone) return;
		}
		float t = mTime <= 0 ? 1f : Mathf.Clamp01((mElapsed - mDelay) / mTime);
		Apply(t);
		if (mDone || t < 1f) return;
		End();
		Call("oncomplete", null);
	}

	// The values run between, taken when the tween starts (after its delay).
	private void Begin()
	{
		switch (mKind)
		{
		case Kind.Move:
			mFrom = mLocal ? transform.localPosition : transform.position;
			mTo = Target("position", mFrom);
			break;
		case Kind.Scale:
			mFrom = transform.localScale;
			mTo = Target("scale", mFrom);
			break;
		case Kind.Value:
			mVector = mArgs["from"] is Vector3;
			mFrom = mVector ? (Vector3)mArgs["from"] : new Vector3(Convert.ToSingle(mArgs["from"]), 0, 0);
			mTo = mVector ? (Vector3)mArgs["to"] : new Vector3(Convert.ToSingle(mArgs["to"]), 0, 0);
			break;
		}
	}

	private Vector3 Target(string key, Vector3 current)
	{
		if (mArgs[key] is Vector3) return (Vector3)mArgs[key];
		if (mArgs.ContainsKey("x")) current.x = Convert.ToSingle(mArgs["x"]);
		if (mArgs.ContainsKey("y")) current.y = Convert.ToSingle(mArgs["y"]);
		if (mArgs.ContainsKey("z")) current.z = Convert.ToSingle(mArgs["z"]);
		return current;
	}

	private void Apply(float t)
	{
		Vector3 v = mFrom + (mTo - mFrom) * t;
		switch (mKind)
		{
		case Kind.Move:
			if (mLocal) transform.localPosition = v; else transform.position = v;
			Call("onupdate", null);
			break;
		case Kind.Scale:
			transform.localScale = v;
			Call("onupdate", null);
			break;
		case Kind.Value:
			Call("onupdate", mVector ? (object)v : v.x);
			break;
		}
	}

	// Calls the delegate under the key, with the value when it takes one (converted to its parameter's type).
	private void Call(string key, object value)
	{
		Delegate d = mArgs[key] as Delegate;
		if (d == null) return;
		ParameterInfo[] ps = d.GetType().GetMethod("Invoke").GetParameters();
		object[] args = new object[ps.Length];
		if (ps.Length > 0 && value != null)
			args[0] = ps[0].ParameterType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, ps[0].ParameterType);
		try { d.DynamicInvoke(args); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
	}
}
