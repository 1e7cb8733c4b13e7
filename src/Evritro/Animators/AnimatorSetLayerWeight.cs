/*
 * Animator state behaviour that eases one layer's weight toward _weightMax while a bool parameter
 * is true and toward zero while it is false, each update of the state.
 */
using UnityEngine;

namespace Evritro.Animators
{
    public class AnimatorSetLayerWeight : StateMachineBehaviour
    {
        [SerializeField] private string _boolParameterName;
        private int _boolHash;

        private float _weight;
        [SerializeField] private float _smoothing = 5f;
        [SerializeField] private int _layer = 1;
        [SerializeField] [Range(0.1f, 1f)] private float _weightMax = 1f;

        private void Awake()
        {
            _boolHash = Animator.StringToHash(_boolParameterName);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // With smoothing 5 and a 0.02 second frame, t is 0.1, so the weight goes 0, 0.1, 0.19
            // toward the target; Lerp caps t at 1.
            _weight = Mathf.Lerp(_weight, animator.GetBool(_boolHash) ? _weightMax : 0f, _smoothing * Time.deltaTime);
            animator.SetLayerWeight(_layer, _weight);
        }
    }
}
