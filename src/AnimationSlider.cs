using System;
using DG.Tweening;
using UnityEngine;

public class AnimationSlider : MonoBehaviour
{
    [SerializeField] private string _timeParam = "progress";
    [SerializeField] private Animator _anim;
    [SerializeField] private float _endValue = .38f;
    [SerializeField] private float _duration = 14f;
    [SerializeField] private AnimationCurve _curve = AnimationCurve.EaseInOut(0, 1, 1, 1);
    [SerializeField, Range(0,1)] private float _position;
    private Tweener _animTween;

    public TweenCallback OnPlayFinished;

    [ContextMenu("PlayCustom")]
    public void Play()
    {
        _anim.enabled = true;
        Debug.Log(_anim.GetCurrentAnimatorStateInfo(0).length);
        // The tween starts from the current _position, so playing again continues from where it
        // stopped; each step updates the animator and _position together. A running tween is
        // killed first, so only one drives them.
        _animTween.Kill(false);
        _animTween = DOVirtual.Float(_position, _endValue, _duration, val =>
        {
            _anim.SetFloat(_timeParam, val);
            _position = val;
        }).SetEase(_curve).OnComplete(() => { OnPlayFinished?.Invoke(); });
    }

    //USE THIS
    public void Play(float endValue, float duration, AnimationCurve curve)
    {
        // These overwrite the serialized values, so a later parameterless Play reuses them.
        _endValue = endValue;
        _duration = duration;
        _curve = curve;
        Play();
    }

    public void Stop()
    {
        // Kill(false) stops without completing, so OnPlayFinished is not raised.
        _animTween.Kill(false);
    }
    
    private void OnDisable()
    {
        _animTween.Kill(false);
    }

    public void SetPosition(float position)
    {
        _position = position;
        _anim.SetFloat(_timeParam, position);
    }

    public bool EnableAnimator
    {
        get => _anim.enabled;
        set => _anim.enabled = value;
    }
}
