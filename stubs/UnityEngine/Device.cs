// Stand-in for what a phone's hardware gives the Unity engine (UnityEngine.Screen, Input, Handheld and
// their types): a small device state that typed commands change.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
}
