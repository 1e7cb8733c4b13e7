/*
 * Animator state behaviour that crossfades two layers from a bool parameter, easing one weight
 * toward 1 or 0 and giving the other layer the remainder.
 */
using UnityEngine;

namespace Evritro.Animators
{
    public class AnimatorSetLayerWeights : StateMachineBehaviour
    {
        [SerializeField] private string _boolParameterName;
        private int _boolHash;

        private float _weight;
        [SerializeField] private float _smoothing = 5f;
        [SerializeField] private int _layerA = 1, _layerB = 2;

        private void Awake()
        {
            _boolHash = Animator.StringToHash(_boolParameterName);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Frame-rate based easing; smoothing 5 at 0.02 second frames moves 10% of the
            // remaining gap each update.
            _weight = Mathf.Lerp(_weight, animator.GetBool(_boolHash) ? 1f : 0f, _smoothing * Time.deltaTime);
            animator.SetLayerWeight(_layerA, _weight);
            // The two weights always add up to 1, so layer B is full when layer A is empty.
            animator.SetLayerWeight(_layerB, 1f - _weight);
        }
    }
}
