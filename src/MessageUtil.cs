/*
 * Defines the message keys and the two languages, and maps a language to its file suffix: JAPAN
 * gives "jp", and any other value gives "en".
 */
namespace Message
{
	/// <summary>
	/// メッセージのキー (Common_msg_*.msg の m_Key)
	/// </summary>
	public enum Common_msg
	{
		BLANK,
		ERR_CONNECTION,
		ERR_CONNECTION_LOST,
		ERR_FAILED_CONNECT_APP,
		ERR_NO_WIFI,
		ERR_SETTING,
		MSG_DISCONNECT_TITLE,
		MSG_DISCONNECT_CONFIRM,
		MSG_QUIT_TITLE,
		MSG_QUIT_MESSAGE,
	}

	public class MessageUtil
	{
		public enum LANGUAGE
		{
			JAPAN,
			ENGLISH,
		}

		public static string GetLanguageSuffix(LANGUAGE language)
		{
			return language == LANGUAGE.JAPAN ? "jp" : "en";
		}
	}
}
