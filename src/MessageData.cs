/*
 * Stores messages as parallel lists, where m_Data[i] is the text for m_Key[i]; GetString returns
 * empty text and logs an error when a lookup fails.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataClassBase : ScriptableObject
{
	public int DATA_VERSION = 0;
}

public class MessageData : DataClassBase {
	public List<string> m_Key = new List<string>();
	public List<string> m_Data = new List<string>();

	public string GetString(string key)
	{
		//存在しないキー
		if (m_Key == null || !m_Key.Contains(key))
		{
			Debug.LogError ("Invalid Message Key (Not Found):" + key);
			return string.Empty;
		}

		// With duplicate keys the first match wins; keys {A,B} with data {x} make B fail the range
		// check below.
		int idx = m_Key.IndexOf(key);

		//範囲外
		if (m_Data == null || idx >= m_Data.Count)
		{
			Debug.LogError ("Invalid Message Key (Range Over):" + key);
            return string.Empty;
		}

		return m_Data[idx];
	}
}
