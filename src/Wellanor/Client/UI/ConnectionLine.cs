/*
 * Draws a line from m_From to m_To. StartDraw shows the object and places it, and FinishDraw hides
 * it. UpdatePositions does nothing unless a draw is in progress and both ends are set.
 */
using UnityEngine;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// リングから接続先アイコンへ伸びる線
    /// </summary>
    public class ConnectionLine : MonoBehaviour
    {
        [SerializeField]
        private Transform m_From;
        [SerializeField]
        private Transform m_To;

        private bool mIsDrawing;

        public void StartDraw()
        {
            mIsDrawing = true;
            gameObject.SetActive(true);
            UpdatePositions();
        }

        public void FinishDraw()
        {
            mIsDrawing = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 両端の位置に合わせて線を伸ばす
        /// </summary>
        public void UpdatePositions()
        {
            if (!mIsDrawing || m_From == null || m_To == null) return;

            Vector3 from = m_From.position;
            Vector3 diff = m_To.position - from;
            transform.position = from;
            // Sits at m_From, turned by the gap's angle and stretched along x by the gap's length
            // over the parent's world x scale; e.g. a gap of (3, 4) under a parent scaled 0.5
            // gives 53.13 degrees and an x scale of 10.
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * (float)System.Math.Atan2(diff.y, diff.x));
            transform.localScale = new Vector3(diff.magnitude / transform.parent.lossyScale.x, 1, 1);
        }
    }
}
