// Stand-in for NGUI's UILabel: a widget that shows a text; each new text is printed with its GameObject's name.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] private string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			if ((value ?? "") == (mText ?? "")) return;
			mText = value;
			Debug.Log("[label] " + name + ": " + value);
		}
	}
}
