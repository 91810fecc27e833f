/*
 * Sets the status sprite for pairing, connected and disconnected. Pairing and Connect call
 * onComplete at once, while Disconnect first shrinks the object away.
 */
using UnityEngine;
using System;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// 接続状態の表示 (接続中 / 接続済み / 切断)
    /// </summary>
    public class ConnectionStatus : MonoBehaviour
    {
        [SerializeField]
        private UISprite m_Status;

        public void Pairing(Action onComplete)
        {
            m_Status.spriteName = "status_pairing";
            if (onComplete != null) onComplete();
        }

        public void Connect(Action onComplete)
        {
            m_Status.spriteName = "status_connected";
            if (onComplete != null) onComplete();
        }

        /// <summary>
        /// 縮んで消える; onComplete はアニメーションの終わりに呼ばれる
        /// </summary>
        public void Disconnect(Action onComplete)
        {
            m_Status.spriteName = "status_disconnected";
            // When the object is not active in the hierarchy, no animation is played and
            // onComplete is called at once.
            if (!gameObject.activeInHierarchy)
            {
                if (onComplete != null) onComplete();
                return;
            }

            iTween.ScaleTo(gameObject, iTween.Hash(
                "scale", Vector3.zero,
                "islocal", true,
                "time", 0.3f,
                "oncomplete", (Action)(() =>
                {
                    // After the 0.3-second shrink to zero, the object is hidden and its scale
                    // restored to one, so a later activation shows it at full size.
                    gameObject.SetActive(false);
                    transform.localScale = Vector3.one;
                    if (onComplete != null) onComplete();
                })));
        }
    }
}
