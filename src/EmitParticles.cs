/*
 * Emits a burst of 500 particles from the assigned system on each frame the space key is pressed.
 */
using UnityEngine;

public class EmitParticles : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem ps;
    private ParticleSystem.MainModule psMainModule;


    private void Awake()
    {
    }


    void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ps.Emit(500);
        }
    }
}
