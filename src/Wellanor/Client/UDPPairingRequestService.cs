/*
 * Asks the connected host to pair by repeatedly sending a WAIT_FOR_AUTH packet with this client's
 * persistent GUID and its MessagePack-packed network configuration. StartService loads or creates
 * the GUID, and publishes it as ClientProperty.clientGuid for the other services. It then caches
 * the shared sender, resets the retry count and starts the coroutine. The coroutine sends every
 * retryIntervalSec until StopService is called or retryLimit sends have gone out, and then it
 * reports OnAuthFailed. Stopping the service earlier ends the loop without reporting failure.
 */
using MsgPack;
using System;
using System.Collections;
using UnityEngine;
using Wellanor.Server;

namespace Wellanor.Client
{
    /// <summary>
    /// ホストPCへの疎通要求を送信する
    /// </summary>
    public class UDPPairingRequestService : ServiceBase
    {
        /// <summary>
        /// Reset on each StartService, so every pairing attempt gets the full retryLimit.
        /// </summary>
        private int mRetryCount = 0;     // 疎通要求送信を試みた回数

        [SerializeField]
        private int retryLimit = 6;      // 疎通要求送信回数上限

        [SerializeField]
        private float retryIntervalSec = 1;   // 疎通要求送信間隔

        private Guid mAuthGuid;

        private UDPSender mSender;

        /// <summary>
        /// クライアントのGUIDを取得する
        /// </summary>
        private static Guid GetClientGuid()
        {
            // Stored in PlayerPrefs under "CLIENT_GUID" so the host sees the same id across
            // launches; it is generated and saved on first use.
            string strGuid = PlayerPrefs.GetString("CLIENT_GUID", string.Empty);
            if (string.IsNullOrEmpty(strGuid))
            {
                // 無い場合、生成する
                Guid g = Guid.NewGuid();
                PlayerPrefs.SetString("CLIENT_GUID", g.ToString());
                PlayerPrefs.Save();
                return g;
            }

            // A stored value that is not a valid GUID string makes the Guid constructor throw a
            // FormatException.
            Guid guid = new Guid(strGuid);
            return guid;
        }

        void Start()
        {
        }

        public override void StartService()
        {
            if (ClientProperty.connectedApp.ip == null || ClientProperty.connectedApp.ip.Length == 0)
            {
                return;
            }

            // Published before the coroutine starts, so the keep-alive, sensor and disconnect
            // packets all carry the same GUID used here.
            mAuthGuid = GetClientGuid();
            ClientProperty.clientGuid = mAuthGuid;
            mSender = ClientManager.Instance.Sender;

            isServiceEnabled = true;
            mRetryCount = 0;
            StartCoroutine("SendAuthRequest");
        }

        public override void StopService()
        {
            isServiceEnabled = false;
            StopCoroutine("SendAuthRequest");
        }

        /// <summary>
        /// 認証要求を行う
        /// </summary>
        IEnumerator SendAuthRequest()
        {
            if (ClientProperty.connectedApp.ip == null || ClientProperty.connectedApp.ip.Length == 0)
            {
                yield return null;
            }

            while (isServiceEnabled && mRetryCount < retryLimit)
            {
                byte[] message = CreateMessage();
                mSender.SendBytes(message);

                Debug.Log("CLI SEND AUTH REQUEST " + mAuthGuid + "  TO>" + ClientProperty.connectedApp.port);
                yield return new WaitForSeconds(retryIntervalSec);

                // With retryLimit 6 and a 1 s interval, sends go out at about 0 to 5 s, and after
                // the sixth wait, about 6 s in, OnAuthFailed is called and the loop ends.
                mRetryCount++;
                if (mRetryCount >= retryLimit)
                {
                    ClientManager.Instance.OnAuthFailed();
                }
            }
        }

        /// <summary>
        /// 送信データを生成する
        /// </summary>
        byte[] CreateMessage()
        {
            
            var packer = new ObjectPacker();
            byte[] guidBytes = mAuthGuid.ToByteArray();
            byte[] devByte = packer.Pack(ClientProperty.networkConf);

            // The layout is the type id, the 16 GUID bytes, then the packed configuration.
            byte[] composed = Util.PacketUtil.Combine((int)ClientPacketType.WAIT_FOR_AUTH, guidBytes, devByte);

            return composed;
        }
    }
}
