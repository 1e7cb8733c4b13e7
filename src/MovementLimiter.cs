using UnityEngine;

public class MovementLimiter : MonoBehaviour
{
    public Transform m_MoveTransform;
    private Quaternion oRotation;
    private Vector3 oPosition;


    void Start()
    {
        oRotation = m_MoveTransform.rotation;
        oPosition = m_MoveTransform.position;
    }


    // Update is called once per frame
    void Update()
    {
        // Apply rotation lock and position lock by reapplying original values
        m_MoveTransform.rotation = oRotation;
        // Only Y keeps its current value, so vertical motion survives while X, Z and rotation snap
        // back.
        m_MoveTransform.position = new Vector3(oPosition.x, m_MoveTransform.position.y, oPosition.z);
    }
}
