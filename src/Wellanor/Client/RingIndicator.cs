/*
 * Drives an animated ring indicator through four named states, Opening, Wait, Connecting and
 * Connected, held in a StateMachine built in Start. Each state's one-shot event runs a Prepare
 * method that starts iTween scale, fade and position tweens. Update calls the state machine every
 * frame, so the matching UpdateRotation method spins the rings, and then turns the center and
 * refreshes the connection line. Callers switch states with ChangeState and start the intro with
 * PlayOpeningAnimation, which moves to Wait when it ends; Show, Hide, MovePosition and the
 * search-status methods handle placement and the status bar. The isReset flag, set when returning
 * to Wait, decides whether Wait replays the ring build-up and whether the end of the Connected
 * sequence hides the indicator.
 */
using UnityEngine;
using System;
using System.Collections;
using Wellanor.Util;
using Wellanor.FSM;
using Wellanor.Client.UI;

namespace Wellanor.Client
{
    public class RingIndicator : MonoBehaviour
    {
        [SerializeField]
        ConnectionLine  m_ConnectionLine;

        [SerializeField]
        GameObject      m_Center;

        [SerializeField]
        GameObject      m_CenterSprite;

        [SerializeField]
        GameObject      m_Ring1;

        [SerializeField]
        GameObject      m_Ring2;

        [SerializeField]
        GameObject      m_Ring3;

        [SerializeField]
        GameObject      m_Ring4;

        [SerializeField]
        GameObject      m_Ring5;

        [SerializeField]
        GameObject      m_Ring6;

        [SerializeField]
        GameObject      m_Wave;

        /// <summary>
        /// Ring speeds are degrees added to a ring's z rotation on every Update call, so spin rate
        /// follows frame rate. The states multiply them, for example by 3, by -3, or by up to 5
        /// during the opening.
        /// </summary>
        [SerializeField]
        float           m_Ring1Speed;

        [SerializeField]
        float           m_Ring2Speed;

        [SerializeField]
        float           m_Ring3Speed;

        [SerializeField]
        float           m_Ring4Speed;

       [SerializeField]
        float           m_Ring5Speed;

       [SerializeField]
        float           m_Ring6Speed;

        [SerializeField]
        GameObject m_SearchStatusBar;

        /// <summary>
        /// Values index m_stateName, so their order must match that array. Opening has no value
        /// here and is entered only from Start.
        /// </summary>
        public enum State
        {
            Wait = 0,
            Connecting,
            Connected,
        }

        /// <summary>
        /// Looked up by (int)State in ChangeState. Each entry must equal a name registered with the
        /// state machine in Start.
        /// </summary>
        private string[] m_stateName = new string[]
        {
            "Wait",
            "Connecting",
            "Connected"
        };

        private StateMachine<StateBase> m_StateMachine;
        /// <summary>
        /// Set by ChangeState when moving into Wait from another state. PrepareWait reads it to
        /// replay the ring build-up, and the end of the Connected fade reads it to skip Hide; both
        /// of those sequences clear it.
        /// </summary>
        private bool isReset;
        private bool isHiding = false;
        /// <summary>
        /// Blocks repeat ShowSearchStatus calls until a HideSearchStatus tween has finished.
        /// </summary>
        private bool isStatusShown = false;
        /// <summary>
        /// Stored by PlayOpeningAnimation and invoked once, after the opening fade completes and
        /// the state has moved to Wait.
        /// </summary>
        private Action openingCompletedCallback;

        // for Default/LandscapeIndicatorPos
        [SerializeField]
        Vector3 m_DefaultPosition = Vector3.zero;
        /// <summary>
        /// MovePosition picks this or m_LandscapePosition by the orientation argument it is given,
        /// not by Screen.orientation.
        /// </summary>
        [SerializeField]
        Vector3 m_PortraitPosition = new Vector3(0, 240, 0);
        [SerializeField]
        Vector3 m_LandscapePosition = new Vector3(-450, 0, 0);
        
        //--------------------
        //  Opening Control
        //--------------------
        float opRatio;

        //--------------------
        //  Connected Control
        //--------------------
        bool                  connectedPhase1 = false;
        /// <summary>
        /// With connectedPhase1 these select the rotation in UpdateRotationConnected. Phase 1 spins
        /// x3 while the rings shrink, phase 2 spins x-3 during the expand and fade, and with both
        /// false the rings turn at base speed.
        /// </summary>
        bool                  connectedPhase2 = false;
        bool                  connectedPhase3 = false;

