// Stand-in for NGUI's UICamera: sits on the UI's Camera (reached through the camera shortcut) and names the
// layers that receive events (every layer here: GameObjects have no layers).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public int eventReceiverMask = -1;
}
