/*
 * Advances particle positions on the GPU by running its shader into one of three rotating render
 * textures during the camera's image pass. Init must run before the first OnRenderImage, and Start
 * must have created the material before PositionSource is set. Each render shifts the ring by one,
 * feeding back the two most recent results and overwriting the oldest slot.
 */
using UnityEngine;

public class PositionUpdater : MonoBehaviour
{
    [SerializeField] private Shader _shader;
    private Material _material;
    
    [SerializeField] private float _lifeTimeFrames = 100;
    [SerializeField, Range(0, 1)] private float _inertia = 0.97f;
    [Range(0, 0.1f)] [SerializeField] private float _maxSpeed = 0.05f;
    
    private RenderTexture[] _buffers;
    private int _bufferIndex = 0;
    [SerializeField] private bool _reset = true;

    private void Start() {
        _material = new Material(_shader);
    }

    public void Init(int dim, bool useFullFloat) {
        Debug.Log("PositionUpdater: dim: " + dim);
        // Three buffers rotate each frame so the shader can read the two previous states while
        // writing the third.
        // A second Init releases the buffers of the first.
        _buffers ??= new RenderTexture[3];
        for (int i = 0; i < _buffers.Length; i++) {
            Destroy(_buffers[i]);
            _buffers[i] = new RenderTexture(dim, dim, 0, useFullFloat ? RenderTextureFormat.ARGBFloat : RenderTextureFormat.ARGBHalf )
                { filterMode = FilterMode.Point, autoGenerateMips = false };
        }
    }

    private void OnDestroy() {
        Destroy(_material);
        if (_buffers != null) foreach (var buffer in _buffers) Destroy(buffer);
    }

    public RenderTexture PositionSource {
        set { _material.SetTexture("_PositionsSource", value); }
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest) {
        
        // After the increment, GetBuffer(0) is this frame's target, GetBuffer(2) last frame's
        // output and GetBuffer(1) the one before; e.g. _bufferIndex 5 writes buffer 2 and reads
        // buffers 1 and 0.
        _bufferIndex++;
        _material.SetTexture("_Positions0", GetBuffer(2));
        _material.SetTexture("_Positions1", GetBuffer(1));

        _material.SetFloat("_LifeTimeFrames", _lifeTimeFrames);
        _material.SetFloat("_Inertia", _inertia);
        _material.SetFloat("_MaxSpeed", _maxSpeed);
        _material.SetFloat("_Reset", _reset ? 1 : 0);
        // The reset flag reaches the shader for one frame only, then stays cleared.
        _reset = false;
        
        // Blits with no source texture; the material draws from its own bound textures into the
        // current write slot.
        Graphics.Blit(null, GetBuffer(0), _material);
    }

    public RenderTexture GetBuffer(int index) {
        return _buffers[(_bufferIndex + index) % 3];
    }
}