        //--------------------
        // Other Controll
        //-------------------
        public event Action OnCompleteOpenRingEvent;
    
        /// <summary>
        /// Scales to 0.65 when the screen is in portrait and to 1 otherwise. It restores full alpha
        /// on the sprites dimmed by the Connected fade, then activates, and returns this so calls
        /// can chain.
        /// </summary>
        public RingIndicator Show()
        {
            bool isPortrait     = (Screen.orientation == ScreenOrientation.Portrait);

            RestoreSprite();
            this.gameObject.transform.localScale = isPortrait ? Vector3.one*0.65f : Vector3.one;
            gameObject.SetActive(true);
            isHiding = false;
            return this;
        }

        /// <summary>
        /// Does nothing if the indicator is already inactive. Otherwise it restores sprite alpha
        /// before deactivating, so the next Show starts with opaque rings.
        /// </summary>
        public void Hide()
        {
            if( isHiding || gameObject.activeSelf == false ) return;

            isHiding = false;
            RestoreSprite();
            gameObject.SetActive(false);

        }

        /// <summary>
        /// Builds the state machine and wires each state's one-shot event to its Prepare method and
        /// its update event to its rotation method.
        /// </summary>
        void Start()
        {
            m_StateMachine = new StateMachine<StateBase>();

            m_StateMachine.Add("Opening",       new RingStateOpening());
            m_StateMachine.Add("Wait",          new RingStateWait());
            m_StateMachine.Add("Connecting",    new RingStateConnecting());
            m_StateMachine.Add("Connected",     new RingStateConnected());

            // Set Prepare method
            m_StateMachine.Get("Opening").OnOneShotEventHandler     += PrepareOpening;
            m_StateMachine.Get("Wait").OnOneShotEventHandler        += PrepareWait;
            m_StateMachine.Get("Connecting").OnOneShotEventHandler  += PrepareConnecting;
            m_StateMachine.Get("Connected").OnOneShotEventHandler   += PrepareConnected;

            // Set Update method
            m_StateMachine.Get("Opening").OnUpdateHandler       += UpdateRotationOpening;
            m_StateMachine.Get("Wait").OnUpdateHandler          += UpdateRotationWait;
            m_StateMachine.Get("Connecting").OnUpdateHandler    += UpdateRotationConnecting;
            m_StateMachine.Get("Connected").OnUpdateHandler     += UpdateRotationConnected;

            m_StateMachine.Init();

            // Init must run before Change. Entering Opening runs PrepareOpening, which collapses
            // the rings so that PlayOpeningAnimation can grow them.
            m_StateMachine.Change("Opening");

            // The search status bar starts hidden and appears only through ShowSearchStatus.
            m_SearchStatusBar.gameObject.SetActive(false);
        }

        public void StartDrawLine()
        {
            m_ConnectionLine.StartDraw();
        }
        
        //--------------------------------
        //  Method
        //--------------------------------|
        void Update()
        {
            // The current state's update handler runs first, so the per-state ring rotation
            // happens before the center turn and the line refresh.
            m_StateMachine.OnUpdate();

            UpdateLineRotation();
        }

        /// <summary>
        /// Ignores a request for the current state, so its Prepare method and tweens do not
        /// restart. Example: in Connected, ChangeState(Wait) sets isReset and enters Wait, whose
        /// PrepareWait replays the build-up; a repeated ChangeState(Wait) then returns at once.
        /// </summary>
        public void ChangeState(State next)
        {
            if (m_StateMachine.CurrentName.Equals(m_stateName[(int)next]))  { return; }
            
            // Moving to Wait from Opening, Connecting or Connected marks a reset. The opening's
            // own switch to Wait goes straight to the state machine and leaves isReset unchanged.
            if (next == State.Wait && !m_StateMachine.CurrentName.Equals("Wait"))
            {
                isReset = true;
            }

            m_StateMachine.Change(m_stateName[(int)next]);
        }
        
