/*
 * Sends a single DISCONNECT packet carrying the client GUID through ClientManager's shared sender.
 * StartService must run before Request because it caches that sender, and Request does nothing
 * while the service is disabled.
 */
using UnityEngine;
using Wellanor.Server;

namespace Wellanor.Client
{
    /// <summary>
    /// 切断要求
    /// </summary>
    public class UDPDisconnectRequestService : ServiceBase
    {
        private UDPSender mSender;

        void Start()
        {
        }

        public override void StartService()
        {
            mSender = ClientManager.Instance.Sender;
            isServiceEnabled = true;
        }

        public override void StopService()
        {
            isServiceEnabled = false;
        }

        /// <summary>
        /// 要求を送信する
        /// </summary>
        public void Request()
        {
            if (!isServiceEnabled)
            {
                return;
            }

            byte[] message = CreateMessage();
            Send(message);
        }

        byte[] CreateMessage()
        {
            // The payload is the DISCONNECT type id followed by the 16 bytes of clientGuid, which
            // the pairing service assigns.
            byte[] bytes = Util.PacketUtil.Combine((int)ClientPacketType.DISCONNECT, ClientProperty.clientGuid.ToByteArray()); 
            return bytes;
        }

        /// <summary>
        /// パケットを送信
        /// </summary>
        void Send(byte[] message)
        {
            mSender.SendBytes(message);
        }
    }
}
