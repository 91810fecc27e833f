/*
 * Samples the device's screen size, timing, accelerometer, compass, touches and gyroscope about
 * every 0.01 seconds. Each sample is sent as a DATA packet through ClientManager's shared sender.
 * Start enables the gyro and compass and creates the SensorInfo, which each sample overwrites and
 * reuses. Its static fields are shared by every instance of the service. Each packet carries an
 * incrementing sequenceCount, and a sample is marked HIGH priority when the touch count differs
 * from the previous sample.
 */
using System;
using System.Collections;
using MsgPack;
using UnityEngine;
using Wellanor.Server;

namespace Wellanor.Client
{
    /// <summary>
    /// ホストPCへセンサのフレームごとのセンサー情報を送信するサービス
    /// 周期: 約0.01秒
    /// </summary>
    public class UDPSensorService : ServiceBase
    {
        /// <summary>
        /// Static, so the touch-count history is shared by all instances and kept across service
        /// restarts until Start resets it.
        /// </summary>
        private static int mLastTouchCount = 0;

        private static SensorInfo mInfo;
        private static byte[] mPackedBytes;

        private UDPSender mSender;

        private static int sequenceCount; // 連番

        void Start()
        {
            // Enabled in Start so sensor readings are already running before the service begins
            // sending.
            Input.gyro.enabled = true;
            Input.compass.enabled = true;

            sequenceCount = 0;
            mLastTouchCount = 0;
            mInfo = new SensorInfo();
        }

        public override void StartService()
        {
            mSender = ClientManager.Instance.Sender;
            isServiceEnabled = true;
            StartCoroutine("FastFixedUpdate");
        }

        public override void StopService()
        {
            isServiceEnabled = false;
            StopCoroutine("FastFixedUpdate");
        }

        /// <summary>
        /// 超短周期データ取得
        /// </summary>
        IEnumerator FastFixedUpdate()
        {
            // The loop never ends on its own: while disabled it idles at the same interval, and
            // only StopCoroutine by name ends it.
            while (true)
            {
                if (!isServiceEnabled)
                {
                    yield return new WaitForSeconds(0.01f);
                    continue;
                }

                // Sensorから値を取得
                if (mPackedBytes != null)
                {
                    mPackedBytes = null;
                }

                // UNITY
                mInfo.displayWidth = Screen.width;
                mInfo.displayHeight = Screen.height;
                mInfo.orientation = Screen.orientation;

                mInfo.frameCount = Time.frameCount;
                mInfo.deltaTime = Time.deltaTime;
                mInfo.fixedDeltaTime = Time.fixedDeltaTime;
                // Local clock time in 100-nanosecond ticks, letting the receiver compare sample
                // timing with the host.
                mInfo.ticks = System.DateTime.Now.Ticks; // CLOCK TICK

                // ACCELERATOR
                mInfo.acceleration = Input.acceleration;

                // HE COMPASS : マニュアルだと未サポートになってる====｀）/
                mInfo.compass = new Compass();
                mInfo.compass.timeStamp = Input.compass.timestamp;           // 更新時間
                mInfo.compass.headingAccuracy = Input.compass.headingAccuracy;   // 角度の誤差
                mInfo.compass.trueHeading = Input.compass.trueHeading;       // 真北からの角度
                mInfo.compass.rawVector = Input.compass.rawVector;        // X.Y.Z軸での磁場強度

                //  マルチタッチ
                mInfo.touchCount = Input.touchCount; // 画面のタッチ数
                mInfo.touches = null;
                // Sized to the current touch count, so with no fingers down the array is empty.
                mInfo.touches = new Touch[Input.touchCount];

                for (int i = 0; i < Input.touchCount; ++i)
                {
                    // Each touch's fields are copied into a new Touch value, so the packed array
                    // holds this sample's data only.
                    Touch tt = new Touch();
                    tt.deltaPosition = Input.touches[i].deltaPosition;
                    tt.deltaTime = Input.touches[i].deltaTime;
                    tt.fingerId = Input.touches[i].fingerId;
                    tt.phase = Input.touches[i].phase;
                    tt.position = Input.touches[i].position;
                    tt.tapCount = Input.touches[i].tapCount;
                    mInfo.touches[i] = tt;
                }

                // GYROSCOPE
                mInfo.gyro = new Gyro();
                mInfo.gyro.attitude = Input.gyro.attitude;
                mInfo.gyro.gravity = Input.gyro.gravity;
                mInfo.gyro.rotationRate = Input.gyro.rotationRate;
                mInfo.gyro.rotationRateUnbiased = Input.gyro.rotationRateUnbiased;
                mInfo.gyro.updateInterval = Input.gyro.updateInterval;
                mInfo.gyro.userAcceleration = Input.gyro.userAcceleration;

                // sequencial id
                mInfo.sequenceCount = sequenceCount;

                // 指本数状態が変化したとき、パケットを優先送信
                if (mInfo.touchCount != mLastTouchCount)
                {
                    // Only the sample where the count changes is HIGH: going from 1 to 2 fingers
                    // marks that sample, and the next sample with still 2 fingers is NORMAL.
                    mInfo.priority = PacketPriority.HIGH;
                }
                else
                {
                    mInfo.priority = PacketPriority.NORMAL;
                }


                // 送信
                Send();
                // Incremented after sending, so the first packet carries 0 and consecutive packets
                // differ by 1.
                sequenceCount++;

                // 手の本数状態を一フレーム前に保存しておく
                mLastTouchCount = mInfo.touchCount;
                // WaitForSeconds resumes at most once per frame, so at 60 fps the real period is
                // about 16.7 ms rather than 10 ms.
                yield return new WaitForSeconds(0.01f);
            }
        }

        /// <summary>
        /// 送信する
        /// </summary>
        void Send()
        {
            byte[] message = CreateMessage();
            mSender.SendBytes(message);
        }

        /// <summary>
        /// 送信データを作成する
        /// </summary>
        byte[] CreateMessage()
        {
            // The packet is the DATA type id, the 16-byte client GUID, then the MessagePack-packed
            // SensorInfo.
            var packer = new ObjectPacker();
            byte[] info = packer.Pack(mInfo);
            byte[] guidBytes = ClientProperty.clientGuid.ToByteArray();
            byte[] composed = Util.PacketUtil.Combine((int)ClientPacketType.DATA, guidBytes, info);
            return composed;
        }
    }
}
