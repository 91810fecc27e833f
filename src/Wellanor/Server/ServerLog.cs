/*
 * Static helpers that prefix server log lines with their tag and send them to the Unity console;
 * Info also colours the line.
 */
using UnityEngine;


namespace Wellanor.Server
{
	public class ServerLog
	{
		/// <summary>
		/// Indexed by the TAG value, so entries follow the enum order; the seven entries cover None
		/// through MAX.
		/// </summary>
		public static string [] colors = new string [] {
			"FFFFFF",
			"52CC29",
			"66FFCC",
			"99CCFF",
			"669999",
			"52CC29",
			"FFFFFF"
		};
		public enum TAG
		{
			None,
			Manager,
			Receiver,
			Service,
			State,
			Input,
			MAX
		}

		public static void Info (TAG tag, string log)
		{
			Debug.Log(
				"<color=#" + colors [(int)tag] + ">" +
                "[SVR:" + tag.ToString() + "] " + log +
                "</color>");
		}
		public static void Warning (TAG tag, string log)
		{
			Debug.LogWarning("[SVR:" + tag.ToString() + "] " + log);
		}
		public static void Error (TAG tag, string log)
		{
			Debug.LogError("[SVR:" + tag.ToString() + "] " + log);
		}
		public static void Exception (TAG tag, System.Exception e)
		{
			Debug.LogError("[CLI:" + tag.ToString() + "] " + e.Message);
		}
	}
}
