/*
 * Holds one app-list entry's data and display parts. App is set from outside, while the name
 * label, host label, icon and origin material are read-only views of serialized fields that
 * WellanorApp's template wiring fills.
 */
using UnityEngine;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// アプリ一覧の1項目が持つアプリ情報と表示部品
    /// </summary>
    public class AppInfoContainer : MonoBehaviour
    {
        [SerializeField]
        private UILabel m_Label;
        [SerializeField]
        private UILabel m_Host;
        [SerializeField]
        private UITexture m_Icon;
        [SerializeField]
        private Material m_MaterialOrigin;

        public AppInfo App { get; set; }
        public UILabel Label { get { return m_Label; } }
        public UILabel Host { get { return m_Host; } }
        public UITexture Icon { get { return m_Icon; } }
        public Material MaterialOrigin { get { return m_MaterialOrigin; } }
    }
}
