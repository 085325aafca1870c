/*
 * Turns raw pointer events into gestures: click, double click, long press, one-finger drag, pinch
 * zoom and two-finger drag, each raised through an inspector event. Pointer-down adds the pointer
 * ID to touches and resets per-press state. Pointer-up sorts the tap by timing and removes the ID.
 * Update and OnDrag read live finger data from Input.touches for IDs still listed. Update runs the
 * long-press timer and repeats onDrag each frame once dragging, while OnDrag separates pinch from
 * two-finger drag with a vote counter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;

public class TouchManager : MonoBehaviour, IPointerUpHandler, IDragHandler, IPointerDownHandler
{
    public Vector2Event onClicked;
    public Vector2Event onDoubleClicked;
    public TouchEvent onDrag;
    public FloatEvent onZoom;
    public UnityEvent onZoomEnd;
    public UnityEvent onLongClick;
    public Vector2Event onPointerDown;
    public Vector2Event onPointerUp;
    public Vector2Event onTwoFingerDrag;

    int lastFrame;

    float pointerDownTime;
    float lastClickTime;
    float lastDrag;
    float totalDragDistance;

    public float longPressDragThreshold = 15f;
    bool dragged;
    bool zoomed;
    bool longClicked;
    /// <summary>
    /// Negative values lean toward zoom and positive values toward drag; see OnDrag.
    /// </summary>
    int twoFingerDragFrames;
    Vector2 overallMovement;

    readonly List<int> touches = new List<int>();

    DragPassThrough dragPassThrough;
    
    void Update()
    {
        UpdateTouches();
        if (touches.Count > 0)
        {
            try
            {
                // pointer down
                var pointerDownInterval = Time.unscaledTime - pointerDownTime;
                // Moving past the threshold sets longClicked without firing anything, which blocks
                // the long press for the rest of the press. With a threshold of 15, deltas of
                // (10,0) and (8,0) total 18 and block it.
                if (overallMovement.magnitude > longPressDragThreshold)
                {
                    longClicked = true;
                }

                if (dragged)
                {
                    var t = GetTouch(touches[0]);
                    onDrag.Invoke(t);
                }
                else if (!longClicked)
                {
                    // check if conditions for long click event has met
                    if (pointerDownInterval > 0.6f && touches.Count == 1 && overallMovement.magnitude < longPressDragThreshold)
                    {
                        longClicked = true;
                        EVDELIA.Android.AndroidUtils.Vibrate(30);
                        onLongClick.Invoke();
                    }
                    else if (touches.Count == 1)
                    {
                        try
                        {
                            var t = GetTouch(touches[0]);
                            overallMovement += t.deltaPosition;
                        }
                        catch
                        {
                            touches.Remove(touches[0]);
                        }
                    }
                }
            }
            catch
            {
                touches.Clear();
            }
        }
    }

    void UpdateTouches()
    {
        // An ID with no matching finger in Input.touches is dropped. Removals are gathered first
        // because the list cannot change while it is being enumerated.
        var invalidTouches = new List<int>();
        foreach (var touchId in touches)
        {
            var count = Input.touches.Where(touch => touch.fingerId == touchId).Count();
            if (count == 0)
            {
                invalidTouches.Add(touchId);
            }
        }

        foreach (var touch in invalidTouches)
        {
            touches.Remove(touch);
        }
    }

    Touch GetTouch(int touchId)
    {
        // With no matching finger this returns a default Touch with zero position and delta
        // instead of throwing.
        return Input.touches.FirstOrDefault(touch => touch.fingerId == touchId);
    }

    /// <summary>
    /// Setting longClicked also stops the movement sum in Update for this press.
    /// </summary>
    void OnDragAndDropStarted()
    {
        longClicked = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDownTime = Time.unscaledTime;
        touches.Add(eventData.pointerId);
        onPointerDown.Invoke(eventData.position);
        totalDragDistance = 0;
        twoFingerDragFrames = 0;
        overallMovement = new Vector2(0, 0);
        lastDrag = Time.unscaledTime;

        // handle drag pass-through
        if (onDrag.GetPersistentEventCount() == 0 && dragPassThrough == null)
        {
            var parentDrag = transform.parent.GetComponentInParent<IDragHandler>() as MonoBehaviour;
            if (parentDrag != null)
            {
                dragPassThrough = gameObject.AddComponent<DragPassThrough>();
                dragPassThrough.target = parentDrag.gameObject;
            }
        }
    }
    
    public void OnPointer(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        var pointerDownInterval = Time.unscaledTime - pointerDownTime;
        var lastClickInterval = Time.unscaledTime - lastClickTime;
        // A press under 0.35 s is a click, and it becomes a double click if a click ended less
        // than 0.35 s earlier. A double click leaves lastClickTime unchanged, so a third quick tap
        // counts as a single click.
        if (pointerDownInterval < 0.35f && lastClickInterval < 0.35f)
        {
            DoubleClickCompleted(eventData);
        }
        else if (pointerDownInterval < 0.35f)
        {
            ClickCompleted(eventData);
        }

        onPointerUp.Invoke(eventData.position);

        // The count still includes the lifting pointer, so 1 means the last finger is going up.
        if (touches.Count == 1)
        {
            longClicked = false;
            dragged = false;
            totalDragDistance = 0;
        }

        if (touches.Count == 2 && zoomed)
        {
            onZoomEnd.Invoke();
            zoomed = false;
        }

        touches.Remove(eventData.pointerId);

        pointerDownTime = 0;
        twoFingerDragFrames = 0;
        overallMovement = new Vector2(0, 0);
        lastDrag = 0;
    }
    
    void ClickCompleted(PointerEventData eventData)
    {
        lastClickTime = Time.unscaledTime;
        onClicked.Invoke(eventData.position);
    }

    void DoubleClickCompleted(PointerEventData eventData)
    {
        onDoubleClicked.Invoke(eventData.position);
    }

    void LongClickCompleted()
    {

    }

    public void OnDrag(PointerEventData eventData)
    {
        // Several pointers can each deliver OnDrag in one frame; only the first call is handled.
        if (lastFrame == Time.frameCount)
        {
            return;
        }

        lastFrame = Time.frameCount;

        lastDrag = Time.unscaledTime;

        try
        {
            UpdateTouches();

            if (touches.Count <= 1)
            {
                dragged = true;

                // Both components count: a delta of (5, -5) adds 10. Past 200 the press time is
                // cleared, so releasing is not a click.
                totalDragDistance += Mathf.Abs(eventData.delta.y) + Mathf.Abs(eventData.delta.x);
                if (totalDragDistance > 200)
                {
                    pointerDownTime = 0;
                }
            }
            else if (touches.Count >= 2)
            {
                zoomed = true;
                var touch1 = GetTouch(touches[0]);
                var touch2 = GetTouch(touches[1]);
                var prevTouch1Position = touch1.position - touch1.deltaPosition;
                var prevTouch2Position = touch2.position - touch2.deltaPosition;
                // Finger spread is measured now and one frame back, scaled by 0.33. With fingers
                // 600 px apart on a 1920 px screen, zoomAmount is about 0.90 and the factor about
                // 0.95, so widening by 10 px gives a zoom step near 3.1.
                var prevTouchDeltaMag = (prevTouch1Position - prevTouch2Position).magnitude * 10f * 0.033f;
                var currTouchDeltaMag = (touch1.position - touch2.position).magnitude * 10f * 0.033f;
                float deltaMagDiff = 0;

                var finalMag = (currTouchDeltaMag - prevTouchDeltaMag);
                var maxScreenLengthVal = Mathf.Max(Screen.width, Screen.height);
                var zoomAmount = 1.0f - (currTouchDeltaMag / maxScreenLengthVal);
                deltaMagDiff = (0.5f + zoomAmount / 2.0f) * finalMag;

                if (Mathf.Abs(deltaMagDiff) < 0.25f) // not enough hysteresis, we're straying into zoom distance too often
                {
                    twoFingerDragFrames++;
                    deltaMagDiff = 0; // this moment in time is a drag not zoom, so ignore the magnitude change
                }
                else
                {
                    twoFingerDragFrames--;
                }

                // Three net zoom frames from zero fire onZoom. The counter then jumps to -10, so
                // thirteen drag frames are needed to flip to a two-finger drag, and the same holds
                // the other way.
                if (twoFingerDragFrames < -2)
                {
                    // zoom
                    onZoom.Invoke(deltaMagDiff);
                    twoFingerDragFrames = -10;
                }
                else if (twoFingerDragFrames > 2)
                {
                    // drag
                    onTwoFingerDrag.Invoke((touch1.deltaPosition + touch2.deltaPosition) / 2.0f * 0.033f);
                    twoFingerDragFrames = 10;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            touches.Clear();
        }
    }

    public void SetDragged()
    {
        // Marks dragged only while a press is tracked, after which Update repeats onDrag every
        // frame.
        if (touches.Count > 0)
        {
            dragged = true;
        }
    }
}
