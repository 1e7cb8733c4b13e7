/*
 * Marks an object that dims the torch when in view: it registers with TorchlightDimmers while
 * enabled, is removed on disable, and draws an editor icon.
 */
using UnityEngine;

namespace Evritro.GameElements
{
  public class TorchlightDimmer : MonoBehaviour
  {
    /// <summary>
    /// If no registry exists at this moment, the dimmer stays unregistered until it is re-enabled.
    /// </summary>
    private void OnEnable() {
            if (TorchlightDimmers.Instance != null)
                TorchlightDimmers.Instance.AddDimmer(this);
        }

    private void OnDisable() {
            if (TorchlightDimmers.Instance != null)
                TorchlightDimmers.Instance.RemoveDimmer(this);
        }

    private void OnDrawGizmos() {
            Gizmos.DrawIcon(this.transform.position, "TorchlightDimmer Icon.png");
        }
  }
}
