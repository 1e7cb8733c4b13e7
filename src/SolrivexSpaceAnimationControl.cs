using UnityEngine;

/// <summary>
/// Starts Solrivex's animation in space once the reveal's particles have gathered.
/// </summary>
public class SolrivexSpaceAnimationControl : MonoBehaviour
{
    private static readonly int AnimateTrigger = Animator.StringToHash("tAnimate");

    [SerializeField] private Animator _animator;

    public void Animate()
    {
        _animator.SetTrigger(AnimateTrigger);
    }
}
