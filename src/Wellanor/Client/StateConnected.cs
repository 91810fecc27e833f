/*
 * Client state for a live connection. Init adds the sensor, keep-alive, disconnect, command and
 * connected-effect services found under ClientManager and UIManager to mServiceList, skipping any
 * that is missing, and subscribes a one-shot packet handler. An ACK restarts the keep-alive clock
 * and reports success, while an NCK, or keepAliveLimit seconds passing with no ACK, reports
 * failure through KeepAliveFailed. mKeepAliveEnabled is set on OnEnter and cleared on OnExit or on
 * the first failure, so a failure is reported at most once per entry.
 */
using UnityEngine;

namespace Wellanor.Client
{
    /// <summary>
    /// ホストPCへセンサー情報を送り、Keep Aliveで接続を確認する状態
    /// </summary>
    public class StateConnected : StateBase
    {
        /// <summary>
        /// Seconds of Time.realtimeSinceStartup allowed between ACKs; e.g. with the clock last
        /// reset at 100.0, the first update after 110.0 fails.
        /// </summary>
        [SerializeField]
        private float keepAliveLimit = 10.0f;

        float mKeepAliveBaseTime = 0;
        bool mKeepAliveEnabled = false;

        public override void Init()
        {
            // 使用するサービスを登録
            UDPSensorService sensor = ClientManager.Instance.GetComponentInChildren<UDPSensorService>();
            UDPKeepAliveService keep = ClientManager.Instance.GetComponentInChildren<UDPKeepAliveService>();
            UDPDisconnectRequestService disconn = ClientManager.Instance.GetComponentInChildren<UDPDisconnectRequestService>();
            CommandExecutionService command = ClientManager.Instance.GetComponentInChildren<CommandExecutionService>();
            UI.Service.UIConnectedEffectService effect = UI.UIManager.Instance.GetComponentInChildren<UI.Service.UIConnectedEffectService>();

            if (sensor != null)
            {
                mServiceList.Add(sensor);
            }
            if (keep != null)
            {
                mServiceList.Add(keep);
            }
            if (disconn != null)
            {
                mServiceList.Add(disconn);
            }
            if (command != null)
            {
                mServiceList.Add(command);
            }
            if (effect != null)
            {
                mServiceList.Add(effect);
            }

            // Event To Service
            OnOneShotEventHandler += delegate(int type, object[] args)
            {
                switch ((ServerPacketType)type)
                {
                    case ServerPacketType.ACK:
                        // An ACK still resets the clock after a failure but does not re-enable the
                        // check; only OnEnter does that.
                        mKeepAliveBaseTime = Time.realtimeSinceStartup;
                        ClientManager.Instance.OnKeepAliveSuccess();
                        break;

                    case ServerPacketType.NCK:
                        KeepAliveFailed();
                        break;

                    default:
                        break;
                }
            };
        }

        public override void OnEnter()
        {
            ClientLog.Info(ClientLog.TAG.State, "StateConnected> Enter");
            base.OnEnter();

            // Restarted on entry so that time spent before this state does not count toward the
            // limit.
            mKeepAliveBaseTime = Time.realtimeSinceStartup;
            mKeepAliveEnabled = true;
        }

        public override void OnExit()
        {
            mKeepAliveEnabled = false;
            base.OnExit();
            ClientLog.Info(ClientLog.TAG.State, "StateConnected> Exit");
        }

        public override void OnUpdate()
        {
            if (mKeepAliveEnabled && Time.realtimeSinceStartup > mKeepAliveBaseTime + keepAliveLimit)
            {
                KeepAliveFailed();
            }
        }

        /// <summary>
        /// 接続が切れたことを一度だけ通知する
        /// </summary>
        private void KeepAliveFailed()
        {
            if (!mKeepAliveEnabled)
            {
                return;
            }
            // Cleared before the report, so an NCK or a timed-out update that comes after it
            // returns above.
            mKeepAliveEnabled = false;
            ClientManager.Instance.OnKeepAliveFailed();
        }
    }
}