        //--------------------
        //  Opening
        //--------------------
        private void PrepareOpening(int type, params object[] args)
        {
            // Runs on entering Opening. It hides the center sprite, sets rings 1 to 4 to zero
            // scale and ring 5 to 4, which are the start values PlayOpeningAnimation tweens from,
            // and keeps Ring6 and the wave hidden.
            m_CenterSprite.SetActive( false );
            m_Ring1.gameObject.transform.localScale = Vector3.zero;
            m_Ring2.gameObject.transform.localScale = Vector3.zero;
            m_Ring3.gameObject.transform.localScale = Vector3.zero;
            m_Ring4.gameObject.transform.localScale = Vector3.zero;
            m_Ring5.gameObject.transform.localScale = new Vector3(4f, 4f, 1f);
            m_Ring6.SetActive(false);
            m_Wave.SetActive(false);
        }

        /// <summary>
        /// Expects Opening to have been entered from Start, since the rings start from the scales
        /// PrepareOpening set and completion switches the state machine to Wait. The rings grow
        /// over 0.3 to 1 s with bouncing or overshooting eases, while a 1.5 s value tween fades the
        /// center sprite in and drives opRatio.
        /// </summary>
        public void PlayOpeningAnimation(Action onComplete = null)
        {
            openingCompletedCallback = onComplete;

            m_Ring6.gameObject.SetActive(false);
            m_Wave.gameObject.SetActive(false);

            m_CenterSprite.SetActive( true );

            // Ring1
            {
                m_Ring1.SetActive(true);
                iTween.ScaleTo(m_Ring1.gameObject,
                    iTween.Hash(
                         "x"           , 1f
                        ,"y"           , 1f
                        ,"islocal"     , true
                        ,"time"        , 0.3f
                        ,"easetype"    , iTween.EaseType.easeOutBounce
                    )
                );
            }
            
            // Ring2
            {
                m_Ring2.SetActive(true);
                iTween.ScaleTo(m_Ring2.gameObject,
                    iTween.Hash(
                         "x"           , 1f
                        ,"y"           , 1f
                        ,"islocal"     , true
                        ,"time"        , 0.4f
                        ,"easetype"    , iTween.EaseType.easeOutBounce
                    )
                );
            }
            
            // Ring3
            {
                m_Ring3.SetActive(true);
                iTween.ScaleTo(m_Ring3.gameObject,
                    iTween.Hash(
                         "x"           ,1f
                        ,"y"           ,1f
                        ,"islocal"     , true
                        ,"time"        , 0.8f
                        ,"easetype"    , iTween.EaseType.easeOutBack
                    )
                );
            }

          // Ring4
            {
                m_Ring4.SetActive(true);
                // Ring4 is scaled to 550 on x and y rather than 1 and keeps that scale through
                // Wait and Connecting. ResetRing tweens it back to the same value.
                iTween.ScaleTo(m_Ring4.gameObject,
                    iTween.Hash(
                         "x"            ,550f
                        ,"y"            ,550f
                        ,"z"            ,1f
                        ,"islocal"      ,true
                        ,"time"         ,0.4f
                        ,"easetype"     ,iTween.EaseType.linear
                    )
                );
            }
            
            // Ring5
            {
                m_Ring5.SetActive(true);
                iTween.ScaleTo(m_Ring5.gameObject,
                    iTween.Hash(
                         "x"           , 1f
                        ,"y"           , 1f
                        ,"islocal"     , true
                        ,"time"        , 1f
                        ,"easetype"    , iTween.EaseType.easeOutBack
                    )
                );
            }

            // CenterSprite
            UISprite sp = m_CenterSprite.GetComponent<UISprite>();
            Color c = sp.color;
            c.a = 0;
            // opRatio restarts at 0 so UpdateRotationOpening begins at five times base speed.
            opRatio = 0;
            openingCompletedCallback = onComplete;
            iTween.ValueTo(gameObject,
                iTween.Hash(
                     "from"         , 0f 
                    ,"to"           , 1f
                    ,"time"         , 1.5f
                    ,"easetype"     , iTween.EaseType.linear
                    ,"onupdate"     , (Action<float>)((v)=>{
                                            opRatio = v;
                                            // Alpha rises three times as fast as the tween: at v =
                                            // 1/3, which is 0.5 s into 1.5 s, it reaches 1, and it
                                            // keeps climbing toward 3 until oncomplete writes
                                            // opaque white.
                                            c.a = opRatio * 3f;
                                            sp.color = c;
                                      })
                    ,"oncomplete"   , (Action)(()=>{
                                            // Stops the tweens on the indicator's own object and
                                            // sets the center sprite to opaque white. It then
                                            // enters Wait and only after that calls the caller's
                                            // callback.
                                            iTween.Stop(gameObject);
                                            sp.color = new Color(1f, 1f, 1f, 1f);
                                            m_CenterSprite.SetActive(true);
                                            // Calls the state machine directly rather than
                                            // ChangeState, so isReset is untouched and PrepareWait
                                            // takes the plain branch unless a reset was already
                                            // requested.
                                            m_StateMachine.Change("Wait");
                                            if (openingCompletedCallback != null) { openingCompletedCallback(); }
                                       })
                )
            );
        }

