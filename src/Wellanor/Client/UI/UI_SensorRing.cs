/*
 * Animates a sensor-ring widget. Opening scales the sphere, outer ring and orbit line up from zero
 * in staggered order, then fades in a satellite that orbits while the widget is shown. Closing
 * runs the reverse: the satellite fades out, then the three parts shrink. The callbacks given to
 * Open and Close are kept in fields and invoked with true only at the end of each chain, so a
 * second Open or Close before then replaces the stored callback. Every frame the outer ring copies
 * the device gyroscope attitude, and the satellite axis spins only while the satellite is enabled.
 */
using System;
using UnityEngine;

namespace Wellanor.Client.UI
{
    public class UI_SensorRing : UIControllerBase
    {
        [SerializeField]
        private UISprite m_Sphere;

        [SerializeField]
        private UISprite m_OrbitLine;

        [SerializeField]
        private UISprite m_Satellite;

        [SerializeField]
        private GameObject m_SatelliteAxis;
       
        [SerializeField]
        private UISprite m_OuterRing;

        /// <summary>
        /// Degrees subtracted from the axis z angle on each frame. The step is not scaled by frame
        /// time, so at 60 frames per second the default of 3 gives 180 degrees per second.
        /// </summary>
        [SerializeField]
        private float m_SatelliteSpeed = 3f;

        /// <summary>
        /// Gates the spin in Update. It is set when the satellite is shown and cleared only once
        /// its fade-out finishes.
        /// </summary>
        private Boolean m_IsSatelliteEnable;

        private Action<Boolean> onOpenedCallback = null;
        private Action<Boolean> onClosedCallback = null;

        /// <summary>
        /// The satellite starts hidden and not spinning, so nothing orbits before the open chain
        /// reaches it.
        /// </summary>
        private void Start()
        {
            ChangeRotation();
            m_IsSatelliteEnable = false;
            m_Satellite.gameObject.SetActive(false);
        }

        public override void Open(Action<Boolean> onComplete)
        {
            onOpenedCallback = onComplete;
            PlayOpenAnimation();
        }

        public override void Close(Action<Boolean> onComplete)
        {
            onClosedCallback = onComplete;
            HideSatellite();
        }

        private void PlayOpenAnimation()
        {
            m_SatelliteAxis.SetActive(true);
            m_Satellite.gameObject.SetActive(false);

            m_Sphere.gameObject.SetActive(true);
            m_OrbitLine.gameObject.SetActive(true);
            m_OuterRing.gameObject.SetActive(true);

            // Each part is reset to zero scale before its tween, so the pop-in always starts from
            // nothing.
            m_Sphere.gameObject.transform.localScale = Vector3.zero;
            iTween.ScaleTo(m_Sphere.gameObject, iTween.Hash("scale", Vector3.one, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack, "delay", 0f, "oncomplete", new Action(() =>
                {

                })));

            m_OrbitLine.gameObject.transform.localScale = Vector3.zero;
            // The delays stagger the parts: the sphere starts at 0, the outer ring at 0.09 and the
            // orbit line at 0.18 seconds, and each grows for 0.3 seconds with an overshoot ease.
            // The orbit line finishes last, at about 0.48 seconds, and its completion starts the
            // satellite.
            iTween.ScaleTo(m_OrbitLine.gameObject, iTween.Hash("scale", Vector3.one, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack, "delay", 0.18f, "oncomplete", new Action(() =>
            {
                ShowSatellite();
            })));
            
            m_OuterRing.gameObject.transform.localScale = Vector3.zero;
            iTween.ScaleTo(m_OuterRing.gameObject, iTween.Hash("scale", Vector3.one, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack, "delay", 0.09f, "oncomplete", new Action(() =>
                {

                })));
        }

