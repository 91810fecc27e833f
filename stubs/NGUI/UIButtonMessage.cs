// Stand-in for NGUI's UIButtonMessage: forwards a click on its GameObject to a function of a target
// (its own GameObject when none is set), and to the target's children too when includeChildren is set.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	public bool includeChildren;

	public void OnClick()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject to = target != null ? target : gameObject;
		if (to == gameObject && functionName == "OnClick") return; // it would forward to itself forever
		if (!includeChildren) { to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver); return; }
		foreach (Transform t in to.GetComponentsInChildren<Transform>())
			t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
