/*
 * An empty component with no fields or behaviour; attaching it does nothing by itself.
 */
using UnityEngine;

namespace Evritro.Development
{
    public class PlayMainScene : MonoBehaviour
    {
        
    }
}
