using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Evritro.AR;
using Evritro.CMS;
using Evritro.GameEvents;
using Evritro.VisualEffects;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Evritro.GameElements.Glyphs
{
    public class ScribbleActivator : MonoBehaviour
    {
        [SerializeField] private GlyphSetup _scribble;
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private ScrollTexture _scrollTexture;

        [HeaderAttribute("Listen events")]
        [SerializeField] private GameEventGlyphSetup _scribbleUnlocked;
        [SerializeField] private Temple.GameEvents.GameEvent _caveStarted;
        [SerializeField] private Temple.GameEvents.GameEventBool _portalSwitched;
        
        [SerializeField] private float _offsetFromCameraZ = 3;
        
        [SerializeField] private float _displayDuration = 10;
        [SerializeField] private float _laserDuration = 1;
        
        [HeaderAttribute("Laser")]
        [SerializeField] private Transform _laserTarget;
        [SerializeField] private LineRenderer _lineRenderer;
        
        private bool _isActive;
        private bool _isActivatedOnce;
        private float _laserWidth = .35f;

        private Material _cameraMat;
        private Sequence _fadeSequence;
        private Coroutine _activateScribbleCoroutine;

        private Renderer _scribbleRenderer;
        private AudioSource _audioSource;
        private Vector3 _initialPos;
        private Vector3 _initialRot;

        public void Initialize()
        {
            gameObject.SetActive(false);

            _audioSource = GetComponent<AudioSource>();
            
            _caveStarted.AddAction(this, OnCaveStarted);
        }
        
        private void OnDestroy()
        {
            _scribbleUnlocked.RemoveAction(this, OnScribbleUnlocked);
            _caveStarted.RemoveAction(this, OnCaveStarted);
            _portalSwitched.RemoveAction(this, OnPortalSwitched);

            if (_arSceneSetup.CaveEnvironment)
            {
                _arSceneSetup.CaveEnvironment.CameraGlitchTransition.OnGlitchComplete -= OnGlitchComplete;
            }
        }
        
        private void OnCaveStarted(UnityEngine.Object sender)
        {
            var lyrics = AssetBundleManager.Instance.LyricsBundle.LyricsAssets.GetLyrics(_scribble.AssetBundleLyricsId);
            
            _initialPos = transform.position;
            _initialRot = transform.eulerAngles;
            
            if (lyrics == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var go = Instantiate(lyrics, transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            _scribbleRenderer = go.GetComponent<Renderer>();
            _scribbleRenderer.material.shader = Shader.Find(_scribbleRenderer.material.shader.name);
            _scribbleRenderer.material.renderQueue = 3800;
            
            _scrollTexture.Renderer = _scribbleRenderer;
            
            _scribbleUnlocked.AddAction(this, OnScribbleUnlocked, false);
            _portalSwitched.AddAction(this, OnPortalSwitched, false);
            
            _cameraMat = _arSceneSetup.ArManager.GetCameraMaterial();
            _arSceneSetup.CaveEnvironment.CameraGlitchTransition.OnGlitchComplete += OnGlitchComplete;
        }

        private void OnPortalSwitched(UnityEngine.Object sender, bool insideCave)
        {
            if (!insideCave) return;

            _isActive = false;
            
            if (_cameraMat && _isActivatedOnce)
            {
                _cameraMat.color = Color.white;
            }
        }

        private void OnScribbleUnlocked(UnityEngine.Object sender, GlyphSetup glyphSetup)
        {
            _isActive = false;
            
            if (_scribble == glyphSetup)
            {
                gameObject.SetActive(true);
                _isActive = true;
                _isActivatedOnce = true;

                SetFiguresCloseToPlayer(_arSceneSetup.ArManager.GetActiveCamera().transform, true);

                if (_cameraMat)
                {
                    _cameraMat.DOColor(new Color(.4f, .4f, .4f), 1);
                }

                if (_activateScribbleCoroutine != null)
                {
                    StopCoroutine(_activateScribbleCoroutine);
                }

                _activateScribbleCoroutine = StartCoroutine(ActivateScribbleCoroutine());

                _arSceneSetup.ArPlayer.Torchlight.TurnOn(false);

                if (_audioSource.clip != null)
                {
                    _audioSource.Play();
                }

                DOVirtual.DelayedCall(2, () =>
                {
                    _arSceneSetup.CaveEnvironment.CameraGlitchTransition.StartGlitch();
                });

                var color = _scribbleRenderer.material.GetColor("_TintColor");
                color.a = 0;
                _scribbleRenderer.material.SetColor("_TintColor", color);
                DOVirtual.DelayedCall(_laserDuration, () =>
                {
                    _scribbleRenderer.material.DOFade(1f, "_TintColor", 2f);
                });
            }
            else if (_isActivatedOnce)
            {
                _fadeSequence = DOTween.Sequence();
                _fadeSequence.Append(_scribbleRenderer.material.DOFade(0f, "_TintColor", 1f));
                _fadeSequence.Play();
            }
        }
                
        private void SetFiguresCloseToPlayer(Transform cam, bool aimLock = false)
        {
            var parent = transform.parent;
            transform.SetParent(cam);
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.Scale(transform.localEulerAngles, Vector3.right);
            
            transform.localPosition += Vector3.forward * _offsetFromCameraZ;
            transform.SetParent(parent);
            transform.position = new Vector3(transform.position.x, _initialPos.y, transform.position.z);
            transform.eulerAngles = _initialRot;

            if (aimLock)
            {
                SetAimLock(cam);
            }
        }

        private void SetAimLock(Transform cam)
        {
            var aim = gameObject.GetComponent<AimConstraint>();

            if (!aim) return;

            var source = new ConstraintSource
            {
                sourceTransform = cam,
                weight = 1
            };
                
            aim.AddSource(source);
            aim.constraintActive = true;
                
            DOVirtual.DelayedCall(1, () =>
            {
                aim.constraintActive = false;
            });
        }

        private IEnumerator ActivateScribbleCoroutine()
        {
            DOTween.Kill(this);
            
            _lineRenderer.enabled = true;

            var local = _laserTarget.InverseTransformPoint(transform.position);
            
            DOVirtual.Float(0, 1, _laserDuration, x => SetLaserLocalPosition(Vector3.Lerp(Vector3.zero, local, x))).SetId(this).SetEase(Ease.Linear);
            DOVirtual.Float(0, _laserWidth, 0.5f, SetLaserWidth).SetId(this).SetEase(Ease.OutBack);

            yield return new WaitForSeconds(_laserDuration);

            _activateScribbleCoroutine = null;
        }

        private void SetLaserLocalPosition(Vector3 endPosition)
        {
            Vector3[] positions = { Vector3.zero, endPosition };
            _lineRenderer.SetPositions(positions);
        }
        
        private void SetLaserWidth(float width)
        {
            _lineRenderer.startWidth = _lineRenderer.endWidth = width;
        }

        private void OnGlitchComplete()
        {
            // Deactivate only the visual, not the game object so scribble can catch portal/camera switch
            if (!_isActive) return;
            
            _isActive = false;
            _lineRenderer.enabled = false;
            
            DOVirtual.DelayedCall(1, () =>
            {
                _arSceneSetup.ArPlayer.Torchlight.TurnOn(false);
            });
            
            DOVirtual.DelayedCall(_displayDuration - 2, () =>
            {
                _arSceneSetup.CaveEnvironment.CameraGlitchTransition.StartGlitch();
            });
            
            DOVirtual.DelayedCall(_displayDuration, () =>
            {
                _arSceneSetup.ArPlayer.Torchlight.TurnOn(true);
                _scribbleRenderer.material.DOFade(0, "_TintColor", 2).OnComplete(() => { gameObject.SetActive(false); });
            });
        }
    }
}
