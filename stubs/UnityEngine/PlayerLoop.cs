// Stand-in for the Unity engine's host: the player loop that runs frames at Application.targetFrameRate
// and calls the lifecycle methods by name, private ones included, as Unity does; and MonoBehaviour with
// its coroutines (by enumerator and by method name, WaitForSeconds, WaitForEndOfFrame, nested IEnumerator).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly string mMethodName;
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal float mWakeTime;
		internal bool mEndOfFrame;
		internal Coroutine mWaitFor;
		internal bool mDone;

		internal Coroutine(IEnumerator routine, string methodName)
		{
			mMethodName = methodName;
			mStack.Push(routine);
		}

		// Runs the routine until it yields something to wait for.
		internal void Advance()
		{
			mEndOfFrame = false; mWaitFor = null;
			while (!mDone && mStack.Count > 0)
			{
				IEnumerator top = mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); mDone = true; return; }
				if (mDone) return;
				if (!more) { mStack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { mStack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) mWakeTime = Time.time + ((WaitForSeconds)y).mSeconds;
				else if (y is WaitForEndOfFrame) mEndOfFrame = true;
				else if (y is Coroutine) mWaitFor = (Coroutine)y;
				return;
			}
			mDone = true;
		}

		internal bool Ready(bool endOfFrame)
		{
			if (mDone || endOfFrame != mEndOfFrame) return false;
			if (mWaitFor != null) return mWaitFor.mDone;
			return Time.time >= mWakeTime;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted, mOnEnableCalled;
		internal List<Coroutine> mCoroutines = new List<Coroutine>();

		internal void ResetLifecycle()
		{
			mAwoken = mStarted = mOnEnableCalled = false;
			mCoroutines = new List<Coroutine>();
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Start(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = PlayerLoop.Find(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object[] args = m.GetParameters().Length == 1 ? new[] { value } : new object[0];
			return Start((IEnumerator)m.Invoke(this, args), methodName);
		}
		/// <summary>
		/// Unity refuses to start a coroutine on a MonoBehaviour whose object is inactive and logs
		/// an error instead. This stub starts it and runs it to its first yield anyway.
		/// </summary>
		private Coroutine Start(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			var co = new Coroutine(routine, methodName);
			lock (mCoroutines) mCoroutines.Add(co);
			co.Advance();
			return co;
		}
		public void StopCoroutine(string methodName) { Stop(c => c.mMethodName == methodName); }
		public void StopAllCoroutines() { Stop(c => true); }
		private void Stop(Func<Coroutine, bool> which)
		{
			lock (mCoroutines)
			{
				foreach (Coroutine c in mCoroutines.Where(which)) c.mDone = true;
				mCoroutines.RemoveAll(c => c.mDone);
			}
		}
		internal void RunCoroutines(bool endOfFrame)
		{
			Coroutine[] ready;
			lock (mCoroutines) ready = mCoroutines.Where(c => c.Ready(endOfFrame)).ToArray();
			foreach (Coroutine c in ready)
			{
				// While the component is disabled but its object is active, this stub skips its
				// coroutines, and they resume once it is enabled again. Unity keeps running the
				// coroutines of a disabled MonoBehaviour.
				if (!isActiveAndEnabled && !mDestroyed) break;
				c.Advance();
			}
			lock (mCoroutines) mCoroutines.RemoveAll(c => c.mDone);
		}
	}

	/// <summary>
	/// The host's frame loop. The program's start builds its objects, then calls Run (or a test calls Step).
	/// </summary>
	public static class PlayerLoop
	{
		private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		private static readonly List<GameObject> sGameObjects = new List<GameObject>();
		private static readonly List<Object> sDestroyQueue = new List<Object>();
		private static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
		private static float sFixedTime;
		internal static volatile bool sQuitRequested;

		/// <summary>Lines that the program's start reads between frames (typed commands).</summary>
		public static event Action OnFrame;

		internal static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + "." + name;
			lock (sMethods)
			{
				MethodInfo m;
				if (sMethods.TryGetValue(key, out m)) return m;
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				sMethods[key] = m;
				return m;
			}
		}

		/// <summary>Calls a method by name, as Unity calls its messages.</summary>
		internal static void Call(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = Find(b.GetType(), name);
			if (m == null) return;
			int n = m.GetParameters().Length;
			if (n > args.Length) { if (n == 1 && args.Length == 0) args = new object[] { null }; else return; }
			try
			{
				object r = m.Invoke(b, n == 0 ? null : args.Take(n).ToArray());
				if (r is IEnumerator) b.StartCoroutine((IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Track(MonoBehaviour b) { lock (sBehaviours) sBehaviours.Add(b); }
		internal static void Register(MonoBehaviour b)
		{
			Track(b);
			Activate(b);
		}
		internal static void Activate(MonoBehaviour b)
		{
			if (b.mDestroyed || !b.gameObject.activeInHierarchy) return;
			if (!b.mAwoken) { b.mAwoken = true; Call(b, "Awake"); }
			if (b.mEnabled && !b.mOnEnableCalled && b.gameObject.activeInHierarchy) { b.mOnEnableCalled = true; Call(b, "OnEnable"); }
		}
		internal static void Deactivate(MonoBehaviour b)
		{
			if (!b.mOnEnableCalled) return;
			b.mOnEnableCalled = false;
			b.StopAllCoroutines();
			if (b.mEnabled) Call(b, "OnDisable");
		}

		internal static void Track(GameObject go) { lock (sGameObjects) sGameObjects.Add(go); }
		internal static IEnumerable<GameObject> AllGameObjects()
		{
			lock (sGameObjects) return sGameObjects.ToArray();
		}

		private static MonoBehaviour[] Live()
		{
			lock (sBehaviours) return sBehaviours.Where(b => !b.mDestroyed).ToArray();
		}

		private static void Each(string message)
		{
			foreach (MonoBehaviour b in Live())
				if (b.mStarted && !b.mDestroyed && b.isActiveAndEnabled) Call(b, message);
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.NextFrame();
			Input.NextFrame();
			foreach (MonoBehaviour b in Live())
			{
				if (b.mStarted || b.mDestroyed || !b.mAwoken || !b.isActiveAndEnabled) continue;
				b.mStarted = true;
				Call(b, "Start");
			}
			while (sFixedTime + Time.fixedDeltaTime <= Time.time)
			{
				sFixedTime += Time.fixedDeltaTime;
				Each("FixedUpdate");
			}
			Each("Update");
			foreach (MonoBehaviour b in Live()) b.RunCoroutines(false);
			Each("LateUpdate");
			foreach (MonoBehaviour b in Live()) b.RunCoroutines(true);
			if (OnFrame != null) OnFrame();
			FlushDestroyed();
		}

		/// <summary>Runs frames at the target frame rate until Application.Quit, then ends as Unity does.</summary>
		public static void Run()
		{
			sQuitRequested = false;
			while (!sQuitRequested)
			{
				double start = Time.realtimeSinceStartup;
				Step();
				// A target of zero or below runs the loop at 60 frames per second here, while
				// Unity then uses the platform's default rate.
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				int wait = (int)((1.0 / fps - (Time.realtimeSinceStartup - start)) * 1000);
				if (wait > 0) Thread.Sleep(wait);
			}
			Quit();
		}

		/// <summary>
		/// Runs the loop while a thread reads typed lines from the console: each line goes to onLine between
		/// frames, on the loop's thread; the end of input quits.
		/// </summary>
		public static void Run(Action<string> onLine)
		{
			var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
				Application.Quit();
			});
			reader.IsBackground = true;
			reader.Start();
			OnFrame += () =>
			{
				string line;
				while (lines.TryDequeue(out line)) onLine(line);
			};
			Run();
		}

		/// <summary>OnApplicationQuit to every object, then each is disabled and destroyed.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in Live()) Call(b, "OnApplicationQuit");
			foreach (MonoBehaviour b in Live()) DestroyNow(b);
		}

		/// <summary>OnApplicationPause(paused) to every object, as when the phone app goes to or returns from the background.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in Live()) Call(b, "OnApplicationPause", paused);
		}

		// Destroyed at the end of the frame, as Unity does.
		internal static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null)) return;
			lock (sDestroyQueue) sDestroyQueue.Add(obj);
		}

		private static void FlushDestroyed()
		{
			Object[] due;
			lock (sDestroyQueue)
			{
				due = sDestroyQueue.ToArray();
				sDestroyQueue.Clear();
			}
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.mDestroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.mChildren.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.mComponents.ToArray()) DestroyNow(c);
				if (go.transform.mParent != null) go.transform.mParent.mChildren.Remove(go.transform);
				go.mDestroyed = true;
				lock (sGameObjects) sGameObjects.Remove(go);
				return;
			}
			MonoBehaviour b = obj as MonoBehaviour;
			if (b != null)
			{
				Deactivate(b);
				if (b.mAwoken) Call(b, "OnDestroy");
				lock (sBehaviours) sBehaviours.Remove(b);
			}
			Component comp = obj as Component;
			// A destroyed Transform stays in its object's component list but is marked destroyed,
			// so it then compares equal to null. Unity refuses to destroy a Transform and logs an
			// error instead.
			if (comp != null && !(comp is Transform)) comp.gameObject.mComponents.Remove(comp);
			obj.mDestroyed = true;
		}
	}
}
