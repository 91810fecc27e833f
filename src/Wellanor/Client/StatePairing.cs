/*
 * Client state for pairing: it registers the UDPPairingRequestService found under ClientManager,
 * if there is one, and otherwise only logs its entry and exit around StateBase's OnEnter and
 * OnExit.
 */
using UnityEngine;

namespace Wellanor.Client
{
    /// <summary>
    /// 選択したホストPCへ疎通要求を送信する状態
    /// </summary>
    public class StatePairing : StateBase
    {
        public override void Init()
        {
            // 使用するサービスを登録
            UDPPairingRequestService newService = ClientManager.Instance.GetComponentInChildren<UDPPairingRequestService>();
            if (newService != null)
            {
                mServiceList.Add(newService);
            }
        }

        public override void OnEnter()
        {
            ClientLog.Info(ClientLog.TAG.State, "StatePairing> Enter");
            base.OnEnter();
        }

        public override void OnExit()
        {
            base.OnExit();
            ClientLog.Info(ClientLog.TAG.State, "StatePairing> Exit");
        }
    }
}
