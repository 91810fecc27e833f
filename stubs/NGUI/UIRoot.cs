// Stand-in for NGUI's UIRoot: the size the UI is laid out for, and which side of the screen it fits.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualWidth = 720;
	public int manualHeight = 1280;
	public bool fitWidth = false;
	public bool fitHeight = true;
}
