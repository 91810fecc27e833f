/*
 * Server state for a paired client: it feeds sensor packets into input, answers keep-alives and
 * disconnects, and watches for silence. Packet events arrive through the registered handler, which
 * drops anything whose Guid differs from ServerProperty.clientGuid and sorts DATA packets into a
 * normal and a high-priority queue. Each OnUpdate applies at most one queued packet, lowest
 * sequence first across both queues, and then checks the keep-alive deadline. Keep-alive and data
 * packets both reset that deadline.
 */
using UnityEngine;
using System;
using Wellanor.Util;


namespace Wellanor.Server
{
    public class StateSensorReceiving : StateBase
    {
        [SerializeField]
        private float keepAliveLimit = 20.0f;
        
        float mKeepAliveBaseTime = 0;
        bool mKeepAliveEnabled = false;
        
        FixedQueue<SensorInfo> mDataQueue;
        FixedQueue<SensorInfo> mPriorDataQueue;
        /// <summary>
        /// Never changed in this class, so DATA packets are queued instead of being applied
        /// straight away in the handler.
        /// </summary>
        bool mUseQueuing = true;

        public StateSensorReceiving() : base()
        {
        }
        
        public override void Init ()
        {
            UDPSensorReceiveService sensor  = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPSensorReceiveService>();
            UDPKeepAliveReplyService keep = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPKeepAliveReplyService>();
            UDPCommandDispatchService commdsp = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPCommandDispatchService>();
            UDPDisconnectReplyService disconn = Singleton<ServerManager>.Instance.GetComponentInChildren<UDPDisconnectReplyService>();
            
            if (sensor != null) {
                mServiceList.Add(sensor);
            }
            if (keep != null) {
                mServiceList.Add(keep);
            }
            if (commdsp != null) {
                mServiceList.Add(commdsp);
            }
            if (disconn != null) {
                mServiceList.Add(disconn);
            }

            // Both queues are created here and capped at four entries; OnEnter and OnExit empty
            // them so packets from an earlier session are not applied.
            mDataQueue = new FixedQueue<SensorInfo>();
            mDataQueue.Limit = 4;
            mPriorDataQueue = new FixedQueue<SensorInfo>();
            mPriorDataQueue.Limit = 4;
            OnOneShotEventHandler += (int type, object [] args) => {
                // Every packet type must carry the sender Guid at index 0; a mismatch rejects the
                // packet before any reply or timer reset.
                if (!GuidUtil.IsSame(ServerProperty.clientGuid, (Guid)args [0])) {
                    // 不正なアクセス
                    ServerLog.Error(ServerLog.TAG.State, "Access From Another Wellanor");
                    return;
                }
                switch ((ClientPacketType)type) {
                case ClientPacketType.KEEP_ALIVE: {
                    // The reply argument is true only while the ServerManager reports no error.
                    keep.Reply(!Singleton<ServerManager>.Instance.HasError());
                    Singleton<ServerManager>.Instance.OnKeepAliveSuccess();
                    mKeepAliveBaseTime = ServerTime.realtimeSinceStartup;
                }
                    break;
                case ClientPacketType.DATA: {
                    // DATA carries its SensorInfo at index 1.
                    SensorInfo info = (SensorInfo)args [1];
                    if (!mUseQueuing) {
                        UpdateInput(info);
                    } else {
                        if (info.priority == PacketPriority.HIGH) {
                            mPriorDataQueue.Enqueue(info);
                        } else {
                            mDataQueue.Enqueue(info);
                        }
                    }
                    // Any data counts as a sign of life, so a client sending only sensor packets
                    // does not time out.
                    mKeepAliveBaseTime = ServerTime.realtimeSinceStartup;
                }
                    break;
                case ClientPacketType.DISCONNECT: {
                    ServerLog.Info(ServerLog.TAG.State, "DISCONNECT REQ " + ServerProperty.clientGuid + "  " + (Guid)args[0]);
                    if (ServerProperty.clientGuid.Equals((Guid)args[0])) {
                        disconn.Reply();
                        // Turning the check off stops a keep-alive failure from being raised after
                        // the client has left.
                        mKeepAliveEnabled = false;
                        mKeepAliveBaseTime = ServerTime.realtimeSinceStartup;
                    }
                }
                    break;
                default:
                    break;
                }
            };
        }
        public override void OnEnter ()
        {
            ServerLog.Info(ServerLog.TAG.State, "StateSensorReceiving> Enter");
            base.OnEnter();

            mKeepAliveBaseTime = ServerTime.realtimeSinceStartup;
            mKeepAliveEnabled = true;

            mDataQueue.Clear();
            mPriorDataQueue.Clear();
        }

        public override void OnUpdate ()
        {
            DequeueInput();
            CheckKeepAlive();
        }

        private void CheckKeepAlive ()
        {
            if (!mKeepAliveEnabled) {
                return;
            }
            
            // With the limit of 20 and a last packet at 50, failure is raised on each update after
            // 70; the flag is not cleared here, so it repeats until a packet arrives or the state
            // exits.
            if (ServerTime.realtimeSinceStartup > mKeepAliveBaseTime + keepAliveLimit) {
                Singleton<ServerManager>.Instance.OnKeepAliveFailed();
            }
        }
        
        public override void OnExit ()
        {
            base.OnExit();

            mDataQueue.Clear();
            mPriorDataQueue.Clear();
            mKeepAliveEnabled = false;
            mKeepAliveBaseTime = 0.0f;
            ServerLog.Info(ServerLog.TAG.State, "StateSensorReceiving> Exit");
        }

        private void DequeueInput ()
        {
            if (mUseQueuing) {
                // Merge by sequence: when both queues hold data, the head with the lower
                // sequenceCount goes first, and ties go to the normal queue. Priority head 7
                // against normal head 5 applies the normal packet; 4 against 5 applies the
                // priority one.
                if (mPriorDataQueue.Count > 0) {
                    if (mDataQueue.Count == 0) {
                        UpdateInput(mPriorDataQueue.Dequeue());
                    } else {
                        SensorInfo priorInfo = mPriorDataQueue.Peek();
                        SensorInfo info = mDataQueue.Peek();
                        if (priorInfo.sequenceCount < info.sequenceCount) {
                            UpdateInput(mPriorDataQueue.Dequeue());
                        } else {
                            UpdateInput(mDataQueue.Dequeue());
                        }
                    }
                } else if (mDataQueue.Count > 0) {
                    UpdateInput(mDataQueue.Dequeue());
                } else {
                }
            }
        }

        private void UpdateInput (SensorInfo info)
        {
            // The same packet goes to the Input, Time and Screen singletons in that order.
            Singleton<Input>.Instance.OnReceived(info);
            Singleton<Time>.Instance.OnReceived(info);
            Singleton<Screen>.Instance.OnReceived(info);
        }
    }
}
