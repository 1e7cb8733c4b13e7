/*
 * Runs the intro screen. Only the first entry in the app session plays the intro video; later
 * entries leave after one frame. When the video finishes, a camera permission check chooses
 * between a permission button and a skip button with a 3 second automatic exit. Every exit goes
 * through ExitIntro, which stops the video, raises the finished event and moves the state machine
 * on to mode selection or to the download wait.
 */
using DG.Tweening;
using Evritro.CMS;
using Temple.DevicePermissions;
using Temple.GameEvents;
using Temple.System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

namespace Evritro.UI.States
{
    public class IntroSequenceState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;
        [SerializeField] private MediaPlayer _videoPlayer = default;
        [SerializeField] private DisplayUGUI _videoDisplay = default;
        [SerializeField] private Button _permissionButton = default;
        [SerializeField] private Button _skipButton = default;
        [SerializeField] private TMP_Text _skipText = default;
        [SerializeField] private TMP_Text _permissionText = default;

        [Header("Raise Events")]
        [SerializeField] private GameEvent _introSequenceFinished = default;

        [SerializeField] private string _skipCopy = "TAP TO SKIP";
        [SerializeField] private string _permissionCopy = "TAP TO CONTINUE";
        
        /// <summary>
        /// Static, so the count survives scene reloads and only the very first entry counts as a
        /// first play-through.
        /// </summary>
        private static int _introPlayCount = 0;

        private bool _exitPressed = false;

        private Tween _autoSkipTween = null;
        
        /// <summary>
        /// Set when the state is left; from then on, video events are ignored.
        /// </summary>
        private bool _atExitState = false;

        #region ScreenControl
        private void Awake()
        {
            _permissionButton.onClick.AddListener(OnCameraPermissionButtonPressed);
            _skipButton.onClick.AddListener(OnSkipClicked);
        }

        private void OnDestroy()
        {
            _permissionButton.onClick.RemoveListener(OnCameraPermissionButtonPressed);
            _skipButton.onClick.RemoveListener(OnSkipClicked);
        }

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;

            // Both buttons start hidden, and the branches below reveal only what each case needs.
            _permissionButton.gameObject.SetActive(false);
            _skipButton.gameObject.SetActive(false);

            bool hasCameraPermission = DevicePermissions.GetCameraStatus() == AuthorizationStatus.Authorized;
            _introPlayCount++;
            
            bool firstPlayThrough = _introPlayCount == 1;

            // First play without camera access: the video plays with no button, and the permission
            // button appears only once the video ends.
            if (firstPlayThrough && !hasCameraPermission)
            {
                PlayIntroVideo();
                _permissionText.text = _permissionCopy;
            }
            else if (firstPlayThrough && hasCameraPermission)
            {
                // First play with access: skipping is offered from the start.
                _skipButton.gameObject.SetActive(true);
                PlayIntroVideo();
                _skipText.text = _skipCopy;
            }
            else if (!firstPlayThrough)
            {
                // ExitIntro runs one frame later, after EnterState has returned, so the move out
                // of this state is not started from inside the move into it.
                AsyncRunner.DelayFrames(ExitIntro, 1);
            }
            _exitPressed = false;
        }

        public override void ExitState(UIStateMachine context)
        {
            _atExitState = true;
            _rootCanvas.interactable = false;
            // Deactivation waits for the 0.25 second fade, so the screen stays active while it
            // fades out.
            _rootCanvas.DOFade(0f, 0.25f).OnComplete(() => { _rootCanvas.gameObject.SetActive(false); });
        }

        private void ExitIntro()
        {
            // Lets a running auto-skip tween see the exit and kill itself on its next update.
            _exitPressed = true;

            if (_videoPlayer.Control.IsPlaying())
            {
                _videoPlayer.Stop();
            }
            
            _introSequenceFinished.Raise(this);

            // Goes to mode selection if the asset bundle download has completed, and to the
            // download wait screen otherwise.
            if (AssetBundleManager.Instance.GetStatus().Completed)
            {
                UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
            }
            else
            {
                UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.WaitForDownload);
            }
        }
        #endregion

        #region Button Feedback
        private void PlayIntroVideo()
        {
            StartCoroutine(PlayIntroVideoRoutine());
        }

        private System.Collections.IEnumerator PlayIntroVideoRoutine()
        {
            // A black tint hides the display until playback starts; the white tint later restores
            // the picture.
            _videoDisplay.color = Color.black;

            while (!_videoPlayer.VideoOpened)
            {
                yield return null;
            }

            // One extra frame passes after the media opens, before the listener is added and
            // playback starts.
            yield return null;

            _videoPlayer.Events.AddListener(VideoEventListener);

            _videoPlayer.Play();

            _videoDisplay.color = Color.white;
        }

        private void VideoEventListener(MediaPlayer m, MediaPlayerEvent.EventType e, ErrorCode error)
        {
            if (_atExitState)
            {
                return;
            }

            if (e == MediaPlayerEvent.EventType.FinishedPlaying)
            {
                OnVideoEndReached();
            }
        }

        private void OnVideoEndReached()
        {
            HandlePermissionButtonVisibility();
        }

        private void HandlePermissionButtonVisibility()
        {
            // Permission is read again here because the player may have granted or denied access
            // since EnterState.
            bool hasPermission = DevicePermissions.GetCameraStatus() == AuthorizationStatus.Authorized;

            if (hasPermission)
            {
                _permissionButton.gameObject.SetActive(false);
                _skipButton.gameObject.SetActive(true);
                Debug.Log("Auto Skip Started");
                // After 3 seconds, not affected by time scale, ExitIntro runs on its own unless an
                // exit has already happened.
                _autoSkipTween = DOVirtual.DelayedCall(3f, ExitIntro, true).OnUpdate(() =>
                {
                    if (_exitPressed)
                    {
                        Debug.Log("Auto skip Stopped");
                        _autoSkipTween.Kill();
                    }
                });
            }
            else
            {
                _permissionButton.gameObject.SetActive(true);
            }
        }

        private void OnCameraPermissionButtonPressed()
        {
            DevicePermissions.RequestCameraAccess((allowed) =>
            {
                if (allowed)
                {
                    ExitIntro();
                }
                else
                {
                    // Access is still not granted, so this shows the permission button again, with
                    // new text.
                    HandlePermissionButtonVisibility();
                    _permissionText.text = "CAMERA PERMISSION";
                }
            });
        }

        private void OnSkipClicked()
        {
            ExitIntro();
        }
        #endregion
    }
}
