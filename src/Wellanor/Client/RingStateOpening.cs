/*
 * Opening state: entering it sets Enabled and raises the one-shot event with -1, which is not a
 * State value; RingIndicator handles it with PrepareOpening.
 */
using Wellanor.FSM;

namespace Wellanor.Client
{
	public class RingStateOpening : StateBase
	{
		public override void Init()
		{
		}

		public override void OnEnter()
		{
			ClientLog.Info(ClientLog.TAG.State, "RingStateOpening> Enter");
			Enabled = true;

			OnOneShotEvent(-1);
		}

		public override void OnExit()
		{
			Enabled = false;
		    ClientLog.Info(ClientLog.TAG.State, "RingStateOpening> Exit");
		}

		public override void OnUpdate() {
			base.OnUpdate();
		}
	}
}
