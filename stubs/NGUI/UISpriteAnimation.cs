// Stand-in for NGUI's UISpriteAnimation: its sprite's frames (the names starting with namePrefix) are not
// cycled; Play prints that they would play, with its GameObject's name.
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	public string namePrefix = "";

	public void Play()
	{
		Debug.Log("[animation] " + name + ": plays " + namePrefix);
	}
}
