/*
 * Connected state: entering it sets Enabled and raises the one-shot event with the Connected code,
 * which RingIndicator handles with PrepareConnected.
 */
using Wellanor.FSM;

namespace Wellanor.Client
{
	public class RingStateConnected : StateBase
	{
		public override void Init()
		{
		}

		public override void OnEnter()
		{
			ClientLog.Info(ClientLog.TAG.State, "RingStateConnected> Enter");
			Enabled = true;

			OnOneShotEvent((int)RingIndicator.State.Connected);
		}

		public override void OnExit()
		{
			Enabled = false;

		    ClientLog.Info(ClientLog.TAG.State, "RingStateConnected> Exit");
		}

		public override void OnUpdate() {
			base.OnUpdate();
		}
	}
}
