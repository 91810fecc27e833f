/*
 * Forwards drag gestures to a target GameObject with SendMessage, but only for drags that begin
 * over a UI collider. The component subscribes its three handlers to the drag events on IT_Gesture
 * in Start. It unsubscribes them in OnDestroy and while the application is paused, and subscribes
 * them again on resume. OnDraggingStart raycasts from the UI camera, and on a hit it records the
 * start position and sets m_RecvDragEvent, which gates the other two handlers. Each drag update
 * sends m_FunctionName with this component as the argument, so receivers can read LastPos and
 * Direction. Drag end clears the flag and sends m_DragEndFunctionName.
 */
using UnityEngine;
using Wellanor.Util;
using Wellanor.Client.UI;

/// <summary>
/// This script, when attached to a UI element, sends the function named m_FunctionName
/// to the target while a drag that started on the UI is in progress, and the function
/// named m_DragEndFunctionName when a drag ends.
/// </summary>
[AddComponentMenu("NGUI/Interaction(Brarovik)/Button Drag Message")]
public class UIButtonDragMessage : MonoBehaviour
{
    public GameObject m_Target;
    /// <summary>
    /// Set only when a drag starts over a UI collider, and cleared at drag end, so drags that begin
    /// elsewhere never reach the target.
    /// </summary>
    private bool m_RecvDragEvent;

    public string m_FunctionName = "OnDrag";
    public string m_DragEndFunctionName = "OnDragEnd";

    /// <summary>
    /// 最後にドラッグしたときの座標
    /// GetDelta()だと信じられないような値が飛んでくるときがある.
    /// </summary>
    public Vector2 LastPos { get; private set; }


    /// <summary>
    /// 最後にドラッグしたときの方向
    /// </summary>
    public Vector2 Direction { get; private set; }

    /// <summary>
    /// 最後にドラッグしたときの座標間隔
    /// </summary>
    public Vector2 DeltaPos { get; private set; }

    void Start()
    {
        RegisterGestureEvent();
    }

    void OnDestroy()
    {
        UnRegisterGestureEvent();
    }

    /// <summary>
    /// Pausing removes the handlers and resuming adds them back, so drag events raised during the
    /// pause are not handled.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            UnRegisterGestureEvent();
        }
        else
        {
            RegisterGestureEvent();
        }
    }

    /// <summary>
    /// ジェスチャーイベントを登録
    /// </summary>
    void RegisterGestureEvent()
    {
        IT_Gesture.onDraggingE += OnDragging;
        IT_Gesture.onDraggingStartE += OnDraggingStart;
        IT_Gesture.onDraggingEndE += OnDraggingEnd;
    }

    /// <summary>
    /// ジェスチャーイベントを登録を解除
    /// </summary>
    void UnRegisterGestureEvent()
    {
        IT_Gesture.onDraggingE -= OnDragging;
        IT_Gesture.onDraggingStartE -= OnDraggingStart;
        IT_Gesture.onDraggingEndE -= OnDraggingEnd;
    }

    void OnDragging(DragInfo info)
    {
        if ( !m_RecvDragEvent )
        {
            return;
        }

        // Computed from the position of the previous update, for example LastPos (100,50) and
        // info.pos (110,48) give Direction (10,-2).
        Direction = info.pos - LastPos;

        if (string.IsNullOrEmpty(m_FunctionName))
        {
            m_FunctionName = "OnDrag";
        }

        // A missing target falls back to this GameObject, and the fallback is stored in m_Target
        // for later calls.
        if (m_Target == null)
        {
            m_Target = this.gameObject;
        }

        // DontRequireReceiver means a target without a method of that name is silently skipped
        // instead of logging an error.
        m_Target.SendMessage(m_FunctionName, this, SendMessageOptions.DontRequireReceiver);
        // Updated after the message is sent, so receivers still see the previous point in LastPos
        // alongside the new Direction.
        LastPos = info.pos;
    }

    void OnDraggingStart(DragInfo info)
    {
        bool rayResult = RayCast(info.pos);

        if ( !rayResult )
        {
            return;
        }
        
        LastPos = info.pos;
        m_RecvDragEvent = true;
    }

    void OnDraggingEnd(DragInfo info)
    {
        if ( !m_RecvDragEvent )
        {
            return;
        }

        m_RecvDragEvent = false;

        if (m_Target == null)
        {
            m_Target = this.gameObject;
        }

        m_Target.SendMessage(m_DragEndFunctionName, this, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// UIレイキャスト
    /// </summary>
    private bool RayCast(Vector2 pos)
    {
        // The screen position is turned into a ray from the UI camera, so only objects that camera
        // renders can be hit.
        Ray ray = UIManager.Instance.UICam.camera.ScreenPointToRay(pos);

        // 対象レイヤを作成(Camera & EventReceiverMask)
        int layerMask = UIManager.Instance.UICam.camera.cullingMask & UIManager.Instance.UICam.eventReceiverMask;
        // Colliders on layers outside both the camera's culling mask and its event receiver mask,
        // or farther than 100 units along the ray, do not start a forwarded drag.
        float maxRange = 100f;
        RaycastHit hit;

        // レイを投げて、対象レイヤのオブジェクトにそれが衝突しているか確認
        if ( Physics.Raycast( ray, out hit, maxRange, layerMask ) )
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
