using UnityEngine;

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

            byte[] message = CreateReplyMessage();
            Send(message);
        }

        byte[] CreateReplyMessage()
        {
            byte[] bytes = Util.PacketUtil.Combine(0x10000006, ClientProperty.clientGuid.ToByteArray()); 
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
