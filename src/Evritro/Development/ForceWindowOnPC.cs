/*
 * Stores inspector width and height values, defaulting to 432 by 768; nothing here reads them.
 */
using UnityEngine;

namespace Evritro.Development
{
    public class ForceWindowOnPC : MonoBehaviour
    {
        [SerializeField]
        private int _width = 432;
        [SerializeField]
        private int _height = 768;

    }
}
