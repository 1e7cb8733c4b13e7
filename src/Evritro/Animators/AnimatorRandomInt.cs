/*
 * Animator state behaviour that sets an integer parameter to a random value from 0 to _intMax
 * inclusive on each state entry, optionally avoiding the same value twice in a row.
 */
using UnityEngine;

namespace Evritro.Animators
{
    public class AnimatorRandomInt : StateMachineBehaviour
    {
        private int _intHash;
        [SerializeField] private string _intName = "iRandom";
        [Header("Inclusive!")] [SerializeField] private int _intMax;
        [SerializeField] private bool _dontRepeatLast = true;
        private int _prevRandom;

        private void Awake()
        {
            _intHash = Animator.StringToHash(_intName);
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Integer Random.Range excludes its upper bound, hence the +1; with _intMax 3 the
            // values are 0 to 3.
            var random = Random.Range(0, _intMax + 1);
            
            // Rerolls only when at least three values exist; with 0 and 1 a repeat is allowed.
            // _prevRandom starts at 0, so the first pick also avoids 0.
            if (_dontRepeatLast && _intMax > 1 && random == _prevRandom)
            {
                while (random == _prevRandom)
                {
                    random = Random.Range(0, _intMax + 1);
                }
            }

            _prevRandom = random;
            animator.SetInteger(_intHash, random);
        }
    }
}
