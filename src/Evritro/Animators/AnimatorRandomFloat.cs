/*
 * Animator state behaviour that writes a random float parameter on each state entry, optionally
 * rounded, and can remove itself after the first entry.
 */
using UnityEngine;

namespace Evritro.Animators
{
    public class AnimatorRandomFloat : StateMachineBehaviour
    {
        [SerializeField] private bool _onlyOnce;
        [SerializeField] private string _floatName = "fRandom";
        private int _floatHash;
        [SerializeField] private Vector2 _floatRange = new Vector2(0f, 1f);

        [SerializeField] private bool _roundToInt;

        private void Awake()
        {
            // The parameter hash is computed once, so renaming _floatName at runtime has no
            // effect.
            _floatHash = Animator.StringToHash(_floatName);
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            var newVal = Random.Range(_floatRange.x, _floatRange.y);

            if (_roundToInt)
            {
                // Rounding gives whole values stored as a float, for example 1.6 becomes 2.
                newVal = Mathf.RoundToInt(newVal);
            }

            animator.SetFloat(_floatHash, newVal);

            if (_onlyOnce)
            {
                // Destroys this behaviour after the first entry, so the parameter keeps that first
                // value.
                Destroy(this);
            }
        }
    }
}
