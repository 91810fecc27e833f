/*
 * Destroys its own GameObject once m_LifeTime seconds of Time.time have passed since Start,
 * raising onPreDestroy just before. Disabling itself keeps Update from raising the event again
 * before Unity's deferred Destroy takes effect.
 */
using UnityEngine;
using System;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// 寿命が来たら自分のオブジェクトを破棄する (破棄の前に onPreDestroy)
    /// </summary>
    public class AutoDestroy : MonoBehaviour
    {
        [SerializeField]
        private float m_LifeTime = 4.0f;

        public event Action onPreDestroy;

        private float mBornTime;

        void Start()
        {
            mBornTime = Time.time;
        }

        void Update()
        {
            if (Time.time < mBornTime + m_LifeTime)
            {
                return;
            }
            if (onPreDestroy != null)
            {
                onPreDestroy();
            }
            enabled = false;
            Destroy(gameObject);
        }
    }
}
