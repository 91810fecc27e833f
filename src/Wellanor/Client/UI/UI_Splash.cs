/*
 * Plays the splash sequence. It shows the backdrop, waits 0.1 seconds, starts the splash sound and
 * sprite animation, holds for 1.2 seconds, then fades the backdrop out. Points along the fade
 * trigger the background noise, the menu and a ball animation once each. When the fade ends, the
 * object closes and destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellanor;
using Wellanor.Util;

namespace Wellanor.Client.UI
{
	public class UI_Splash : UIControllerBase
    {
		[SerializeField]
        private UISprite m_Back;
        [SerializeField]
        private UISprite m_SpriteAnimation;
        [SerializeField]
        private UISprite m_BallSpriteAnimation;

        public override void Open(Action<Boolean> onComplete)
        {
            // The ball animation stays hidden until the fade is nearly over.
            m_BallSpriteAnimation.gameObject.SetActive(false);
            // The coroutine runs alongside, and base.Open is called at once without waiting for
            // the splash.
            StartCoroutine(PreparePlay());
            base.Open(onComplete);
        }

        public override void Close(Action<Boolean> onComplete)
        {
            base.Close(onComplete);
        }

        private IEnumerator PreparePlay()
        {
            m_Back.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            SoundManager.Instance.PlaySE("SPLASH", -1, 0, false);
            PlaySplash();
        }

        private void PlaySplash()
        {
            m_Back.gameObject.SetActive(true);
            m_BallSpriteAnimation.gameObject.SetActive(false);
            m_SpriteAnimation.gameObject.SetActive(true);

            Action<float> OpenAlphaUpdate = (v) =>
            {

            };

            // The update callback is empty, so this tween is only a 1.2 second hold before the
            // fade.
            iTween.ValueTo(this.gameObject, iTween.Hash(
                        "name", "open",
                        "from", 0,
                        "to", 255,
                        "time", 1.2f,
                        "onupdate", OpenAlphaUpdate,
                        "oncomplete", new Action(() =>
                        {
                            FadeoutSplash();
                        })));
        }

        private void FadeoutSplash()
        {
            // These flags are captured by the update closure, so each trigger fires once per fade
            // even though the update runs many times.
            bool isMenuOpened = false;
            bool isNoisePlayed = false;
            bool isBallPlayed = false;

            
            Action<float> OpenAlphaUpdate = (v) =>
                {
                    Color32 color = m_Back.color;
                    color.a = (byte)v;
                    m_Back.color = color;

                    // The value falls from 255, so the triggers fire in the order noise (below
                    // 250), menu (below 160), ball (below 40). A single update that crosses
                    // several thresholds fires them together, in code order.
                    if (v < 40 && !isBallPlayed)
                    {
                        isBallPlayed = true;
                        m_BallSpriteAnimation.gameObject.SetActive(true);
                        UISpriteAnimation anim = m_BallSpriteAnimation.GetComponent<UISpriteAnimation>();
                        anim.enabled = true;
                        anim.Play();
                    }

                    if (v < 250 && !isNoisePlayed)
                    {
                        isNoisePlayed = true;
                        UIManager.Instance.BgController.PlayNoise();
                        UIManager.Instance.BgController.FadeToBlue();
                    }
                    if (v < 160 && !isMenuOpened)
                    {
                        isMenuOpened = true;
                        UIManager.Instance.OpenMenu();
                    }
                };

            iTween.ValueTo(this.gameObject, iTween.Hash(
                        "name", "open",
                        "from", 255,
                        "to", 0,
                        "time", 0.5f,
                        "delay", 0f,
                        "easetype",iTween.EaseType.easeOutSine,
                        "onupdate", OpenAlphaUpdate,
                        "oncomplete", new Action(() =>
                        {
                            FinishFade();
                        })));


        }

        private void FinishFade()
        {
            // The close callback deactivates and destroys this object, then unloads assets that
            // are no longer referenced now that the splash is gone.
            Close(new Action<Boolean>((input) =>
                {
                    this.gameObject.SetActive(false);
                    GameObject.Destroy(this.gameObject);

                    Resources.UnloadUnusedAssets();
                }));
            
        }
    }
}
