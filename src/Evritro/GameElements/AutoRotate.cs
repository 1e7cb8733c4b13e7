/*
 * Spins the object each frame by _rotation degrees per second about its local axes.
 */
using Temple;
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements
{
    public class AutoRotate : MonoBehaviour
    {
        [SerializeField] private Vector3 _rotation;

        private void Update()
        {
            this.transform.Rotate(this._rotation * Time.deltaTime);
        }
    }
}
