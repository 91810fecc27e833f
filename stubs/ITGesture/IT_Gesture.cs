// Stand-in for IT_Gesture (the gesture events of InputTouches): drag events raised from the stand-in's touches.
// Once something subscribes, each frame it looks at UnityEngine.Input.touches: a touch that moves starts a
// drag (onDraggingStartE), each later move continues it (onDraggingE), and its end ends it (onDraggingEndE).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Where a dragging finger is.</summary>
public class DragInfo
{
	public Vector2 pos;
	public DragInfo(Vector2 pos) { this.pos = pos; }
}

public static class IT_Gesture
{
	public delegate void DraggingHandler(DragInfo dragInfo);

	private static DraggingHandler sStart, sDragging, sEnd;
	private static bool sHooked;
	// The fingers that drag, and where each was last.
	private static readonly Dictionary<int, Vector2> sActive = new Dictionary<int, Vector2>();

	public static event DraggingHandler onDraggingStartE { add { Hook(); sStart += value; } remove { sStart -= value; } }
	public static event DraggingHandler onDraggingE { add { Hook(); sDragging += value; } remove { sDragging -= value; } }
	public static event DraggingHandler onDraggingEndE { add { Hook(); sEnd += value; } remove { sEnd -= value; } }

	private static void Hook()
	{
		if (sHooked) return;
		sHooked = true;
		PlayerLoop.OnFrame += OnFrame;
	}

	private static void OnFrame()
	{
		var seen = new HashSet<int>();
		foreach (Touch t in Input.touches)
		{
			seen.Add(t.fingerId);
			bool dragging = sActive.ContainsKey(t.fingerId);
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
			{
				if (dragging) { sActive.Remove(t.fingerId); Raise(sEnd, t.position); }
			}
			else if (t.phase == TouchPhase.Moved)
			{
				sActive[t.fingerId] = t.position;
				Raise(dragging ? sDragging : sStart, t.position);
			}
		}
		// A finger that is gone without being seen to end.
		foreach (var finger in new List<KeyValuePair<int, Vector2>>(sActive))
			if (!seen.Contains(finger.Key)) { sActive.Remove(finger.Key); Raise(sEnd, finger.Value); }
	}

	private static void Raise(DraggingHandler handler, Vector2 pos)
	{
		if (handler == null) return;
		try { handler(new DragInfo(pos)); }
		catch (Exception e) { Debug.LogException(e); }
	}
}
