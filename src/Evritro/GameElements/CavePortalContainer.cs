using DG.Tweening;
using ExtensionMethods;
using Evritro.Onboarding;
using UnityEngine;

namespace Evritro.GameElements
{
    /// <summary>
    /// Holds one inner/outer portal pair and moves both together with a single shared sequence, so
    /// at most one starting move is alive at a time.
    /// </summary>
    public class CavePortalContainer
    {
        private Pose _pose;
        private Sequence _portalStartingMoveSequence;
        private bool _firstCaveMoveDone;
        private Portal _portal;

        public InnerCavePortal InnerPortal { get; }
        public OuterCavePortal OuterPortal { get; }

        public CavePortalContainer(InnerCavePortal innerPortal, OuterCavePortal outerPortal)
        {
            InnerPortal = innerPortal;
            OuterPortal = outerPortal;
        }

        /// <summary> The portal always faces the user. 
        /// If the back of the portal is invisible we need to move it in front of the user to see the game visuals with the correct facing angle
        /// We need to move the front and back of the portal but still keep it facing the user
        /// </summary>
        public void MoveToCavePosition(Vector3 enterFrontPosition, Vector3 enterBackPosition)
        {
            UserEnteredPortal();

            // When the player is in front, the pair goes to the back position, otherwise to the
            // front one. Both halves always get the same target and duration, so they stay aligned
            // while still facing the user.
            if(InnerPortal.IsPlayerInFrontOfPortal())
            {
                // SEQUENCE WITH BEHIND FIRST
                _portalStartingMoveSequence = DOTween.Sequence();
                _portalStartingMoveSequence.Append(InnerPortal.transform.DOMove(enterBackPosition, 1f));
                _portalStartingMoveSequence.Join(OuterPortal.transform.DOMove(enterBackPosition, 1f));
                // Hit detection stays off for the whole move and comes back only when the tween
                // finishes. A killed sequence never re-enables it.
                _portalStartingMoveSequence.OnComplete(PortalDoneMoving);
            }
            else
            {
                _portalStartingMoveSequence = DOTween.Sequence();
                _portalStartingMoveSequence.Append(InnerPortal.transform.DOMove(enterFrontPosition, 1f));
                _portalStartingMoveSequence.Join(OuterPortal.transform.DOMove(enterFrontPosition, 1f));
                _portalStartingMoveSequence.OnComplete(PortalDoneMoving);
            }
        }

        /// <summary> Our backup function. If the player clicks 'Start' before iterating over the 2 story dots we need them to start at this position, 
        /// 1.5 units in front and centered facing them </summary>
        public void MoveToStartPosition()
        {
            UserEnteredPortal();

            _portalStartingMoveSequence = DOTween.Sequence();
            // The pair moves to 1.5 units along the negative pose forward. For example, a pose at
            // (0,0,0) facing +Z gives (0,0,-1.5).
            _portalStartingMoveSequence.Append(InnerPortal.transform.DOMove(GetMiddlePos(), 1f));
            _portalStartingMoveSequence.Join(OuterPortal.transform.DOMove(GetMiddlePos(), 1f));
            _portalStartingMoveSequence.OnComplete(PortalDoneMoving);
        }

        public void SetActive(bool isActive, bool disableDimensions = false)
        {
            // Dimensions are switched back only when asked and only if currently switched, so
            // calling this twice never toggles them back on.
            if(disableDimensions && OuterPortal.Portal.dimensionSwitched)
            {
                OuterPortal.Portal.SwitchDimensions();
            }

            InnerPortal.gameObject.SetActive(isActive);
            OuterPortal.SetActive(isActive);
        }

        public void SetPose(Pose pose)
        {
            // The pose is kept so SetupSpawnPosition and the derived positions can reuse it later.
            // They read a default pose until this runs.
            _pose = pose;
            OuterPortal.transform.SetPose(pose);
            InnerPortal.transform.SetPose(pose);
        }

        /// <summary> Called when we press the next cave button and setup a new cave </summary>
        public void SetupSpawnPosition()
        {
            OuterPortal.transform.SetPose(_pose);
            InnerPortal.transform.SetPose(_pose);
        }

        public void StartTriggerMoveSequence()
        {
            // This runs once per container. Later calls are ignored even after the pair is reset
            // with SetupSpawnPosition.
            if(_firstCaveMoveDone)
            {
                return;
            }

            _firstCaveMoveDone = true;
            
            _portalStartingMoveSequence = DOTween.Sequence();
            // Waits 1.2 s and then moves the pair 3 units back from the pose. Unlike the other
            // moves, this one never touches hit detection.
            _portalStartingMoveSequence.AppendInterval(1.2f);
            _portalStartingMoveSequence.Append(InnerPortal.transform.DOMove(GetEndPos_SpawnPhase(), 1f));
            _portalStartingMoveSequence.Join(OuterPortal.transform.DOMove(GetEndPos_SpawnPhase(), 1f));
        }

        private void UserEnteredPortal()
        {
            // Hit detection is disabled before the old sequence is killed. The killed sequence's
            // OnComplete never fires, so the next move must re-enable it.
            AllowPortalHitDetection(false);

            // In case the player skips the starting visuals
            InnerPortal.CompleteVisuals();
            OuterPortal.CompleteVisuals();
            // Killing the previous sequence first stops two tweens from fighting over the same
            // transforms.
            KillStartingSequence();
        }

        private void PortalDoneMoving()
        {
            AllowPortalHitDetection(true);
        }

        private void KillStartingSequence()
        {
            if(_portalStartingMoveSequence == null)
            {
                return;
            }

            _portalStartingMoveSequence.Kill();
        }

        private Vector3 GetStartPos_SpawnPhase()
        {
            return _pose.position;
        }

        private Vector3 GetMiddlePos()
        {
            return _pose.position - _pose.forward * 1.5f;
        }
        
        private Vector3 GetEndPos_SpawnPhase()
        {
            return _pose.position - _pose.forward * 3f;
        }
        
        private void AllowPortalHitDetection(bool value)
        {
            // The Portal is looked up lazily and cached. If none exists in the scene, enabling or
            // disabling hit detection silently does nothing.
            if(_portal == null)
            {
                _portal = Object.FindObjectOfType<Portal>();
            }

            if(_portal != null)
            {
                _portal.EnableHitDetection(value);
            }
        }
    }
}
