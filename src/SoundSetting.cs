/*
 * Bundles a clip with its volume and a number that defaults to -1.
 */
using UnityEngine;

/// <summary>
/// サウンド再生用
/// </summary>
[System.Serializable]
public class SoundSetting
{
    public AudioClip Clip = null;
    public float Volume = 1.0f;
    public int UniqueNumber = -1;
}
