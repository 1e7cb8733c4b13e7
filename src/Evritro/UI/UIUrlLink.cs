/*
 * Opens the address stored in the serialized _utl field with Application.OpenURL when this UI
 * object is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evritro.UI
{
    public class UIUrlLink : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private string _utl = null;

        public void OnPointerClick(PointerEventData eventData)
        {
            Application.OpenURL(_utl);
        }
    }
}
