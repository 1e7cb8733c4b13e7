/*
 * Base class for UI screens driven by UIStateMachine. Init runs at startup, ExitState and
 * EnterState run around each transition, and DoUpdate and DoLateUpdate run each frame only while
 * the state is current.
 */
using UnityEngine;

namespace Evritro.UI
{
    public class UIState : MonoBehaviour
    {
        public virtual void Init(UIStateMachine context)
        {
        }

        public virtual void EnterState(UIStateMachine context)
        {
            Debug.Log($"UI: Entering state: {this}");
        }

        public virtual void ExitState(UIStateMachine context)
        {
            Debug.Log($"UI: Leaving state: {this}");
        }

        public virtual void DoUpdate(UIStateMachine context)
        {
        }

        public virtual void DoLateUpdate(UIStateMachine context)
        {
        }

        public bool IsCurrentState()
        {
            return UIStateMachine.Instance.IsCurrentState(this);
        }
    }
}
