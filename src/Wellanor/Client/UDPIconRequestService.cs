/*
 * Downloads app icons from hosts over UDP in numbered chunks and reassembles them. SendIconRequest
 * sends a REQ_ICON packet to a discovered app. When a host says it has an icon, RequestIcon queues
 * its IconInfo and records it under the app's temporary GUID. The coroutine takes one queued
 * IconInfo at a time and sends one REQ_ICON_CHUNK per chunk index. ReceiveIconChunk validates and
 * stores chunks per GUID, and CheckTransferComplete checks count, total size and MD5 before
 * passing the merged bytes to ClientManager.AddAppTexture. Start creates all collections, so it
 * must run before any of this.
 */
using static Wellanor.Util.HashUtil;
using MsgPack;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellanor.Server;

namespace Wellanor.Client
{
    /// <summary>
    /// アイコンデータ要求を送信する
    /// </summary>
    public class UDPIconRequestService : ServiceBase
    {
        /// <summary>
        /// First-in, first-out list of icons whose chunks still need to be requested.
        /// </summary>
        private Queue<IconInfo> mRequestQueue;

        // マージしたアイコンを見つける用の辞書
        private Dictionary<Guid, IconInfo> mFoundBeacons;

        // 受信したchunkの入れ物1
        // 複数台からの要求用に、GUIDがキーの辞書
        private Dictionary<Guid, Dictionary<int, ReceivedChunk>> mReceived;

        // 受信したchunkの入れ物2
        // 組み合わせ
        private class ReceivedChunk
        {
            /// <summary>
            /// size counts the valid bytes in data, which may be longer; only size bytes are copied
            /// when merging.
            /// </summary>
            public int chunkNo;
            public int size;
            public byte[] data;

            public ReceivedChunk(int chunkNo, int size, byte[] data)
            {
                this.chunkNo = chunkNo;
                this.size = size;
                this.data = data;
            }
        }

        void Start()
        {
            // Created here rather than in StartService, so the collections and anything already
            // received survive stopping and restarting the service.
            mRequestQueue = new Queue<IconInfo>();
            mFoundBeacons = new Dictionary<Guid, IconInfo>();
            mReceived = new Dictionary<Guid, Dictionary<int, ReceivedChunk>>();
        }

        public override void StartService()
        {
            isServiceEnabled = true;

            StartCoroutine("RequestIconCoroutine");
        }

        public override void StopService()
        {
            isServiceEnabled = false;
            StopCoroutine("RequestIconCoroutine");
        }

        /// <summary>
        /// アイコンの要求を送信する
        /// </summary>
        public void SendIconRequest(AppInfo app)
        {
            // Requests made while the service is disabled are dropped without queuing.
            if (!isServiceEnabled)
            {
                return;
            }

            string identifier = ClientProperty.networkConf.appName;
            int serverPort = ClientProperty.networkConf.port;
            string deviceName = ClientProperty.networkConf.deviceName;
            string ipAddress = ClientProperty.networkConf.ip;
            Guid tempGuid = ClientProperty.networkConf.temporaryGuid;
            byte[] message = CreateMessage(ipAddress, serverPort, identifier, deviceName, tempGuid);
            Request(message, app);
        }

        byte[] CreateMessage(string ip, int port, string id, string device, Guid guid)
        {
            var packer = new ObjectPacker();
            byte[] info = packer.Pack(new BeaconInfo(id, ip, port, device, guid));
            byte[] composed = Util.PacketUtil.Combine((int)ClientPacketType.REQ_ICON, info);
            return composed;
        }

        /// <summary>
        /// 送信する
        /// </summary>
        void Request(byte[] message, AppInfo app)
        {
            // Uses a short-lived sender opened to the app's own IP and port and closed right
            // after, not the shared ClientManager sender.
            UDPSender sender = new UDPSender();
            sender.Init(app.ip, app.port);
            sender.SendBytes(message);
            sender.Close();
        }

        /// <summary>
        /// アイコン要求を行う
        /// </summary>
        public void RequestIcon(IconInfo info)
        {
            // Calling this again for the same app queues another full download, and the newest
            // IconInfo replaces the stored one used for validation.
            mRequestQueue.Enqueue(info);

            if (!mFoundBeacons.ContainsKey(info.appInfo.temporaryGuid)) {
                mFoundBeacons.Add(info.appInfo.temporaryGuid, info);
            }
            else {
                mFoundBeacons[info.appInfo.temporaryGuid] = info;
            }
        }

