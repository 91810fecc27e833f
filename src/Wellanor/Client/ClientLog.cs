/*
 * Writes client log lines through Unity's Debug at three levels, each prefixed with the tag's
 * name; e.g. Info(TAG.State, "x") prints "[CLI:State] x".
 */
using UnityEngine;


namespace Wellanor.Client
{
	public class ClientLog
	{
		public enum TAG
		{
			None,
			Manager,
			Receiver,
			State,
			UI,
			MAX
		}

		public static void Info (TAG tag, string log)
		{
			Debug.Log("[CLI:" + tag.ToString() + "] " + log);
		}
		public static void Warning (TAG tag, string log)
		{
			Debug.LogWarning("[CLI:" + tag.ToString() + "] " + log);
		}
		public static void Error (TAG tag, string log)
		{
			Debug.LogError("[CLI:" + tag.ToString() + "] " + log);
		}
	}
}
