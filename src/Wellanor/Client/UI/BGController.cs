/*
 * Drives the background. PlayNoise shows the noise sprite and plays its animation, and each fade
 * swaps the back sprite's name, then tweens its color to blue or orange over m_FadeTime seconds.
 */
using UnityEngine;
using System;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// 背景: 検索中は青、接続中はオレンジ
    /// </summary>
    public class BGController : MonoBehaviour
    {
        [SerializeField]
        private UISprite m_Back;
        [SerializeField]
        private UISprite m_Noise;
        [SerializeField]
        private float m_FadeTime = 0.5f;

        public void PlayNoise()
        {
            m_Noise.gameObject.SetActive(true);
            UISpriteAnimation anim = m_Noise.GetComponent<UISpriteAnimation>();
            if (anim != null) anim.Play();
        }

        public void FadeToBlue()
        {
            FadeTo("bg_blue", new Color(0.2f, 0.5f, 1f));
        }

        public void FadeToOrange()
        {
            FadeTo("bg_orange", new Color(1f, 0.55f, 0.1f));
        }

        private void FadeTo(string spriteName, Color to)
        {
            // The start color is captured at call time, and iTween.Stop cancels any fade still
            // running, whose onupdate would otherwise keep overwriting the color.
            Color from = m_Back.color;
            m_Back.spriteName = spriteName;
            iTween.Stop(gameObject);
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", m_FadeTime,
                "onupdate", (Action<float>)((v) => { m_Back.color = Color.Lerp(from, to, v); })));
        }
    }
}
