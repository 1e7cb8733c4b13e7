using UnityEngine;

namespace Evritro.Sharing
{
    /// <summary>
    /// The screens' sharing object, instantiated once by the state machine. Its share button
    /// calls ShareUtils.Share, which sends the Android share intent.
    /// </summary>
    public class Sharing : MonoBehaviour
    {
        public void Init()
        {
            if (!GetComponent<ShareUtils>())
            {
                gameObject.AddComponent<ShareUtils>();
            }
        }
    }
}
