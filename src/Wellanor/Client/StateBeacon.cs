/*
 * State used while looking for host PCs on the network. Init adds the beacon service, the icon
 * request service and the UI search effect service to the base class's mServiceList when they are
 * found. It also attaches a handler that routes received server packets by type. APP_INFO asks a
 * host for an icon unless one is already held under "appName:ip". RES_HAS_ICON queues the chunk
 * download, and RES_ICON_CHUNK hands each chunk to the icon service for reassembly.
 */
using System;
using UnityEngine;

namespace Wellanor.Client
{
    /// <summary>
    /// ホストPCに対してビーコンを投げかけるための状態
    /// </summary>
    public class StateBeacon : StateBase
    {
        public override void Init()
        {
            // 使用するサービスを登録
            {
                // Each service is optional: one not found under ClientManager or UIManager is
                // skipped rather than added as null.
                UDPBeaconService newService = ClientManager.Instance.GetComponentInChildren<UDPBeaconService>();
                if (newService != null)
                {
                    mServiceList.Add(newService);
                }
            }

            UDPIconRequestService iconService = ClientManager.Instance.GetComponentInChildren<UDPIconRequestService>();
            if (iconService != null)
            {
                mServiceList.Add(iconService);
            }

            UI.Service.UISearchEffectService searchEffect = UI.UIManager.Instance.GetComponentInChildren<UI.Service.UISearchEffectService>();
            if (searchEffect != null)
            {
                mServiceList.Add(searchEffect);
            }

            // Event To Service 
            OnOneShotEventHandler += delegate(int type, object[] args)
            {
                // The packet type arrives as an int, and the layout of args depends on which type
                // it is.
                ServerPacketType receivedType = (ServerPacketType)type;
                switch (receivedType)
                {
                    // 見つけたアプリケーションについてのデータ
                    case ServerPacketType.APP_INFO:
                        AppInfo appInfo = (AppInfo)args[0];

                        // The key joins app name and IP with a colon, so the same app running on
                        // two hosts is tracked as two separate icons.
                        if (!ClientManager.Instance.IconList.ContainsKey(appInfo.appName + ":" + appInfo.ip))
                        {
                            ClientLog.Info(ClientLog.TAG.State, "StateBeacon Icon Transfer Req " + appInfo.Dump());
                            iconService.SendIconRequest(appInfo);
                        }

                        break;

                    // 見つけたアプリケーションのアイコンがあるかどうか
                    case ServerPacketType.RES_HAS_ICON:
                        ClientLog.Info(ClientLog.TAG.State, "StateBeacon> RES_HAS_ICON " + receivedType);
                        iconService.RequestIcon((IconInfo)args[0]);
                        break;

                    // アイコンデータ
                    case ServerPacketType.RES_ICON_CHUNK:
                        {
                            ClientLog.Info(ClientLog.TAG.State, "StateBeacon> CHUNK RECV ");
                            // Argument order is sender GUID, chunk index, valid byte count, then
                            // the data buffer; the GUID must match one registered earlier through
                            // RequestIcon or the chunk is dropped.
                            Guid guid = (Guid)args[0];
                            int chunkNo = (int)args[1];
                            int size = (int)args[2];
                            byte[] data = (byte[])args[3];
                            iconService.ReceiveIconChunk(guid, chunkNo, size, data);
                        }
                        break;

                    default:
                        break;
                }
            };
        }

        public override void OnEnter()
        {
            ClientLog.Info(ClientLog.TAG.State, "StateBeacon> Enter");
            // Logging before the base call and, in OnExit, after it makes the two log lines
            // bracket whatever the base state does.
            base.OnEnter();
        }

        public override void OnExit()
        {
            base.OnExit();
            ClientLog.Info(ClientLog.TAG.State, "StateBeacon> Exit");
        }
    }
}
