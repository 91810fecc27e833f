using System;

namespace Wellanor.FSM
{
	/// <summary>
	/// ステートデータ型
	/// </summary>
	public abstract class State : IState
	{
		/// <summary>
		/// While false, the three update calls do nothing. One-shot events are still delivered.
		/// </summary>
		protected bool mEnabled;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Wellanor.FSM.State"/> is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return mEnabled;
			}
			set
			{
				mEnabled = value;
			}
		}

		#region Lifecycle
		/// <summary>
		/// Init
		/// </summary>
		public virtual void Init()
		{

		}

		/// <summary>
        /// Enter
        /// </summary>
		public virtual void OnEnter()
        {
            
        }

		/// <summary>
		/// StateMachineに1回発行される命令
		/// </summary>
		public virtual void OnOneShotEvent(int type, params object[] args)
		{
            // Ignores Enabled, so a disabled state still receives one-shot events.
            if (OnOneShotEventHandler != null)
            {
                OnOneShotEventHandler(type, args);
            }
		}

		/// <summary>
		/// Update
		/// </summary>
        public virtual void OnUpdate()
        {
			if (!mEnabled)
			{
				return;
			}

            // Runs subscribers only while enabled. With no subscribers the update does nothing.
            if (OnUpdateHandler != null)
            {
                OnUpdateHandler();
            }
		}

        /// <summary>
        /// Fixed Update
        /// </summary>
        public virtual void OnFixedUpdate()
        {
			if (!mEnabled)
			{
				return;
			}

			if (OnFixedUpdateHandler != null)
			{
				OnFixedUpdateHandler();
			}
		}

        /// <summary>
        /// Late Update
        /// </summary>
        public virtual void OnLateUpdate()
        {
			if (!mEnabled)
			{
				return;
			}

			if (OnLateUpdateHandler != null)
            {
                OnLateUpdateHandler();
            }
		}

		/// <summary>
		/// Exit
		/// </summary>
		public virtual void OnExit()
        {
            
        }

        #endregion 
        #region EventHandlers
		/// <summary>
		/// Lets outside code give a state per-frame behaviour without a subclass.
		/// </summary>
		public event Action OnUpdateHandler;
        public event Action OnFixedUpdateHandler;
        public event Action OnLateUpdateHandler;
        public event Action<int, object[]> OnOneShotEventHandler;
        #endregion
    }

}
