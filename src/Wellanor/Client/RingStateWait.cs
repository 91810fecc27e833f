/*
 * Wait state: entering it sets Enabled and raises the one-shot event with the Wait code, which
 * RingIndicator handles with PrepareWait.
 */
using Wellanor.FSM;

namespace Wellanor.Client
{
	public class RingStateWait : StateBase
	{
		public override void Init()
		{
		}

		public override void OnEnter()
		{
			ClientLog.Info(ClientLog.TAG.State, "RingStateWait> Enter");
            Enabled = true;

			OnOneShotEvent((int)RingIndicator.State.Wait);
		}

		public override void OnExit()
		{
			Enabled = false;

		    ClientLog.Info(ClientLog.TAG.State, "RingStateWait> Exit");
		}

		public override void OnUpdate() {
			base.OnUpdate();
		}
	}
}
