/*
 * Pressing K or calling StartSequence moves _centerTransform through _targetPositions one hop at a
 * time. Each hop slows the animator and switches particles to small, dense, short-lived streaks.
 * It then travels with a vertical noise bump, restores the values cached in Awake and speeds the
 * animator back up. After the last target it starts an endless spin, brakes the animator while
 * spreading and stretching particles, then fades emission while drifting the center to
 * _finalPositions. _currentTarget is shared state that each hop advances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SolrivexParticleDanceBehaviour : MonoBehaviour
{
    [SerializeField] ParticleSystem _particleSystem;
    [SerializeField] Transform[] _targetPositions;
    [SerializeField] Animator _animator;
    [SerializeField] Transform _centerTransform;
    [SerializeField] Transform _finalPositions;

    /// <summary>
    /// Index of the target the center rests at; a hop reads this entry and the next one, then
    /// increments it.
    /// </summary>
    int _currentTarget;

    float _startSize;
    float _startLifeTime;
    float _startLengthScale;
    float _startSpawnRate;
    /// <summary>
    /// Normal animator speed; the slowdown and speed-up ramps lerp from and to it.
    /// </summary>
    float _startAnimSpeed = 0.5f;

    /// <summary>
    /// These module structs act as handles, so setting their properties changes the particle system
    /// itself.
    /// </summary>
    ParticleSystem.MainModule _pMain;
    ParticleSystem.EmissionModule _pEmission;
    ParticleSystem.VelocityOverLifetimeModule _pVelocity;
    ParticleSystemRenderer _pRender;
    ParticleSystem.ShapeModule _pShape;

    void Awake()
    {
        // Stays off until SequenceRoutine enables it.
        _animator.enabled = false;
        _animator.speed = _startAnimSpeed;
        _centerTransform.position = _targetPositions[0].position;
        _pMain = _particleSystem.main;
        _pEmission = _particleSystem.emission;
        _pVelocity = _particleSystem.velocityOverLifetime;
        _pRender = _particleSystem.GetComponent<ParticleSystemRenderer>();
        _pShape = _particleSystem.shape;

        // Captured once so each hop can restore them; only the constant part of startSize and
        // startLifetime is kept.
        _startSize = _pMain.startSize.constant;
        _startLifeTime = _pMain.startLifetime.constant;
        _startSpawnRate = _pEmission.rateOverTimeMultiplier;

        _startLengthScale = _pRender.lengthScale;

        _pVelocity.orbitalZMultiplier = 0;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            StartSequence();
        }
    }

    public void StartSequence()
    {
        // A new sequence replaces a running one and its spin, and starts again from the first target.
        StopAllCoroutines();
        _currentTarget = 0;
        StartCoroutine(SequenceRoutine());
    }

    IEnumerator SequenceRoutine()
    {
        _animator.enabled = true;
        // The first hop goes from target 0 to 1 and is followed by a 12-second hold. At least two
        // targets are needed, since a hop reads index 1.
        yield return MoveToNextTargetRoutine();
        yield return new WaitForSeconds(12);

        // With N targets this yields N-1 hops in total.
        while(_currentTarget < _targetPositions.Length - 1)
        {
            yield return MoveToNextTargetRoutine();
        }

        yield return new WaitForSeconds(3);

        // Spin runs alongside the rest of this routine and loops until the next StartSequence.
        StartCoroutine(Spin());

        var duration = 2.5f;
        var progress = 0f;
        while(progress < 1)
        {
            // Progress reaches 1 after duration seconds, and Clamp01 pins the last frame to
            // exactly 1. Squaring eases in: halfway through the time gives 0.25 of the change.
            progress += Time.deltaTime * (1 / duration);
            progress = Mathf.Clamp01(progress);
            var progressAnimation = Mathf.Pow(progress, 2);

            // These end values stay in place after the loop, leaving the animator almost frozen.
            _animator.speed = Mathf.Lerp(_startAnimSpeed, 0.001f, progressAnimation);
            _pShape.randomPositionAmount = Mathf.Lerp(0f, 0.5f, progressAnimation);
            //velocity
            _pVelocity.orbitalXMultiplier = Mathf.Lerp(0, 0.3f, progressAnimation);
            _pRender.lengthScale = Mathf.Lerp(1f, 2.5f, progressAnimation);

            yield return null;
        }

        yield return new WaitForSeconds(1);

        duration = 3.5f;
        progress = 0f;
        var startPos = transform.position;

        while (progress < 1)
        {
            progress += Time.deltaTime * (1 / duration);
            progress = Mathf.Clamp01(progress);
            var progressAnimation = Mathf.Pow(progress, 2);

            _pEmission.rateOverTimeMultiplier = Mathf.Lerp(_startSpawnRate, 0, progressAnimation);
            _pShape.randomPositionAmount = Mathf.Lerp(0.5f, 2f, progressAnimation);
            // The center starts from the last target, where the hops left it.
            _centerTransform.position = Vector3.Lerp(_targetPositions[_targetPositions.Length - 1].position, _finalPositions.position, progressAnimation);

            yield return null;
        }

        yield break;
    }

    IEnumerator Spin()
    {
        var progress = 0f;

        while(true)
        {
            progress += Time.deltaTime;
            // The spin rate ramps quadratically over 3 seconds: at 1.5 s it is 0.25 of full, then
            // holds at 500 degrees per second.
            var shakeForce = Mathf.Clamp01(Mathf.Pow(progress / 3, 2));
            _centerTransform.Rotate(Vector3.right, 500 * Time.deltaTime * shakeForce);

            yield return null;
        }
    }

    IEnumerator MoveToNextTargetRoutine()
    {
        //speed slowdown
        yield return AnimationSpeedChangeRoutine(false);

        yield return new WaitForSeconds(0.5f);

        //init next
        var pMain = _particleSystem.main;
        // These handles point at the same particle system as the cached fields.
        var pEmission = _particleSystem.emission;
        var pRender = _particleSystem.GetComponent<ParticleSystemRenderer>();
        var inheritVelocityModule = _particleSystem.inheritVelocity;

        pMain.startSize = 0.04f;
        pMain.startLifetime = 2;
        pRender.lengthScale = 5;
        pEmission.rateOverTimeMultiplier = 3000;
        inheritVelocityModule.enabled = true;


        //moving animation
        var duration = 2.5f;
        var progress = 0f;
        var shakeAmount = 0.5f;
        while(progress < 1)
        {
            progress += Time.deltaTime * (1 / duration);
            progress = Mathf.Clamp01(progress);
            //positional shake
            var shakeForce = 1f - Mathf.Abs(progress * 2 - 1);
            var pos = Vector3.Lerp(_targetPositions[_currentTarget].position, _targetPositions[_currentTarget+1].position, progress);
            // The square root widens the bump. It is zero at both ends, so the hop lands exactly
            // on the next target.
            pos.y += Mathf.PerlinNoise(0, progress * 4) * 50 * Mathf.Pow(shakeForce, 0.5f);
            _centerTransform.position = pos;
            
            yield return null;
        }

        // Advanced only after arrival, so the loop condition in SequenceRoutine sees the new
        // resting index.
        _currentTarget++;

        //init start
        pMain.startSize = _startSize;
        pMain.startLifetime = _startLifeTime;
        pRender.lengthScale = _startLengthScale;
        pEmission.rateOverTimeMultiplier = _startSpawnRate;
        inheritVelocityModule.enabled = false;

        yield return new WaitForSeconds(0.5f);

        yield return AnimationSpeedChangeRoutine(true);

        yield break;
    }

    IEnumerator AnimationSpeedChangeRoutine(bool speedUp)
    {
        var duration = 1f;
        var progress = 0f;

        while (progress < 1)
        {
            // A fixed one-second ramp between 0.01 and _startAnimSpeed.
            progress += Time.deltaTime * (1 / duration);
            progress = Mathf.Clamp01(progress);
            var progressAnimation = Mathf.Pow(progress, 2);

            if (speedUp)
            {
                _animator.speed = Mathf.Lerp(0.01f, _startAnimSpeed, progressAnimation);
            }
            else
            {
                _animator.speed = Mathf.Lerp(_startAnimSpeed, 0.01f, progressAnimation);
            }

           

            yield return null;
        }
    }
}
