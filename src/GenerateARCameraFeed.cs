/*
 * Keeps an offscreen copy of the main camera's view, including the ARCore camera background when
 * the main camera draws one, and exposes it as a texture. Nothing is built until Update finds a
 * main camera. That first pass creates the render texture and a hidden, disabled render camera.
 * Every later frame copies the main camera's projection settings onto it and renders it by hand
 * into the texture. GetCameraFeed returns null until that first pass succeeds.
 */
using GoogleARCore;
using UnityEngine;


public class GenerateARCameraFeed : MonoBehaviour
{
    private Camera _renderCam;
    private Skybox _camSkybox;

    [SerializeField]
    private float renderQuality = 1.0f;

    private RenderTexture _texture;
    private Camera _mainCamera;

    public GenerateARCameraFeed()
    {
    }

    private void Update()
    {
        if (!this._texture)
        {
            _mainCamera = Camera.main;
            if (_mainCamera == null)
            {
                // With no camera tagged MainCamera, setup is retried on the next frame.
                return;
            }



            //  generate the render target texture if it doesnt exist
            Vector2 resolution = new Vector2(_mainCamera.pixelWidth, _mainCamera.pixelHeight);
            // The size follows the main camera scaled by renderQuality. For example, a 1080×1920
            // view at 0.5 gives a 540×960 target with a 16-bit depth buffer.
            this._texture = new RenderTexture((int)(resolution.x * this.renderQuality), (int)(resolution.y * this.renderQuality), 16);
            this._texture.filterMode = FilterMode.Bilinear;

            //  create a render cam
            this._renderCam = new GameObject(base.gameObject.name + " render camera",
                                             new System.Type[] { typeof(Camera), typeof(Skybox) }
                                             ).GetComponent<Camera>();
            // Runs only after _mainCamera is set, because it reads the main camera's background
            // renderer.
            SetupRenderCameraForAR();

            this._renderCam.name = "AR feed render camera";
            this._renderCam.tag = "Untagged";

            //  setup skybox component for the render camera
            if (this._renderCam.GetComponent<Skybox>())
            {
                this._camSkybox = this._renderCam.GetComponent<Skybox>();
            }
            else
            {
                this._renderCam.gameObject.AddComponent<Skybox>();
                this._camSkybox = this._renderCam.GetComponent<Skybox>();
            }

            //  remove all existing camera components
            this._renderCam.GetComponent<Camera>().ClearCameraComponents();

            this._renderCam.hideFlags = HideFlags.HideInHierarchy;

            //  disable camera component of the render cam
            this._renderCam.enabled = false;
        }

        //  ensure that the camera settings are in sync with the AR proj cam
        this._renderCam.cullingMask = 33;
        this._renderCam.farClipPlane = _mainCamera.farClipPlane;
        this._renderCam.nearClipPlane = _mainCamera.nearClipPlane;
        this._renderCam.orthographic = _mainCamera.orthographic;
        this._renderCam.fieldOfView = _mainCamera.fieldOfView;
        this._renderCam.aspect = _mainCamera.aspect;
        this._renderCam.orthographicSize = _mainCamera.orthographicSize;
        this._renderCam.targetTexture = this._texture;
        // The camera is disabled so Unity does not draw it on its own, which makes this call its
        // only render each frame.
        this._renderCam.Render();
    }

    /// <summary>
    /// The same texture object is returned every frame while Update refreshes its contents.
    /// </summary>
    public Texture GetCameraFeed()
    {
        return this._texture;
    }

    private void OnDestroy()
    {
        // The feed texture and the hidden render camera are this component's own, so they go with it.
        Destroy(this._texture);
        // The render camera exists only if Update got past the main camera check.
        if (this._renderCam)
        {
            Destroy(this._renderCam.gameObject);
        }
    }

    private void SetupRenderCameraForAR()
    {
        if (_mainCamera.GetComponent<ARCoreBackgroundRenderer>())
        {
            this._renderCam.clearFlags = CameraClearFlags.SolidColor;
            ARCoreBackgroundRenderer _arCoreBackgroundRenderer =
                this._renderCam.gameObject.AddComponent<ARCoreBackgroundRenderer>();
            _arCoreBackgroundRenderer.BackgroundMaterial =
                _mainCamera.GetComponent<ARCoreBackgroundRenderer>().BackgroundMaterial;
            // Toggling the component reruns its disable and enable callbacks, now with the copied
            // BackgroundMaterial in place.
            _arCoreBackgroundRenderer.enabled = false;
            _arCoreBackgroundRenderer.enabled = true;
        }
    }
}
