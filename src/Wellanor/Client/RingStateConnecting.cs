/*
 * Connecting state: entering it sets Enabled and raises the one-shot event with the Connecting
 * code, which RingIndicator handles with PrepareConnecting.
 */
using Wellanor.FSM;

namespace Wellanor.Client
{
	public class RingStateConnecting : StateBase
	{
		public override void Init()
		{
		}

		public override void OnEnter()
		{
			ClientLog.Info(ClientLog.TAG.State, "RingStateConnecting> Enter");
			Enabled = true;

			OnOneShotEvent((int)RingIndicator.State.Connecting);
		}

		public override void OnExit()
		{
			Enabled = false;

		    ClientLog.Info(ClientLog.TAG.State, "RingStateConnecting> Exit");
		}

		public override void OnUpdate() {
			base.OnUpdate();
		}
	}
}
