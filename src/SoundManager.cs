/*
 * Loads a sound list from Resources on Init, keeps its SE entries in a dictionary by key, and
 * plays them through one AudioSource on the same GameObject. PlaySE relies on the dictionary Init
 * fills: it looks the key up, then plays once, loops the clip, or waits in a coroutine before
 * playing once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// サウンド管理: SoundList のキーで効果音を鳴らす
/// </summary>
public class SoundManager : Wellanor.Util.Singleton<SoundManager>
{
	[SerializeField]
	private string m_SoundListPath = "Sound/SoundList";

	private Dictionary<string, SoundSetting> m_SE;
	private AudioSource m_Source;

	protected override void Init()
	{
		m_SE = new Dictionary<string, SoundSetting>();
		m_Source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();

		SoundList list = Resources.Load(m_SoundListPath) as SoundList;
		if (list == null)
		{
			Debug.LogError("[Sound] sound list is not found: " + m_SoundListPath);
			// With no list, m_SE stays empty and every PlaySE logs a not-found error.
			return;
		}

		int number = 0;
		foreach (SoundList.InnerClass param in list.Param)
		{
			if (param.SoundType != SoundList.SOUND_TYPE.SE) continue;
			SoundSetting setting = new SoundSetting();
			setting.Clip = Resources.Load(param.AssetPath) as AudioClip;
			setting.Volume = param.Volume;
			// Numbers count SE entries only, in list order; a repeated key keeps the later entry.
			setting.UniqueNumber = number++;
			m_SE[param.SoundKey] = setting;
		}
	}

	/// <summary>
	/// 効果音を鳴らす
	/// </summary>
	/// <param name="key">SoundList のキー</param>
	/// <param name="uniqueNumber">-1 ならキーの音</param>
	/// <param name="delay">遅延秒</param>
	/// <param name="loop">ループ</param>
	public void PlaySE(string key, int uniqueNumber = -1, float delay = 0, bool loop = false)
	{
		SoundSetting setting;
		if (!m_SE.TryGetValue(key, out setting))
		{
			Debug.LogError("[Sound] SE is not found: " + key);
			return;
		}

		if (delay > 0)
		{
			// A delayed call ignores loop and plays once after the wait.
			StartCoroutine(PlayLater(setting, delay));
			return;
		}
		m_Source.loop = loop;
		if (loop)
		{
			m_Source.clip = setting.Clip;
			m_Source.volume = setting.Volume;
			m_Source.Play();
			return;
		}
		m_Source.PlayOneShot(setting.Clip, setting.Volume);
	}

	private IEnumerator PlayLater(SoundSetting setting, float delay)
	{
		yield return new WaitForSeconds(delay);
		m_Source.PlayOneShot(setting.Clip, setting.Volume);
	}
}
