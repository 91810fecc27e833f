/*
 * Records its local position in Awake, and Reset restores it with unit scale and no rotation; if
 * Reset runs before Awake, it calls Awake first, so the current position becomes the default.
 */
using UnityEngine;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// 接続中に指の動きに合わせて揺れるキャラクター
    /// </summary>
    public class Punicon : MonoBehaviour
    {
        private Vector3 mDefaultPosition;
        private bool mIsDefaultSaved;

        void Awake()
        {
            mDefaultPosition = transform.localPosition;
            mIsDefaultSaved = true;
        }

        /// <summary>
        /// 初期の位置と形に戻す
        /// </summary>
        public void Reset()
        {
            if (!mIsDefaultSaved) Awake();
            transform.localPosition = mDefaultPosition;
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;
        }
    }
}
