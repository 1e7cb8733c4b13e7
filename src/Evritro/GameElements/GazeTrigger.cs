/*
 * Keeps a set of the colliders tagged Gaze that are inside this object's collider, so GazedAt
 * reports whether any is present. Mouse clicks on the object are forwarded as the OnClicked event.
 * Activate and Deactivate switch the collider and empty the set, so no entry from before the
 * switch stays counted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evritro.GameElements
{
    [RequireComponent(typeof(Collider))]
    public class GazeTrigger : MonoBehaviour
    {
        public delegate void ClickAction();

        public event ClickAction OnClicked;


        [SerializeField] private Collider _collider;

        private List<Collider> _gazeList;

        public bool GazedAt => _gazeList != null && _gazeList.Count > 0;

        public bool IsActive => _collider.enabled;

        private void Awake()
        {
            // If the inspector field is unassigned, this falls back to the collider that
            // RequireComponent guarantees on this object.
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }

            _gazeList = new List<Collider>();
        }

        public void Activate()
        {
            if (_gazeList != null)
            {
                _gazeList.Clear();
            }

            _collider.enabled = true;
        }

        public void Deactivate()
        {
            _collider.enabled = false;
            if (_gazeList != null)
            {
                _gazeList.Clear();
            }
        }

        public void OnMouseDown()
        {
            if (OnClicked != null)
            {
                OnClicked();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Gaze"))
            {
                // The Contains check stops repeated enter events from adding the same collider
                // twice.
                if (!_gazeList.Contains(other))
                    _gazeList.Add(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Gaze") && _gazeList.Contains(other))
            {
                _gazeList.Remove(other);
            }
        }
    }
}
