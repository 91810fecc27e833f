// Stand-in for NGUI's UIWidget: the base of what NGUI draws (color, size, texture, material); nothing is drawn here.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public Material material;
	public Texture mainTexture;

	/// <summary>Asks for the widget to be drawn again; there is nothing to redraw here.</summary>
	public void SetDirty() { }
}
