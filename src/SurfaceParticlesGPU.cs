/*
 * Wires the particle pipeline together at startup and on every frame. Start picks full or half
 * float textures, gives the skinned mesh a material built from the positions shader, points the
 * camera at a _dim×_dim positions texture and renders it once. It then initializes the updater and
 * builds the renderer's particle mesh from that first render. The order matters:
 * PointsRenderer.Init reads the texture back, so the camera must render before it. Each frame, the
 * root joint matrix goes to the mesh material and the updater's current and previous outputs are
 * handed to the renderer.
 */
using UnityEngine;

public class SurfaceParticlesGPU : MonoBehaviour
{
    [SerializeField] private SkinnedMeshRenderer _mesh;
    [SerializeField] private Transform _rootJoint;
    [SerializeField] private Shader _drawPositionsShader;
    [SerializeField] private Camera _camera;
    [SerializeField] private Material _blitMaterial;

    [SerializeField] private PositionUpdater _positionsUpdater;
    [SerializeField] private PointsRenderer _pointsRenderer;
    
    [SerializeField, Range(1, 128)] private int _dim = 128;
    private RenderTexture _positionsBuffer;
    private Material _drawPositionsMaterial;

    void Start() {
        
        bool useFullFloat = true;
        // Falls back to half floats when full floats are unsupported; if neither is supported, it
        // only logs an error and continues with half.
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBFloat)) {
            useFullFloat = false;
            if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf)) {
                Debug.LogError("float textures are not supported on this device: SurfaceParticlesGPU will not run propertly ");
            }
        }
        Debug.Log("useFullFloat: " + useFullFloat);
        
        _mesh.sharedMaterial = _drawPositionsMaterial = new Material(_drawPositionsShader);
        _positionsBuffer = new RenderTexture(_dim, _dim, 0, useFullFloat ? RenderTextureFormat.ARGBFloat : RenderTextureFormat.ARGBHalf ) { filterMode = FilterMode.Point, autoGenerateMips = false};
        _camera.gameObject.SetActive(true);
        _camera.targetTexture = _positionsBuffer;
        _blitMaterial.SetTexture("_MainTex", _positionsBuffer);
        _positionsUpdater.Init(_dim, useFullFloat);
        _camera.Render();
        
        _pointsRenderer.Init(_dim, _positionsBuffer);
        
    }

    private void Update() {
        _mesh.sharedMaterial.SetMatrix("_RootMatrix", _rootJoint.localToWorldMatrix);
        _positionsUpdater.PositionSource = _positionsBuffer;
        _pointsRenderer.PositionSource = _positionsUpdater.GetBuffer(0);
        _pointsRenderer.PositionSourceOld = _positionsUpdater.GetBuffer(2);
    }

    private void OnDestroy() {
        Destroy(_positionsBuffer);
        Destroy(_drawPositionsMaterial);
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest) {
        
        
    }
}
