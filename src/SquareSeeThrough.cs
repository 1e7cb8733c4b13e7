using UnityEngine;
using System.Collections.Generic;

public class SquareSeeThrough : MonoBehaviour
{
    [SerializeField]
    private bool IsLeft = true;

    private List<Material> objectMaterials = new List<Material>();

    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
    }
}
