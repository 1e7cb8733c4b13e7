/*
 * Shows the end screen's canvas group on entering and hides it on leaving, both at once with no
 * fade. The update hooks only pass through to the base state.
 */
using UnityEngine;

namespace Evritro.UI.States
{
    public class EndState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1f;
        }

        public override void ExitState(UIStateMachine context)
        {
            _rootCanvas.interactable = false;
            _rootCanvas.alpha = 0f;
            _rootCanvas.gameObject.SetActive(false);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }
    }
}