        /// <summary>
        /// アイコンデータを要求する
        /// </summary>
        IEnumerator RequestIconCoroutine()
        {
            while (isServiceEnabled)
            {
                // When idle, the loop polls once per frame by waiting for the end of the frame.
                if (mRequestQueue.Count == 0)
                {
                    // 何もしていないときは１F飛ばす
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                IconInfo info = mRequestQueue.Dequeue();
                var sender = new UDPSender();
                sender.Init(info.appInfo.ip, info.appInfo.port);

                // All chunk requests for one icon go out in a single burst with no wait in
                // between; chunkCount 4 sends indices 0 to 3. Each packet holds the type id, this
                // client's temporary GUID and the index as a 4-byte int.
                int chunks = info.chunkCount;
                for (int i = 0; i < chunks; i++)
                {
                    byte[] ret = Util.PacketUtil.Combine((int)ClientPacketType.REQ_ICON_CHUNK, ClientProperty.networkConf.temporaryGuid.ToByteArray(), BitConverter.GetBytes(i));
                    sender.SendBytes(ret);
                }
                sender.Close();
            }
        }

        /// <summary>
        /// アイコン1片データを受信する
        /// </summary>
        public void ReceiveIconChunk(Guid guid, int chunkNo, int size, byte[] data)
        {
            // Chunks from GUIDs with no announced icon are ignored.
            if (!mFoundBeacons.ContainsKey(guid))
            {
                return;
            }

            int chunkCount = mFoundBeacons[guid].chunkCount;
            // Out-of-range indices are rejected, so with chunkCount 4 only 0 to 3 are stored.
            if (chunkNo < 0 || chunkNo >= chunkCount)
            {
                return;
            }

            // A negative size, a size larger than the buffer or a null buffer would break the
            // later BlockCopy, so such chunks are dropped.
            if (data == null || size < 0 || size > data.Length)
            {
                return;
            }

            if (!mReceived.ContainsKey(guid))
            {
                mReceived.Add(guid, new Dictionary<int, ReceivedChunk>());
            }

            Dictionary<int, ReceivedChunk> chunks = mReceived[guid];
            // The first copy of each index is kept and later duplicates are ignored.
            if (!chunks.ContainsKey(chunkNo))
            {
                chunks.Add(chunkNo, new ReceivedChunk(chunkNo, size, data));
            }

            // Runs after every stored chunk, so the merge happens as soon as the last missing
            // index arrives.
            CheckTransferComplete(guid);
        }

        private void CheckTransferComplete(Guid guid)
        {
            Dictionary<int, ReceivedChunk> chunks = mReceived[guid];

            // 全chunkについて確認
            int total = mFoundBeacons[guid].chunkCount;
            int len = chunks.Count;

            // Stored keys are unique and range-checked, so a matching count normally means every
            // index is present; the TryGetValue loop below still returns if one is missing.
            if (total == len)
            {
                // 受信したchunkの合計サイズがアイコンサイズと一致するか確認
                long bufferSize = mFoundBeacons[guid].iconBufferSize;
                long receivedSize = 0;
                for (int i = 0; i < total; i++)
                {
                    ReceivedChunk c;
                    if (!chunks.TryGetValue(i, out c))
                    {
                        return;
                    }
                    receivedSize += c.size;
                }

                // Example: chunks of 1024, 1024 and 300 bytes sum to 2348, which must equal
                // iconBufferSize, or nothing is merged.
                if (bufferSize < 0 || receivedSize != bufferSize)
                {
                    return;
                }

                // 昇順に並び替えつつbyte[]統合
                byte[] merge = new byte[mFoundBeacons[guid].iconBufferSize];
                // Chunks are copied in index order at running offsets, so the example above writes
                // at 0, 1024 and 2048.
                int offset = 0;
                for (int i = 0; i < total; i++)
                {
                    ReceivedChunk c = chunks[i];
                    Buffer.BlockCopy(c.data, 0, merge, offset, c.size);
                    offset += c.size;    
                }

                // 配列ハッシュを確認する
                string hash = MD5.GetHash(merge);
                // The comparison is an exact string match, and on a mismatch the texture is not
                // added.
                if (hash.Equals(mFoundBeacons[guid].hash))
                {
                    Debug.Log(" Hash of marged chunk is right.");
                    ClientManager.Instance.AddAppTexture(guid, merge);
                }
            }
        }
    }
}
