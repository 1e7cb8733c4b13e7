/*
 * Each frame, writes this object's world position into its shared material with distance fading
 * switched on.
 */
using UnityEngine;

public class SquareBoxDistance : MonoBehaviour
{
    private Material squareLaserMaterial;

    // Use this for initialization
    private void Start()
    {
        // Because the material is shared, the keyword and position also change for every renderer
        // that uses it.
        this.squareLaserMaterial = base.GetComponent<MeshRenderer>().sharedMaterial;
        if (!this.squareLaserMaterial)
            Debug.LogError("Failed to get square laser material from square boxes!");

        this.squareLaserMaterial.EnableKeyword("DISTANCE_FADE");
    }

    private void Update()
    {
        this.squareLaserMaterial.SetVector("_StartPosition", base.transform.position);
    }
}
