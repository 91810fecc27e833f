/*
 * While enabled, broadcasts a UDP beacon every intervalSec seconds describing this client: app
 * name, IP, port, device name and temporary GUID. Hosts on the local network use it to find the
 * client. The first loop pass that sees Wi-Fi on with a non-empty IP starts the ClientReceiver
 * singleton. That happens once per StartService, and every pass refreshes the stored SSID. When
 * Wi-Fi is off, each pass clears the SSID and calls ClientManager.OnWifiDisable, so it fires every
 * interval rather than once.
 */
using MsgPack;
using System;
using System.Collections;
using UnityEngine;
using Wellanor.Server;

namespace Wellanor.Client
{
    /// <summary>
    /// ローカルネットワーク上に、ビーコンを投げるサービス
    /// ビーコンを検知したら、データ受信(つまりホストへの自動接続)を開始する
    /// </summary>
    public class UDPBeaconService : ServiceBase
    {
        /// <summary>
        /// Reset in both StartService and StopService, so the receiver is started again after the
        /// service restarts.
        /// </summary>
        private bool isWifiFound;  // 接続しているWi-Fiアドレスを発見?

        [SerializeField]
        private float intervalSec = 3;        // Beaconを送信する間隔

        void Start()
        {
        }

        public override void StartService()
        {
            isServiceEnabled = true;
            isWifiFound = false;
            // Started by name because Unity's StopCoroutine with a string only stops coroutines
            // that were started with that same string.
            StartCoroutine("SendBeacon");
        }

        public override void StopService()
        {
            isServiceEnabled = false;
            isWifiFound = false;
            StopCoroutine("SendBeacon");
        }

        /// <summary>
        /// Beaconを周期的に送信する
        /// </summary>
        IEnumerator SendBeacon()
        {
            // The loop also ends on its own at the next wake-up once isServiceEnabled is false.
            while (isServiceEnabled)
            {
                if (Native.IsWifiEnable())
                {
                    // Wi-Fi情報を更新
                    string wifiIp = ClientNetworkUtil.getIpAddress();
                    // This IP is only checked for being non-empty; the beacon itself carries
                    // networkConf.ip.
                    if (!string.IsNullOrEmpty(wifiIp) && !isWifiFound)
                    {
                        Util.Singleton<ClientReceiver>.Instance.StartReceiver();
                        isWifiFound = true;
                    }

                    ClientProperty.wifiSSID = Native.GetWifiSSID();

                    // ビーコンを撒く
                    string identifier = ClientProperty.networkConf.appName;
                    int serverPort = ClientProperty.networkConf.port; 

                    // The beacon is broadcast to this port, while serverPort travels inside the
                    // payload so hosts know where to reply.
                    int broadcastPort = ClientProperty.broadcastPost;
                    string deviceName = ClientProperty.networkConf.deviceName;
                    string ipAddress = ClientProperty.networkConf.ip;
                    byte[] message = CreateMessage(ipAddress, serverPort, identifier, deviceName, ClientProperty.networkConf.temporaryGuid);
                    UDPSender.BroadCast(message, broadcastPort);

                    Debug.Log("CLI BEACON SEND " + ipAddress + " " + serverPort + " " + identifier);
                }
                else
                {
                    ClientProperty.wifiSSID = string.Empty;
                    ClientManager.Instance.OnWifiDisable();
                }
    
                yield return new WaitForSeconds(intervalSec);
            }
        }

        /// <summary>
        /// 送信データを生成する
        /// </summary>
        byte[] CreateMessage(string ip, int port, string id, string device, Guid guid)
        {
            // The packet is the BEACON type id combined with the MessagePack-serialized
            // BeaconInfo; the icon request uses the same payload under a different type id.
            var packer = new ObjectPacker();
            byte[] info = packer.Pack(new BeaconInfo(id, ip, port, device, guid));
            byte[] composed = Util.PacketUtil.Combine((int)ClientPacketType.BEACON, info);
            return composed;
        }

    }
}