        void UpdateRotationOpening()
        {
            // Mathf.Lerp clamps its t, so the multiplier falls from 5 to 1 over the first 80% of
            // the fade. At opRatio 0.4, t = 0.5 gives 3x; from opRatio 0.8 (1.2 s) onward it stays
            // at 1x.
            m_Ring3.gameObject.transform.Rotate(0, 0, m_Ring3Speed * Mathf.Lerp(5.0f, 1, opRatio*1.25f));
            m_Ring4.gameObject.transform.Rotate(0, 0, m_Ring4Speed * Mathf.Lerp(5.0f, 1, opRatio*1.25f));
            m_Ring5.gameObject.transform.Rotate(0, 0, m_Ring5Speed * Mathf.Lerp(5.0f, 1, opRatio*1.25f));
        }

        //--------------------
        //  Wait
        //--------------------
        private void PrepareWait(int type, params object[] args)
        {
            // With isReset set, this replays the ring build-up through ResetRing. Otherwise it
            // only hides Ring6 and the wave left over from Connecting and puts the wave back to
            // scale 1.
            if (isReset) { StartCoroutine(ResetCoroutine()); }
            else
            {
                m_Ring6.gameObject.SetActive(false);

                m_Wave.gameObject.SetActive(false);
                m_Wave.gameObject.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// StartCoroutine runs up to the first yield at once, so ResetRing executes inside
        /// PrepareWait; the yield only ends the coroutine a frame later.
        /// </summary>
        IEnumerator ResetCoroutine()
        {
            ResetRing();

            yield return null;
        }

        /// <summary>
        /// Rings 3 to 5 turn at their base speed every frame.
        /// </summary>
        void UpdateRotationWait()
        {
            m_Ring3.gameObject.transform.Rotate(0, 0, m_Ring3Speed);
            m_Ring4.gameObject.transform.Rotate(0, 0, m_Ring4Speed);
            m_Ring5.gameObject.transform.Rotate(0, 0, m_Ring5Speed);
        }

        //--------------------
        //  Connecting
        //--------------------

        private void PrepareConnecting(int type, params object[] args)
        {
            // Shows Ring6 and sends one wave pulse: scale goes from 1 to 1.8 over 1.5 s while
            // alpha falls from 0.9 to 0 over 1 s.
            m_Ring6.gameObject.SetActive(true);

            m_Wave.gameObject.SetActive(true);
            m_Wave.gameObject.transform.localScale = Vector3.one;
            iTween.ScaleTo(m_Wave.gameObject,
                 iTween.Hash(
                     "x", 1.8f
                    ,"y", 1.8f
                    ,"islocal", true
                    ,"time", 1.5f
                    ,"easetype", iTween.EaseType.easeOutQuint
                    ,"oncomplete", (Action)(()=>{})
                )
            );

            // c is captured by the onupdate lambda, so each step writes the same color with only
            // its alpha changed.
            Color c = m_Wave.GetComponent<UISprite>().color;
            c.a     = 0.9f;
            iTween.ValueTo(m_Wave.gameObject,
                iTween.Hash(
                     "from"         ,0.9f 
                    ,"to"           ,0f
                    ,"time"         ,1f
                    ,"easetype"     ,iTween.EaseType.linear
                    ,"onupdate"     ,(Action<float>)((v)=>{
                                            c.a = v;
                                            m_Wave.GetComponent<UISprite>().color = c;
                                     })
                    ,"oncomplete"   ,(Action)(()=>{
                                            // When the 1 s fade ends, the wave returns to scale 1
                                            // and is hidden, and Stop cancels the last 0.5 s of
                                            // the scale tween.
                                            m_Wave.transform.localScale = Vector3.one;
                                            m_Wave.SetActive(false);
                                            iTween.Stop(m_Wave);
                                     })
                )
            );
        }

        void UpdateRotationConnecting()
        {
            // Ring3 spins at three times base speed here, and Ring6, shown only in this state,
            // turns as well.
            m_Ring3.gameObject.transform.Rotate(0, 0, m_Ring3Speed*3);
            m_Ring4.gameObject.transform.Rotate(0, 0, m_Ring4Speed);
            m_Ring5.gameObject.transform.Rotate(0, 0, m_Ring5Speed);
            m_Ring6.gameObject.transform.Rotate(0, 0, m_Ring6Speed);
        }

        //--------------------
        //  Connected
        //--------------------
        private void PrepareConnected(int type, params object[] args)
        {
            // Starts phase 1: over 0.4 s the rings shrink below their normal scale while
            // UpdateRotationConnected spins them at triple speed. Ring6 and the wave from
            // Connecting are hidden.
            connectedPhase1 = true;
            connectedPhase2 = false;
            connectedPhase3 = false;

            m_Ring6.gameObject.SetActive(false);
            m_Wave.gameObject.SetActive(false);

            // Ring1
            iTween.ScaleTo(m_Ring1.gameObject,
                iTween.Hash(
                     "x"          , 0.58f
                    ,"y"          , 0.58f
                    ,"islocal"    ,true
                    ,"time"       ,0.4f
                    ,"easetype"   ,iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring2
            iTween.ScaleTo(m_Ring2.gameObject,
                iTween.Hash(
                     "x"         , 0.5f
                    ,"y"         , 0.5f
                    ,"islocal"   , true
                    ,"time"      , 0.4f
                    ,"easetype"  , iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring3
            iTween.ScaleTo(m_Ring3.gameObject,
                iTween.Hash(
                     "x"          , 0.64f
                    ,"y"          , 0.64f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring4
            iTween.ScaleTo(m_Ring4.gameObject,
                iTween.Hash(
                     "x"          , 0.43f
                    ,"y"          , 0.43f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCubic
                )
            );
            

          // Ring5
            iTween.ScaleTo(m_Ring5.gameObject,
                iTween.Hash(
                     "x"          , 0.54f
                    ,"y"          , 0.54f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCubic
                )
            );
            
          // This value tween serves only as a 0.45 s timer. Its onupdate is empty, and its
          // completion starts the expand-and-close phase just after the 0.4 s shrink ends.
          iTween.ValueTo(gameObject,
               iTween.Hash(
                     "from"         ,0f 
                    ,"to"           ,1f
                    ,"time"         ,0.45f
                    ,"easetype"     ,iTween.EaseType.linear
                    ,"onupdate"     ,(Action<float>)((v)=>{
                                     })
                    ,"oncomplete"   ,(Action)(()=>{
                        PrepareConnected_ExpandingClose();
                                     })
                )
            );

        }

        /// <summary>
        /// Phase 2 reverses the rotation at triple speed. After a 0.4 s delay the center grows to 1
        /// over 0.6 s, while rings 1 and 2 expand to 2 and rings 3 to 5 expand to 1.5 over 0.4 s.
        /// </summary>
        private void PrepareConnected_ExpandingClose()
        {
            connectedPhase1 = false;
            connectedPhase2 = true;
            connectedPhase3 = false;

            // Center
            iTween.ScaleTo(m_Center.gameObject,
                 iTween.Hash(
                     "x"           , 1f
                    ,"y"           , 1f
                    ,"islocal"     , true
                    ,"time"        , 0.6f
                    ,"delay"       , 0.4f
                    ,"easetype"    , iTween.EaseType.easeOutCirc
                )
            );

            // Ring1
            iTween.ScaleTo(m_Ring1.gameObject,
                iTween.Hash(
                    "x"             , 2f
                   ,"y"             , 2f
                   ,"islocal"       , true
                   ,"time"          , 0.4f
                   ,"delay"         , 0.4f
                   ,"easetype"      , iTween.EaseType.easeOutCirc
                )
            );
            
            // Ring2
            iTween.ScaleTo(m_Ring2.gameObject,
                iTween.Hash(
                     "x"            , 2f
                    ,"y"            , 2f
                    ,"islocal"      , true
                    ,"time"         , 0.4f
                    ,"delay"        , 0.4f
                    ,"easetype"     , iTween.EaseType.easeOutCirc
                )
            );
            
            // Ring3
            iTween.ScaleTo(m_Ring3.gameObject,
                iTween.Hash(
                     "x"          , 1.5f
                    ,"y"          , 1.5f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"delay"      , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCirc
                )
            );
            
            // Ring4
            iTween.ScaleTo(m_Ring4.gameObject,
                iTween.Hash(
                     "x"          , 1.5f
                    ,"y"          , 1.5f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"delay"      , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCirc
                )
            );

          // Ring5
            iTween.ScaleTo(m_Ring5.gameObject,
                iTween.Hash(
                     "x"          , 1.5f
                    ,"y"          , 1.5f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"delay"      , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCirc
                )
            );

            // IntroLayer Fadeout
            Color c = m_Ring1.GetComponent<UISprite>().color;
            // The fade starts from Ring1's color at alpha 1, and that one color, RGB included, is
            // written to the center and to rings 1, 2, 3 and 5. Ring4 is not faded.
            c.a     = 1f;
            // The 0.3 s fade runs from 0.4 s to 0.7 s after this phase begins, in step with the
            // ring expansion.
            iTween.ValueTo(gameObject,
                iTween.Hash(
                     "from"         ,1f 
                    ,"to"           ,0f
                    ,"time"         ,0.3f
                    ,"delay"        ,0.4f
                    ,"easetype"     ,iTween.EaseType.linear
                    ,"onstart"      ,(Action)(()=>{
                                            // When the fade begins, this swaps to the connected
                                            // sprites and the orange background, finishes the
                                            // connection line and plays the connect sound.
                                            connectedPhase3 = true;
                                            ChangeSprite(true);
                                            SoundManager.Instance.PlaySE("CONNECT");
                                     })
                    ,"onupdate"     ,(Action<float>)((v)=>{
                                            c.a = v;
                                            m_Center.GetComponent<UISprite>().color = c;
                                            m_Ring1.GetComponent<UISprite>().color = c;
                                            m_Ring2.GetComponent<UISprite>().color = c;
                                            m_Ring3.GetComponent<UISprite>().color = c;
                                            m_Ring5.GetComponent<UISprite>().color = c;
                                     })
                    ,"oncomplete"   ,(Action)(()=>{
                                            // Clearing the phase flags drops the rings back to
                                            // base speed. The event fires before Hide, and Hide is
                                            // skipped while isReset is set by a ChangeState(Wait)
                                            // made during the sequence.
                                            connectedPhase1 = false;
                                            connectedPhase2 = false;
                                            connectedPhase3 = false;
                                            
                                            // Callback
                                            if (OnCompleteOpenRingEvent != null) { OnCompleteOpenRingEvent.Invoke(); }
                                            if (!isReset) { Hide();  }
                                            isReset = false;
                                     })
                )
            );
        }

        /// <summary>
        /// Waits one second, raises OnCompleteOpenRingEvent and then hides the indicator.
        /// </summary>
        IEnumerator WaitToCloseRing()
        {
            yield return new WaitForSeconds(1f);
            
            // Callback
            if (OnCompleteOpenRingEvent != null) { OnCompleteOpenRingEvent.Invoke(); }
            
            Hide();
        }
      
        /// <summary>
        /// Returns the rings to their waiting look. It hides Ring6, stops the wave and reverts
        /// sprites, background and line to the unconnected set, then regrows rings 1 to 5 from zero
        /// over 0.4 s to the scales the opening reaches.
        /// </summary>
        private void ResetRing()
        {
            m_Ring4.gameObject.SetActive(true);
            m_Ring6.gameObject.SetActive(false);
            m_Wave.gameObject.SetActive(false);
            m_Wave.gameObject.transform.localScale = Vector3.one;
            // Stopping the wave's tweens cancels any pulse still running from Connecting, so it
            // cannot re-show or rescale the wave.
            iTween.Stop(m_Wave);

            ChangeSprite(false);

            m_Center.gameObject.transform.localScale = Vector3.one;
            m_Ring1.gameObject.transform.localScale = Vector3.zero;
            m_Ring2.gameObject.transform.localScale = Vector3.zero;
            m_Ring3.gameObject.transform.localScale = Vector3.zero;
            m_Ring4.gameObject.transform.localScale = Vector3.zero;
            m_Ring5.gameObject.transform.localScale = Vector3.zero;

            // Ring1
            iTween.ScaleTo(m_Ring1.gameObject,
                iTween.Hash(
                     "x"          ,1f
                    ,"y"          ,1f
                    ,"islocal"    ,true
                    ,"time"       ,0.4f
                    ,"easetype"   ,iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring2
            iTween.ScaleTo(m_Ring2.gameObject,
                iTween.Hash(
                     "x"         , 1f
                    ,"y"         , 1f
                    ,"islocal"   , true
                    ,"time"      , 0.4f
                    ,"easetype"  , iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring3
            iTween.ScaleTo(m_Ring3.gameObject,
                iTween.Hash(
                     "x"          ,1f
                    ,"y"          ,1f
                    ,"islocal"    ,true
                    ,"time"       ,0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring4
            iTween.ScaleTo(m_Ring4.gameObject,
                iTween.Hash(
                     "x"          ,550f
                    ,"y"          ,550f
                    ,"islocal"    , true
                    ,"time"       ,0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCubic
                )
            );
            
            // Ring5
            iTween.ScaleTo(m_Ring5.gameObject,
                iTween.Hash(
                     "x"          , 1f
                    ,"y"          , 1f
                    ,"islocal"    , true
                    ,"time"       , 0.4f
                    ,"easetype"   , iTween.EaseType.easeOutCubic
                )
            );
            
            iTween.ValueTo(gameObject,
                iTween.Hash(
                     "from"         , 0f 
                    ,"to"           , 1f
                    ,"time"         , 0.45f
                    ,"easetype"     , iTween.EaseType.linear
                    ,"onupdate"     , (Action<float>)((v)=>{
                                     })
                    ,"oncomplete"   , (Action)(()=>{
                                            // isReset is cleared only when this 0.45 s timer ends,
                                            // just after the 0.4 s regrowth finishes.
                                            isReset = false;
                                     })
                )
            );
        }

        /// <summary>
        /// Takes the center's color with alpha 1 and writes it to the five sprites the Connected
        /// fade dims, undoing that fade; the RGB values come from the center.
        /// </summary>
        private void RestoreSprite()
        {
            Color c             = m_Center.GetComponent<UISprite>().color;
            c.a                 = 1f;
            m_Center.GetComponent<UISprite>().color     = c;
            m_Ring1.GetComponent<UISprite>().color      = c;
            m_Ring2.GetComponent<UISprite>().color      = c;
            m_Ring3.GetComponent<UISprite>().color      = c;
            m_Ring5.GetComponent<UISprite>().color      = c;
        }

        /// <summary>
        /// connectedPhase2 stays true during the fade even after the fade's start callback runs, so
        /// the reversed spin lasts until the fade completes and clears both flags.
        /// </summary>
        void UpdateRotationConnected()
        {
            if(connectedPhase1)
            {
                m_Ring3.gameObject.transform.Rotate(0, 0, m_Ring3Speed*3);
                m_Ring4.gameObject.transform.Rotate(0, 0, m_Ring4Speed*3);
                m_Ring5.gameObject.transform.Rotate(0, 0, m_Ring5Speed*3);                
            }
            else if(connectedPhase2)
            {
                m_Ring3.gameObject.transform.Rotate(0, 0, m_Ring3Speed*-3);
                m_Ring4.gameObject.transform.Rotate(0, 0, m_Ring4Speed*-3);
                m_Ring5.gameObject.transform.Rotate(0, 0, m_Ring5Speed*-3);                
            }
            else
            {
                m_Ring3.gameObject.transform.Rotate(0, 0, m_Ring3Speed);
                m_Ring4.gameObject.transform.Rotate(0, 0, m_Ring4Speed);
                m_Ring5.gameObject.transform.Rotate(0, 0, m_Ring5Speed);                
            }
        }

        private void UpdateLineRotation()
        {
            // The center turns 2.5 degrees every frame in every state, independent of the ring
            // speeds.
            m_Center.gameObject.transform.Rotate(0, 0, 2.5f);
            m_ConnectionLine.UpdatePositions();
        }

        //--------------------------------
        //  ETC
        //--------------------------------|
        void ChangeSprite(bool connected)
        {
            // Background
            if (connected)
            {
                // connected = true switches to the "_r" sprite set on an orange background and
                // finishes the line. false restores the base set and blue background and restarts
                // line drawing. Ring4's sprite is left unchanged in both cases.
                UIManager.Instance.BgController.FadeToOrange();

                m_CenterSprite.SetActive(false);
                m_Center.GetComponent<UISprite>().spriteName    = "wellanor_ui_center_r";
                m_Ring1.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle01_r";
                m_Ring2.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle01_r";
                m_Ring3.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle03_r";
                m_Ring5.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle05_r";
                m_ConnectionLine.FinishDraw();
            }
            else
            {
                UIManager.Instance.BgController.FadeToBlue();

                m_CenterSprite.SetActive(true);
                m_Center.GetComponent<UISprite>().spriteName    = "alphadot";
                m_Ring1.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle01";
                m_Ring2.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle01";
                m_Ring3.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle03";
                m_Ring5.GetComponent<UISprite>().spriteName     = "wellanor_ui_circle05";
                m_ConnectionLine.StartDraw();
            }
        }
        
        /// <summary>
        /// Ignored while the indicator is hiding, inactive or already showing the bar.
        /// </summary>
        public void ShowSearchStatus()
        {
            if(isHiding){ return; }
            if(!this.gameObject.activeSelf) { return; }
            if(isStatusShown) { return; }
            isStatusShown = true;
            
            m_SearchStatusBar.gameObject.SetActive(true);
            // The bar starts at zero width (x 0, y 2) and, after a 0.3 s delay, grows to x 2 over
            // 0.25 s.
            m_SearchStatusBar.transform.localScale = new Vector3(0f, 2f, 1);            
            iTween.ScaleTo(m_SearchStatusBar.gameObject,
                iTween.Hash(
                     "x"          , 2f
                    ,"islocal"    , true
                    ,"time"       , 0.25f
                    ,"delay"      , 0.3f
                    ,"easetype"   , iTween.EaseType.easeInExpo
                    ,"oncomplete" , (Action)(()=>{})
                )
            );
        }
        
        /// <summary>
        /// Does not check isStatusShown. It snaps the bar to full width x 2 and shrinks it to 0
        /// over 0.15 s, leaving it active at zero width.
        /// </summary>
        public void HideSearchStatus()
        {
            if(!this.gameObject.activeSelf) { return; }
            m_SearchStatusBar.gameObject.SetActive(true);
            m_SearchStatusBar.transform.localScale = new Vector3(2f, 2f, 1);
            iTween.ScaleTo(m_SearchStatusBar.gameObject,
                iTween.Hash(
                     "x"          , 0f
                    ,"islocal"    , true
                    ,"time"       , 0.15f
                    ,"easetype"   , iTween.EaseType.easeOutExpo
                    ,"oncomplete" , (Action)(()=>{
                        // This is the only place isStatusShown is cleared, so ShowSearchStatus
                        // calls made during the 0.15 s shrink are ignored.
                        isStatusShown = false;
                    })
                )
            );
        }
        
        /// <summary>
        /// Moving up snaps to m_DefaultPosition and then eases, with overshoot, to the portrait or
        /// landscape target over 0.5 s. Moving down eases from the current position to
        /// m_DefaultPosition over 0.35 s. onComplete runs when the tween ends.
        /// </summary>
        public void MovePosition(bool isUpper, ScreenOrientation orientation, Action onComplete = null)
        {
            bool isPortrait     = (orientation == ScreenOrientation.Portrait);

            if(isUpper)
            {
                gameObject.transform.localPosition      = m_DefaultPosition;
                iTween.MoveTo(this.gameObject,
                    iTween.Hash(
                         "position"   ,isPortrait ? m_PortraitPosition : m_LandscapePosition
                        ,"islocal"    ,true
                        ,"time"       ,0.5f
                        ,"easetype"   ,iTween.EaseType.easeOutBack
                        ,"oncomplete" ,(Action)(()=>{
                                            if(onComplete != null) { onComplete(); }
                        })
                    )
                );
            }
            else
            {
                iTween.MoveTo(this.gameObject,
                    iTween.Hash(
                         "position"   ,m_DefaultPosition
                        ,"islocal"    ,true
                        ,"time"       ,0.35f
                        ,"easetype"   ,iTween.EaseType.easeOutSine
                        ,"oncomplete" ,(Action)(()=>{
                                            if(onComplete != null) { onComplete(); }
                        })
                    )
                );
            }
         }
    }
}
