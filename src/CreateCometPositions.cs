/*
 * In edit mode as well as play mode, Start builds one random point inside the unit sphere for each
 * triangle of InputMesh. The triangles array holds three indices per triangle, so 12 indices give
 * 4 points.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CreateCometPositions : MonoBehaviour
{
    [SerializeField]
    private Mesh InputMesh;
    int positionCount;
    List<Vector3> positions;
    // Start is called before the first frame update
    void Start()
    {
        positions = new List<Vector3>();
        positionCount = InputMesh.triangles.Length;
        
        for(int i=0; i < positionCount; i+=3)
        {
            positions.Add(Random.insideUnitSphere);
          
        }
      

    }

  
   
}
