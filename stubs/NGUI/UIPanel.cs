// Stand-in for NGUI's UIPanel: groups widgets into draw calls; nothing is drawn here, so there is nothing to rebuild.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public void RebuildAllDrawCalls() { }
}
