/*
 * While connected to a host, sends a KEEP_ALIVE packet with the client GUID every retryIntervalSec
 * seconds through ClientManager's shared sender. StartService returns without enabling anything
 * when no connected app IP is set.
 */
using System.Collections;
using UnityEngine;
using Wellanor.Server;

namespace Wellanor.Client
{
    /// <summary>
    /// Keep Aliveを送信する
    /// </summary>
    public class UDPKeepAliveService : ServiceBase
    {
        private UDPSender mSender;

        [SerializeField]
        private float retryIntervalSec = 1;   // Keep Aliveを送信する間隔

        void Start()
        {
        }

        public override void StartService()
        {
            if (ClientProperty.connectedApp.ip == null || ClientProperty.connectedApp.ip.Length == 0)
            {
                return;
            }

            // The shared sender is cached here, so StartService must succeed before the coroutine
            // sends anything.
            mSender = ClientManager.Instance.Sender;

            isServiceEnabled = true;
            StartCoroutine("SendKeepAlive");
        }

        public override void StopService()
        {
            isServiceEnabled = false;
            StopCoroutine("SendKeepAlive");
        }


        IEnumerator SendKeepAlive()
        {
            if (ClientProperty.connectedApp.ip == null || ClientProperty.connectedApp.ip.Length == 0)
            {
                yield return null;
            }

            // Repeats until StopService clears the flag; the GUID it sends is the one the pairing
            // service stored in ClientProperty.clientGuid.
            while (isServiceEnabled)
            {
                byte[] message = CreateMessage();
                mSender.SendBytes(message);

                Debug.Log("CLI SEND KEEP ALIVE " + ClientProperty.clientGuid + "  TO>" + ClientProperty.connectedApp.port);
                yield return new WaitForSeconds(retryIntervalSec);

            }
        }

        byte[] CreateMessage()
        {
            // The packet is the KEEP_ALIVE type id followed by the 16 GUID bytes.
            byte[] guidBytes = ClientProperty.clientGuid.ToByteArray();
            byte[] composed = Util.PacketUtil.Combine((int)ClientPacketType.KEEP_ALIVE, guidBytes);
            return composed;
        }
    }
}
