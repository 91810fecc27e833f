// Stand-in for NGUI's UIScrollView: the area the app list scrolls in; nothing is dragged or clipped here, so
// its notifications are never raised and it is always within its bounds.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	public void ResetPosition() { }
	public bool RestrictWithinBounds(bool instant) { return false; }
}
