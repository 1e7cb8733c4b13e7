/*
 * Spins a rigidbody wheel around its local x axis while the up or down arrow is held, and passes a
 * clamped value from its spin speed to a shader property for motion effects.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;
    private Rigidbody m_Rigidbody;

    private void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raises the angular speed cap so the wheel can spin up to 100 radians per second.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // VelocityChange ignores mass and adds the torque to angular velocity every frame the
            // key is held.
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f, 0.0f, 0.0f) * acceleration, ForceMode.VelocityChange);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f, 0.0f, 0.0f) * acceleration, ForceMode.VelocityChange);
        }
        // Scales the spin into a shader value; an x spin of -30 gives 0.3, which the clamp cuts to
        // 0.25.
        float x = -m_Rigidbody.angularVelocity.x / 100f;
        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(x, -0.25f, 0.25f));
        }
    }

    private static class Uniforms
    {
        /// <summary>
        /// Property ID looked up once so each frame sets the float without a string lookup.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
