// Stand-in for NGUI's UISprite: a widget that shows a sprite of an atlas; each new sprite name is printed with its GameObject's name.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] private string mSpriteName = "";

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if ((value ?? "") == (mSpriteName ?? "")) return;
			mSpriteName = value;
			Debug.Log("[sprite] " + name + ": " + value);
		}
	}
}
