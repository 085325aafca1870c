/*
 * Slides a RectTransform's anchored position toward one of a list of preset positions. It uses
 * SmoothDamp in a single coroutine that keeps reading the latest goal, so calls made mid-slide
 * retarget it. The smoothing time depends on whether the new index is lower or higher than the
 * previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode()]
public class RectTransformSlideAnimator : MonoBehaviour
{
    protected RectTransform _rectTransform;
    protected Coroutine _slide;

    public List<Vector2> positions;

    protected Vector2 _goal;
    protected Vector2 _currentVelocity;
    protected float _animationTime;

    public float animationTime_Increase = 0.3f;
    public float animationTime_Decrease = 0.3f;

    int _position;

    protected void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    protected void OnDisable()
    {
        // Deactivating the object stops the slide, so the next SlideToPosition must start one.
        // A disabled component's slide runs on.
        if (!gameObject.activeInHierarchy)
            _slide = null;
    }

    public void SlideToPosition(int positionIndex)
    {
        // This compares against the stored index before clamping, e.g. going from 2 to 0 uses
        // animationTime_Decrease.
        if(_position > positionIndex)
        {
            _animationTime = animationTime_Decrease;
        }
        else
        {
            _animationTime = animationTime_Increase;
        }

        _position = Mathf.Clamp(positionIndex, 0, positions.Count - 1);

        if (_position < positions.Count)
        {
            _goal = positions[_position];
            // Velocity is reset on every call, so retargeting mid-slide restarts the motion from
            // rest.
            _currentVelocity = Vector2.zero;

            // Only one coroutine runs; a slide already running picks up the new goal.
            if (_slide == null)
            {
                _slide = StartCoroutine(Slide());
            }
        }
    }

    protected IEnumerator Slide()
    {
        // Stops within 0.1 units of the goal and then snaps exactly onto it.
        while (Vector2.Distance(_goal, _rectTransform.anchoredPosition) > 0.1f)
        {
            _rectTransform.anchoredPosition = Vector2.SmoothDamp(_rectTransform.anchoredPosition, _goal, ref _currentVelocity, _animationTime);
            yield return null;
        }

        _slide = null;

        _rectTransform.anchoredPosition = _goal;
    }
}
