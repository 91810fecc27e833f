/*
 * Shows an effect object under each finger on screen, keyed by finger id. The effect is created
 * when a finger is first seen and follows it each frame. It is destroyed when the touch ends or is
 * cancelled, or when no touches remain. Screen positions are converted to coordinates centred on
 * the screen and scaled to the UI root's manual height.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Wellanor.Client.UI
{
    public class UI_TouchEffect : MonoBehaviour
    {
        [SerializeField]
        private UIRoot uiRoot;

        [SerializeField]
        private GameObject touchEffectPrefab;

        /// <summary>
        /// Maps each finger id to its effect object, with at most one entry per finger.
        /// </summary>
        private Dictionary<int, GameObject> m_TouchEffectList;

        private void Awake()
        {
            m_TouchEffectList = new Dictionary<int, GameObject>();
        }

        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            // タッチ
            if (Input.touchCount > 0)
            {
                // A touch that is new this frame and also ends this frame gets an effect that is
                // created and destroyed in the same pass.
                foreach (UnityEngine.Touch touch in Input.touches)
                {
                    // 動的に生成？
                    if (!m_TouchEffectList.ContainsKey(touch.fingerId))
                    {
                        GameObject obj = GameObject.Instantiate(touchEffectPrefab) as GameObject;
                        // The parent is set first, so the rotation, scale and position below are
                        // relative to this object.
                        obj.transform.parent = this.gameObject.transform;

                        obj.transform.rotation = Quaternion.identity;
                        obj.transform.localScale = Vector3.one;

                        obj.transform.localPosition = ScreenToUIPos(touch.position);

                        m_TouchEffectList.Add(touch.fingerId, obj);
                    }

                    // if touch ended -> destroy
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        GameObject.Destroy(m_TouchEffectList[touch.fingerId]);
                        m_TouchEffectList.Remove(touch.fingerId);
                    }
                    else
                    {
                        m_TouchEffectList[touch.fingerId].transform.localPosition = ScreenToUIPos(touch.position);
                    }
                }
            }
            else
            {
                // タッチしてないときは消す
                if (m_TouchEffectList.Count > 0)
                {
                    // Keys are copied first because removing from a dictionary while enumerating
                    // it throws.
                    List<int> destroyElements = new List<int>();
                    foreach (var effect in m_TouchEffectList)
                    {
                        destroyElements.Add(effect.Key);
                    }

                    foreach (var idx in destroyElements)
                    {
                        GameObject.Destroy(m_TouchEffectList[idx]);
                        m_TouchEffectList.Remove(idx);
                    }
                }
            }
        }

        /// <summary>
        /// Screen width.
        /// </summary>
        public int ScreenWidth
        {
            get
            {
                // Width is scaled by the same ratio as height. A 1920 by 1080 screen with a manual
                // height of 720 gives 1920 × 720 / 1080 = 1280.
                return ((int)(UnityEngine.Screen.width * ((float)ScreenHeight / (float)UnityEngine.Screen.height)));
            }
        }
        /// <summary>
        /// Screen height.
        /// </summary>
        public int ScreenHeight
        {
            get
            {
                return uiRoot.manualHeight;
            }
        }

        /// <summary>
        /// Screen position to UI position
        /// </summary>
        public Vector2 ScreenToUIPos(Vector2 spos)
        {
            // 正規化
            spos.x /= UnityEngine.Screen.width;
            // Both axes now run from 0 to 1 across the screen.
            spos.y /= UnityEngine.Screen.height;

            // UI座標変換
            spos.x -= 0.5f;
            // Shifts the origin to the screen centre, so each axis runs from −0.5 to 0.5.
            spos.y -= 0.5f;

            // Rootで指定されているスクリーンの大きさに変換
            spos.x *= ScreenWidth;
            // Example on that screen: a touch at (1440, 270) becomes (0.75, 0.25), then (0.25,
            // −0.25), then (320, −180).
            spos.y *= ScreenHeight;

            return spos;
        }
    }
}
