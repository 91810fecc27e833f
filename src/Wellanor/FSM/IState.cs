/*
 * A state's setup, entry, per-update and exit calls.
 */
namespace Wellanor.FSM
{
	public interface IState
	{
		void Init();
		void OnEnter();
		void OnUpdate();
		void OnExit();
	}
}
