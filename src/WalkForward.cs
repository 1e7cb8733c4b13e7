/*
 * Moves the object along its forward axis at _speed units per second, once it is activated or
 * flagged to start active.
 */
using Temple.Tools;
using UnityEngine;

public class WalkForward : MonoBehaviour {

    [SerializeField]
    private string _setAnimTrigger;
    [SerializeField]
    private bool _activeAtStart;
    [SerializeField]
    private float _speed;

    private bool _active;
    public void Activate() {
        // Nothing here resets the flag, so activation is permanent.
        _active = true;
    }
    
    void OnEnable() {
        // The trigger fires on every enable, not only the first.
        if (!_setAnimTrigger.IsNullOrEmpty()) {
            this.GetComponent<Animator>().SetTrigger(_setAnimTrigger);
        }
    }
    void Update() {
        if (_active || _activeAtStart) {
            transform.position += transform.forward * Time.deltaTime * _speed;
        }
    }


}
