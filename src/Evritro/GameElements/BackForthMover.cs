/*
 * Moves the object in a linear back-and-forth loop between two marker transforms, started by a
 * float game event or by the context menu. Each start kills the previous sequence and builds a new
 * one. The new sequence goes to _to, turns to face _from, returns, and then turns to face _to.
 */
using DG.Tweening;
using Temple;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    public class BackForthMover : MonoBehaviour
    {
        [SerializeField]
        private Transform _from;

        [SerializeField]
        private Transform _to;

        [SerializeField]
        private float _duration;

        /// <summary>
        /// In DOTween, -1 loops forever; a positive value repeats the whole out-and-back trip that
        /// many times.
        /// </summary>
        [SerializeField]
        private int _loopCount = -1;

        [SerializeField]
        private GameEventFloat _startTrigger;

        private Sequence _moveSeq;

        private void Start ()
        {
            _startTrigger.AddAction (this, StartSequence);
        }

        private void StartSequence(UnityEngine.Object o, float f)
        {
            _moveSeq.Kill ();
            _moveSeq = DOTween.Sequence();

            _moveSeq.Append(transform.DOLocalMove(_to.localPosition, _duration)
                .SetEase (Ease.Linear))
                .AppendCallback (() => transform.LookAt (_from, Vector3.up))
                .Append(transform.DOLocalMove(_from.localPosition, _duration)
                    .SetEase (Ease.Linear))
                .AppendCallback (() => transform.LookAt (_to, Vector3.up))
                
                .SetLoops (_loopCount);
            
        }

        [ContextMenu("Start")]
        public void StartAnimals ()
        {
            StartSequence(this, 0);
        }

        private void OnDestroy ()
        {
            _startTrigger.RemoveAction (this, StartSequence);
        }
    }
}