        public void ShowSatellite()
        {
            m_Satellite.gameObject.SetActive(true);
            m_IsSatelliteEnable = true;

            // Resetting the axis makes each appearance start from the same orbit angle.
            m_SatelliteAxis.transform.rotation = Quaternion.identity;

            // Writes the tweened value into the sprite's alpha byte. The cast truncates, so 127.9
            // becomes 127.
            Action<float> OpenAlphaUpdate = (v) =>
            {
                Color32 color = m_Satellite.color;
                color.a = (byte)v;
                m_Satellite.color = color;
            };
            // After a 0.3 second delay the alpha rises from 0 to 255 over 0.3 seconds, so the open
            // callback fires roughly 1.08 seconds after Open was called.
            iTween.ValueTo(m_Satellite.gameObject, iTween.Hash(
                "name", "open",
                "from", 0,
                "to", 255,
                "time", 0.3f,
                "delay", 0.3f,
                "onupdate", OpenAlphaUpdate,
                "oncomplete", new Action(() => {
                    if (onOpenedCallback != null)
                    {
                        onOpenedCallback(true);
                    }
                })
                ));
        }

        /// <summary>
        /// First step of closing. The satellite alpha falls from 255 to 0 over 0.5 seconds with no
        /// delay, and only then does the axis hide, the spin stop and the rest of the ring shrink.
        /// </summary>
        public void HideSatellite()
        {
            Action<float> OpenAlphaUpdate = (v) =>
            {
                Color32 color = m_Satellite.color;
                color.a = (byte)v;
                m_Satellite.color = color;
            };
            Action OpenAlphaComplete = () =>
            {
                m_SatelliteAxis.SetActive(false);
                m_IsSatelliteEnable = false;
                m_SatelliteAxis.transform.rotation = Quaternion.identity;

                HideSphere();
            };

            iTween.ValueTo(m_Satellite.gameObject, iTween.Hash(
                "name", "open",
                "from", 255,
                "to", 0,
                "time", 0.5f,
                "onupdate", OpenAlphaUpdate,
                "oncomplete", OpenAlphaComplete
                ));
        }

        /// <summary>
        /// Shrinks the parts in the reverse of the open order: the orbit line starts at 0, the
        /// outer ring at 0.09 and the sphere at 0.18 seconds, each over 0.3 seconds. The sphere
        /// finishes last, so its completion reports the close, about 0.98 seconds after Close was
        /// called.
        /// </summary>
        private void HideSphere()
        {
            m_Sphere.gameObject.transform.localScale = Vector3.one;
            iTween.ScaleTo(m_Sphere.gameObject, iTween.Hash("scale", Vector3.zero, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInBack, "delay", 0.18f, "oncomplete", new Action(() =>
            {
                if (onClosedCallback != null)
                {
                    onClosedCallback(true);
                }
            })));
            
            m_OrbitLine.gameObject.transform.localScale = Vector3.one;
            iTween.ScaleTo(m_OrbitLine.gameObject, iTween.Hash("scale", Vector3.zero, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInBack, "delay", 0f, "oncomplete", new Action(() =>
            {

            })));
            
            m_OuterRing.gameObject.transform.localScale = Vector3.one;
            iTween.ScaleTo(m_OuterRing.gameObject, iTween.Hash("scale", Vector3.zero, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInBack, "delay", 0.09f, "oncomplete", new Action(() =>
            {

            })));
        }

        public void ChangeRotation()
        {
        }
            
        private void Update()
        {
            // The outer ring's rotation is replaced by the gyroscope attitude every frame,
            // independent of the open and close chain.
            m_OuterRing.transform.rotation = Input.gyro.attitude;
            
            if (m_IsSatelliteEnable)
            {
                // Reads the current Euler angles, steps z back by the speed and rebuilds the
                // rotation, so the satellite advances a fixed angle about z on each frame.
                Vector3 vec = m_SatelliteAxis.gameObject.transform.rotation.eulerAngles;
                vec.z -= m_SatelliteSpeed;
                m_SatelliteAxis.gameObject.transform.rotation = Quaternion.Euler(vec);
            }
        }
    }
}
