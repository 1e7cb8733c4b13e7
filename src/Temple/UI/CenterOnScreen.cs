/*
 * Optionally deactivates its object on Awake and, on each enable, zeroes its local or anchored
 * position through Helpers.SetLocalPositionZero.
 */
using Temple.Tools;
using UnityEngine;

namespace Temple.UI
{
    public class CenterOnScreen : MonoBehaviour
    {
        [SerializeField] private bool _disableAtAwake = false;
        [SerializeField] private bool _centerOnScreen = true;

        private void Awake()
        {
            if (_disableAtAwake)
                gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            if (_centerOnScreen)
                Helpers.SetLocalPositionZero(transform);
        }
    }
}
