/*
 * Holds named states and runs the current one. Change exits and disables the old state, then
 * enters and enables the new one. The three update methods forward to the current state only while
 * it exists and is enabled.
 */
using System;
using System.Collections.Generic;

namespace Wellanor.FSM
{
    public class StateMachine<T> where T : StateBase {
        private Dictionary<string, T> mStateList;
        /// <summary>
        /// Name of the current state. It stays empty until the first successful Change, and Current
        /// fails on the missing key until then.
        /// </summary>
        private string mCurrent;

        private Action mUpdateCallback;

        public StateMachine()
        {
            mStateList = new Dictionary<string, T>();
            mCurrent = string.Empty;
        }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public void Init()
        {
            // Dictionary enumeration order is not specified, so states must not rely on being
            // initialised in the order they were added.
            foreach (var state in mStateList)
            {
                state.Value.Init();
            }
        }

        public T Current
        {
            get
            {
                return mStateList[mCurrent];
            }
        }
        public string CurrentName
        {
            get
            {
                return mCurrent;
            }
        }

        /// <summary>
        /// ステートの取得を行う
        /// </summary>
        public T Get(string name)
        {
            return mStateList[name];
		}

        /// <summary>
        /// ステートの追加を行う
        /// </summary>
        public void Add(string name, T state)
        {
            // A duplicate name is ignored, so the first state registered under a name is kept.
            if (mStateList.ContainsKey(name))
            {
                return;
            }
            mStateList.Add(name, state);
        }

        /// <summary>
        /// ステートの変更を行う
        /// </summary>
        public void Change(string nextState)
        {
            // Unknown names are ignored, and the current state stays active.
            if (!mStateList.ContainsKey(nextState))
            {
                return;
            }

            // 存在していたら、現在のステートを抜ける処理を実行
            if (mStateList.ContainsKey(mCurrent))
            {
                mStateList[mCurrent].OnExit();
				mStateList[mCurrent].Enabled = false;
            }
           
			mCurrent = nextState;
            mStateList[nextState].OnEnter();
            mStateList[nextState].Enabled = true;
        }

        // ===========================
        // Update Functions
        // ===========================
        /// <summary>
        /// 更新を行う
        /// </summary>
        public void OnUpdate()
        {
			// With no current state, or a disabled one, nothing runs.
			if (!mStateList.ContainsKey(mCurrent) || !mStateList[mCurrent].Enabled)
			{
				return;
			}

			mStateList[mCurrent].OnUpdate();
		}

		/// <summary>
		/// 固定長更新を行う
		/// </summary>
		public void OnFixedUpdate()
		{
			if (!mStateList.ContainsKey(mCurrent) || !mStateList[mCurrent].Enabled)
			{
				return;
			}

			mStateList[mCurrent].OnFixedUpdate();
		}

		/// <summary>
		/// 表示直前更新を行う
		/// </summary>
		public void OnLateUpdate()
		{
			if (!mStateList.ContainsKey(mCurrent) || !mStateList[mCurrent].Enabled)
			{
				return;
			}

			mStateList[mCurrent].OnLateUpdate();
		}
	}
}
