/*
 * Feeds the skinned renderer's material with InputTransform's world-to-local matrix as
 * _LocalMatrix, set in Start and refreshed every Update, and sets that material's render queue
 * once in Start.
 */
using UnityEngine;

public class GetLocalMatrix : MonoBehaviour
{
    [SerializeField]
    private SkinnedMeshRenderer InputSMeshRenderer;

    [SerializeField]
    private Transform InputTransform;
    private Material _inputSMaterial;

    [SerializeField]
    private int _renderQueue = 3000;

    private void Start()
    {
        _inputSMaterial = InputSMeshRenderer.material;
        _inputSMaterial.SetMatrix("_LocalMatrix", InputTransform.worldToLocalMatrix);
        _inputSMaterial.renderQueue = _renderQueue;
    }

    private void Update()
    {
        _inputSMaterial.SetMatrix("_LocalMatrix", InputTransform.worldToLocalMatrix);
    }
}
