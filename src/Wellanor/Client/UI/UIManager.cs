/*
 * Singleton that holds the main UI screens and opens the splash at start. It also handles dialogs,
 * orientation changes and the Android back key. OpenDialog and CloseDialog keep a flag so only one
 * dialog is open at a time, and a second OpenDialog is ignored until CloseDialog runs.
 * OnOrientationChanged sets the UIRoot's reference resolution, then raises
 * OnOrientarionChangedUIEvent with the resolved orientation. On Android, Escape closes the open
 * dialog, opens the disconnect dialog when connected, or asks to quit.
 */
using UnityEngine;
using System;
using Wellanor;
using Wellanor.Util;
using Wellanor.Client.UI.Service;

namespace Wellanor.Client.UI
{	
	public class UIManager : Singleton<UIManager>
	{
		
		public enum EffectType
		{
			Search,
			Connected
		}
		
        #region SerializeField Variables //(assign in inspector)

        [SerializeField]
		private UI_Splash m_Splash;
		[SerializeField]
		private UI_WellanorConfig m_Config;
		[SerializeField]
		private UI_Dialog m_Dialog;
		
		[SerializeField]
		private BGController m_BgController;
		[SerializeField]
		private UICamera m_UICamera;
		
		[SerializeField]
		private UIRoot m_UIRoot;
		[SerializeField]
		private UIPanel m_UIPanel;
		
		/// <summary>
		/// Reset to false in Start, whatever the inspector holds.
		/// </summary>
		[SerializeField]
		private bool isOpeningPlayed;
		
		private bool m_dialogOpened;
		
		public event Action<ScreenOrientation> OnOrientarionChangedUIEvent;
		
		public UI_Splash Splash {
			get { return m_Splash; }
		}
		public UI_WellanorConfig Config {
			get { return m_Config; }
		}
		public UI_Dialog SystemDialog {
			get { return m_Dialog; }
		}
		public BGController BgController {
			get { return m_BgController; }
		}
		public UICamera UICam {
			get { return m_UICamera; }
		}
		
		public bool IsOpeningPlayed {
			get { return isOpeningPlayed; }
			set { isOpeningPlayed = value; }
		}
		
		#endregion
		
		#region Main Functions
		
		void Start () {
			isOpeningPlayed = false;
	
			// The root and panel are read from this object, replacing any inspector values;
			// RebuildPanelDrawCalls tolerates a missing panel.
			m_UIRoot = GetComponent<UIRoot>();
			m_UIPanel = GetComponent<UIPanel>();
			
			m_Splash.gameObject.SetActive(true);
			m_Config.gameObject.SetActive(true);
			// The splash and config start active and the dialog starts hidden; the splash opens
			// with no callback.
			m_Dialog.gameObject.SetActive(false);
			
			m_Splash.Open(null);
		}
		
		void Update()
		{
			if (Application.platform == RuntimePlatform.Android) 
			{
				CheckNativeInput();
			}
		}
		
		public void OpenMenu() {

			m_Config.gameObject.SetActive(true);
            // The cached orientation is applied before opening, so the scroll view layout matches
            // the screen.
            m_Config.SwitchScrollViewOrientation(m_Config.CachedOrientation);
            m_Config.Open(null);
			m_Config.PlayOpening();			
		}

		public void CloseSensorRing(Action onComplete) 
		{
			// Calls the callback straight away and does nothing else.
			if (onComplete != null) onComplete();	
		}
		
		public void OpenDialog (Dialog.Type type, string title, string body, Action<Dialog.Result> onComplete) {

            // While a dialog is open the call is dropped, and its onComplete is never invoked.
            if (m_dialogOpened) return;
            m_dialogOpened = true;
			m_Dialog.Open(type, title, body, onComplete);
        }

        /// <summary>
        /// close dialog
        /// </summary>
        /// <param name="result"></param>
        public void CloseDialog(Dialog.Result result){			
        	m_Dialog.Close(result);
            // The flag is cleared only after the dialog's Close has run.
            m_dialogOpened = false;
        }

        public bool IsDialogOpened()
        {
            return m_dialogOpened;
        }
        
		public void OnOrientationChanged(ScreenOrientation orientation)
		{					
			if (orientation == ScreenOrientation.AutoRotation)
			{
				// AutoRotation is resolved from the screen shape: 1080x1920 gives Portrait and
				// 1920x1080 gives LandscapeLeft. A square screen counts as landscape.
				var isPortrait = (Screen.width < Screen.height);
				orientation = isPortrait ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
			}
			
			if (orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
			{
				// Portrait uses a 720x1280 reference size scaled to fit height.
				m_UIRoot.manualWidth = 720;
				m_UIRoot.manualHeight = 1280;
				m_UIRoot.fitWidth = false;
				m_UIRoot.fitHeight = true;
			}
			
			else if ( orientation == ScreenOrientation.LandscapeLeft
			       || orientation == ScreenOrientation.LandscapeRight
			       || orientation == ScreenOrientation.Landscape)
			{
				// Landscape uses 1920x1280, also fitted to height. Other values leave UIRoot
				// unchanged but still raise the event.
				m_UIRoot.manualWidth = 1920;
				m_UIRoot.manualHeight = 1280;
				m_UIRoot.fitWidth = false;
				m_UIRoot.fitHeight = true;
			}
			
			if (OnOrientarionChangedUIEvent != null)
			{
				OnOrientarionChangedUIEvent(orientation);
			}
		}
		
		#endregion
		
		
		#region Helper Method
		
		private void CheckNativeInput()
		{
			// Acts on key release only, so one press runs one branch.
			if (Input.GetKeyUp(KeyCode.Escape)) 
			{			
				// If Dialog is Opened, close dialog
				if (m_dialogOpened)
				{
					// An OK-only dialog answers Yes; every other type answers No.
					if (m_Dialog.CurentType == Dialog.Type.OK)
					{
						CloseDialog(Dialog.Result.Yes);
					}
					else
					{
						CloseDialog(Dialog.Result.No);
					}
					return;
				}
				
				// If client is connected, open disconnect dialog
				if (ClientManager.Instance.IsConnected)
				{
					m_Config.OpenDisconnectDialog();
		            return;
				}
				
				// The scroll area moves away while the quit prompt shows and comes back if the
				// user declines.
				m_Config.MoveScrollArea(false);

				// else, open confirm dialog;
				OpenDialog(Dialog.Type.YesNo, MessageManager.Instance.GetMessage(Message.Common_msg.MSG_QUIT_TITLE), 
	         	       	   MessageManager.Instance.GetMessage(Message.Common_msg.MSG_QUIT_MESSAGE), (result) => {
	         	if (result == Dialog.Result.Yes) 
	         	{
					// The receiver is stopped before the application quits.
					ClientReceiver.Instance.StopReceiver();
					Application.Quit();
				} else {
					m_Config.MoveScrollArea(true);
				}
	         	});
	     	}
		}

        /// <summary>
        /// Rebuild panel's draw calls
        /// </summary>
        public void RebuildPanelDrawCalls()
        {
            // Null when this object has no UIPanel, and the call is then skipped.
            if(m_UIPanel != null)
            {
                m_UIPanel.RebuildAllDrawCalls();
            }
        }
		
		#endregion
		
	}
}
