/*
 * Server state that answers discovery: Init collects the app-info and icon transfer services from
 * the ServerManager's object hierarchy into the state's service list and registers a handler that
 * routes client packets by type. Beacons get an app info reply, icon requests an icon reply, and
 * chunk requests a transfer of one icon chunk. Init needs to run once per instance, since each
 * call appends another handler.
 */
using UnityEngine;
using System;
using Wellanor.Util;

namespace Wellanor.Server
{
    public class StateAppInfoReply : StateBase
    {
        UDPAppInfoReplyService mAppInfoReplyService;
        UDPIconTransferService mIconTransferService;
        
        public StateAppInfoReply() : base()
        {
        }
        
        public override void Init ()
        {
            mAppInfoReplyService = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPAppInfoReplyService>();
            mIconTransferService = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPIconTransferService>();
            
            if (mAppInfoReplyService != null) {
                mServiceList.Add(mAppInfoReplyService);
            }
            if (mIconTransferService != null) {
                mServiceList.Add(mIconTransferService);
            }
            // The args differ by type: BEACON and REQ_ICON carry a BeaconInfo at index 0,
            // REQ_ICON_CHUNK a Guid at index 0 and a chunk index at index 1; other types are
            // ignored.
            OnOneShotEventHandler += (int type, object [] args) => {
                switch ((ClientPacketType)type) {
                case ClientPacketType.BEACON: {
                    mAppInfoReplyService.Reply((BeaconInfo)args [0]);
                    ServerLog.Info(ServerLog.TAG.State, "StateAppInfoReply Beacon Reply " + ((ClientPacketType)type) + "  " + ((BeaconInfo)args [0]).Dump());
                }
                    break;
                case ClientPacketType.REQ_ICON: {
                    mIconTransferService.Reply((BeaconInfo)args [0]);
                    ServerLog.Info(ServerLog.TAG.State, "StateAppInfoReply Icon Req Reply " + ((BeaconInfo)args [0]).Dump());
                }
                    break;
                case ClientPacketType.REQ_ICON_CHUNK: {
                    mIconTransferService.TransferIconChunk((Guid)args [0], (int)args [1]);
                    ServerLog.Info(ServerLog.TAG.State, "StateAppInfoReply Chunk Reply " + (Guid)args [0] + "  " + (int)args [1]);
                }
                    break;
                default:
                    break;
                }
            };
        }
        public override void OnEnter ()
        {
            // Logs before the base call on enter and after it on exit.
            ServerLog.Info(ServerLog.TAG.State, "StateAppInfoReply> Enter");
            base.OnEnter();
        }
        public override void OnExit ()
        {
            base.OnExit();
            ServerLog.Info(ServerLog.TAG.State, "StateAppInfoReply> Exit");
        }
    }
}
