/*
 * A dialog that shows a title and body with either an OK button or Yes and No buttons, and keeps
 * the callback given to Open until Close. Button clicks go to UIManager.CloseDialog with the
 * chosen result, and Close hides the dialog and hands that result to the stored callback.
 */
using UnityEngine;
using System;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// システムダイアログ: OK または はい/いいえ
    /// </summary>
    public class UI_Dialog : UIControllerBase
    {
        [SerializeField]
        private UILabel m_Title;
        [SerializeField]
        private UILabel m_Body;
        [SerializeField]
        private GameObject m_ButtonOK;
        [SerializeField]
        private GameObject m_ButtonYes;
        [SerializeField]
        private GameObject m_ButtonNo;

        private Dialog.Type mType;
        private Action<Dialog.Result> mOnComplete;

        public Dialog.Type CurentType
        {
            get { return mType; }
        }

        public void Open(Dialog.Type type, string title, string body, Action<Dialog.Result> onComplete)
        {
            mType = type;
            mOnComplete = onComplete;
            gameObject.SetActive(true);
            m_Title.text = title;
            m_Body.text = body;
            // A type that is neither OK nor YesNo leaves all three buttons hidden.
            m_ButtonOK.SetActive(type == Dialog.Type.OK);
            m_ButtonYes.SetActive(type == Dialog.Type.YesNo);
            m_ButtonNo.SetActive(type == Dialog.Type.YesNo);
        }

        public void Close(Dialog.Result result)
        {
            gameObject.SetActive(false);
            // Cleared before the call, so each Open's callback runs at most once, even if Close is
            // called again.
            Action<Dialog.Result> onComplete = mOnComplete;
            mOnComplete = null;
            if (onComplete != null) onComplete(result);
        }

        /// <summary>
        /// ボタン (UIButtonMessage から)
        /// </summary>
        public void OnClick(GameObject buttonObj)
        {
            // Only No gives No; OK and Yes both give Yes.
            UIManager.Instance.CloseDialog(buttonObj == m_ButtonNo ? Dialog.Result.No : Dialog.Result.Yes);
        }
    }
}
