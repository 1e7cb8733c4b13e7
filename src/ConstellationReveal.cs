using DG.Tweening;
using UnityEngine;

/// <summary>
/// The constellation's stars and lines, the children of this root.
/// </summary>
public class ConstellationReveal : MonoBehaviour
{
    [SerializeField] private float _collapseDuration = 1f;

    /// <summary>
    /// Draws every star and line back into the root, shrinking them to nothing.
    /// </summary>
    public void CollapseToRoot()
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            child.DOLocalMove(Vector3.zero, _collapseDuration);
            child.DOScale(0f, _collapseDuration);
        }
    }
}
