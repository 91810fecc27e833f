/*
 * Picks Japanese or English from the system language in Init, then loads the common message asset
 * for that language from Resources; GetMessage reads from it by the enum value's name.
 */
using UnityEngine;
using Message;

public class MessageManager : Wellanor.Util.Singleton<MessageManager>
{
	//現在の実行言語
	public MessageUtil.LANGUAGE m_Language;
	
	public MessageData m_Common_msg;

	protected override void Init()
	{
		if(Application.systemLanguage == SystemLanguage.Japanese)
		{
			//日本語
			m_Language = MessageUtil.LANGUAGE.JAPAN;
		} else
		{
			m_Language = MessageUtil.LANGUAGE.ENGLISH;
		}
		Open();
	}

	public void Open()
	{        
		// Calling Open again after changing m_Language reloads the asset; the log prints true when
		// loading failed.
		string path = "Message/Common_msg_" + MessageUtil.GetLanguageSuffix(m_Language) + ".msg";
        m_Common_msg = Resources.Load(path) as MessageData;
		Debug.Log("path=" + path.ToString() + "  obj=" + (m_Common_msg == null));
    }
   
	public string GetMessage(Common_msg id)
	{
		if(m_Common_msg == null)
		{
			Debug.LogError ("[Message] common message data is null. id:" + id);
			return "(Null)";
		}

		return m_Common_msg.GetString(id.ToString());
	}

	public bool IsReady()
	{
		return (m_Common_msg != null);
	}

}
