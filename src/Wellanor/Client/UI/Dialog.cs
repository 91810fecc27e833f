using System;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// ダイアログデータ型
    /// </summary>
    public class Dialog
    {
        /// <summary>
        /// ダイアログの種別
        /// </summary>
        public enum Type
        {
            OK,             // OKボタン
            YesNo,          // はいといいえボタン
        }

        /// <summary>
        /// ダイアログの結果
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// None is the zero value, so a Result that was never assigned reads as "no answer
            /// yet".
            /// </summary>
            None = 0,
            Yes,
            No,
        }
    }
}
