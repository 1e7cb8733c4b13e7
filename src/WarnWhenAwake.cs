/*
 * Logs the object's name on Awake, with this component as the log's context.
 */
using UnityEngine;

public class WarnWhenAwake : MonoBehaviour
{
    void Awake()
    {
        Debug.Log($"AWAKE: {this.name}",this);
    }
}
