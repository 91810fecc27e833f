/*
 * Fills a UILabel, taken from the field or from this object, with the common message named by
 * m_KeyString each time the object is enabled.
 */
using UnityEngine;
using System;
using Message;

public class ReplaceMessage : MonoBehaviour {

	public string m_KeyString;
	public UILabel m_Target;
	public bool m_RunOnlyOnce = true;

	private string m_Message;

	void OnEnable()
	{
		if(m_RunOnlyOnce == true && m_Message != null)
		{
			//すでに処理がされている場合はなにもしない
			return;
		}

		if(m_Target == null)
		{
			m_Target = GetComponent<UILabel>();
		}

		if(m_Target == null) return;

		// An unparsable or null key leaves BLANK, which is still looked up.
		Common_msg id = Common_msg.BLANK;
		try
		{
			id = (Common_msg)Enum.Parse(typeof(Common_msg), m_KeyString);
		} catch(Exception ex)
		{
			Debug.LogError(ex);
		}

		m_Message = Wellanor.Util.Singleton<MessageManager>.Instance.GetMessage(id);	
		
		m_Target.text = m_Message ?? "Invalid Message";
	}


}
