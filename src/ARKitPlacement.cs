/*
 * Holds one Inspector-assignable Transform reference and has no behaviour of its own.
 */
using UnityEngine;

public class ARKitPlacement : MonoBehaviour
{
    public Transform m_HitTransform;
}
