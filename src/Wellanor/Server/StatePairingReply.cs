/*
 * Server state that answers pairing requests for a limited time: WAIT_FOR_AUTH packets trigger a
 * pairing reply, and OnUpdate reports failure to the ServerManager once pairingAllowLimit seconds
 * pass after entering.
 */
using UnityEngine;
using Wellanor.Util;


namespace Wellanor.Server
{
    public class StatePairingReply : StateBase
    {
        [SerializeField]
        private float pairingAllowLimit = 10.0f;
        
        float mBaseTime;
        bool mPairingEnabled;
        
        UDPPairingReplyService mService;

        public StatePairingReply() : base()
        {
        }

        public override void Init ()
        {
            mService = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPPairingReplyService>();
            mServiceList.Add(mService);

            OnOneShotEventHandler += (int type, object [] args) => {
                switch ((ClientPacketType)type) {
                case ClientPacketType.WAIT_FOR_AUTH: {
                    ServerLog.Info(ServerLog.TAG.State, "StatePairingReply REPLY");
                    mService.Reply();
                }
                    break;
                default:
                    break;
                }
            };

            // The window stays off until OnEnter, so updates before the first entry never time
            // out.
            mBaseTime = ServerTime.realtimeSinceStartup;
            mPairingEnabled = false;
        }
        
        public override void OnEnter ()
        {
            ServerLog.Info(ServerLog.TAG.State, "StatePairingReply> Enter");
            base.OnEnter();

            mBaseTime = ServerTime.realtimeSinceStartup;
            mPairingEnabled = true;
        }
        
        public override void OnExit ()
        {
            // Turning the window off on exit keeps OnUpdate from reporting a timeout until the
            // next OnEnter restarts it.
            mBaseTime = ServerTime.realtimeSinceStartup;
            mPairingEnabled = false;

            base.OnExit();
            ServerLog.Info(ServerLog.TAG.State, "StatePairingReply> Exit");
        }

        public override void OnUpdate ()
        {
            if (!mPairingEnabled) {
                return;
            }

            // Strict comparison: entering at 100 with a limit of 10 fails only once the time
            // passes 110.
            if (ServerTime.realtimeSinceStartup > mBaseTime + pairingAllowLimit) {
                ServerLog.Info(ServerLog.TAG.State, "StatePairingReply <TIMEOUT>");
                Singleton<ServerManager>.Instance.OnPairingfailed();
                // Cleared so the failure is reported once per entry rather than on every update.
                mPairingEnabled = false;
            }
        }
    }
}
