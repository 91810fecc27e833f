/*
 * Spins the object about z by m_Speed degrees every frame, so the rate follows the frame rate.
 */
using UnityEngine;

namespace Wellanor.Client.UI
{
    /// <summary>
    /// 検索中にネットワークボタンの周りを回る軌道
    /// </summary>
    public class NetworkOrbit : MonoBehaviour
    {
        [SerializeField]
        private float m_Speed = -2.0f;

        void Update()
        {
            transform.Rotate(0, 0, m_Speed);
        }
    }
}
