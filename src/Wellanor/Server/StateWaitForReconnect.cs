/*
 * Server state that holds a dropped session open for reconnectAllowLimit seconds. DATA or
 * KEEP_ALIVE from the paired client tells the ServerManager the client is back, WAIT_FOR_AUTH gets
 * a pairing reply, and BEACON or DISCONNECT ends the session; if nothing brings the client back in
 * time, OnUpdate reports the timeout once.
 */
using UnityEngine;
using System;
using Wellanor.Util;


namespace Wellanor.Server
{
    public class StateWaitForReconnect : StateBase
    {
        [SerializeField]
        private float reconnectAllowLimit = 30.0f;
        
        float mBaseTime;
        bool mReconnectEnabled;

        public StateWaitForReconnect() : base()
        {
        }
        
        public override void Init ()
        {
            UDPPairingReplyService pairing  = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPPairingReplyService>();
            mServiceList.Add(pairing);

            OnOneShotEventHandler += (int type, object [] args) => {
                switch ((ClientPacketType)type) {
                case ClientPacketType.DATA:
                case ClientPacketType.KEEP_ALIVE: {
                    // The Guid check covers only these two types, so only they need a Guid at
                    // index 0; packets from other senders are logged and ignored.
                    if (!GuidUtil.IsSame(ServerProperty.clientGuid, (Guid)args [0])) {
                        // 不正なアクセス
                        ServerLog.Error(ServerLog.TAG.State, "Access From Another Wellanor");
                        return;
                    }
                    Singleton<ServerManager>.Instance.OnReconnect();
                }
                    break;
                case ClientPacketType.WAIT_FOR_AUTH: {
                    ServerLog.Info(ServerLog.TAG.State, "StateWaitForReconnect REPLY");
                    pairing.Reply();
                }
                    break;
                case ClientPacketType.BEACON:
                // A beacon here is handled the same as an explicit disconnect.
                case ClientPacketType.DISCONNECT: {
                    Singleton<ServerManager>.Instance.Disconnect();
                }
                    break;
                default:
                    break;
                }
            };

            // The timer stays off until OnEnter, so no timeout can fire before the state is first
            // entered.
            mBaseTime = ServerTime.realtimeSinceStartup;
            mReconnectEnabled = false;
        }
        
        public override void OnEnter ()
        {
            ServerLog.Info(ServerLog.TAG.State, "StateWaitForReconnect> Enter");
            base.OnEnter();

            mBaseTime = ServerTime.realtimeSinceStartup;
            mReconnectEnabled = true;
        }
        
        public override void OnExit ()
        {
            mBaseTime = ServerTime.realtimeSinceStartup;
            mReconnectEnabled = false;

            base.OnExit();
            ServerLog.Info(ServerLog.TAG.State, "StateWaitForReconnect> Exit");
        }

        public override void OnUpdate ()
        {
            if (!mReconnectEnabled) {
                return;
            }
            
            // Entering at 200 with the 30 second limit reports a timeout on the first update after
            // 230, and clearing the flag then stops repeats.
            if (ServerTime.realtimeSinceStartup > mBaseTime + reconnectAllowLimit) {
                ServerLog.Info(ServerLog.TAG.State, "StateWaitForReconnect <TIMEOUT>");
                Singleton<ServerManager>.Instance.OnWaitForReconnectTimeOut();
                mReconnectEnabled = false;
            }
        }
    }
}
