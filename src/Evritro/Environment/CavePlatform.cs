/*
 * Registers with the AR scene setup and starts hidden; the cave environment shows it when the
 * portal is placed, and Disappear hides it again.
 */
using UnityEngine;
using Evritro.AR;

namespace Evritro.Environment
{
    public class CavePlatform : MonoBehaviour
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;

        void Start()
        {
            _arSceneSetup.RegisterCavePlatform(this);
            
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Disappear()
        {
            gameObject.SetActive(false);
        }
    }
}
