/*
 * Crops a RawImage's texture through uvRect so it fills the rect at its own aspect ratio, centred.
 * The crop is recomputed whenever the image's vertices are marked dirty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Temple.UI
{
    [RequireComponent(typeof(RawImage))]
    public class RawImageClipper : MonoBehaviour
    {
        private RawImage _image;

        private void Awake()
        {
            _image = GetComponent<RawImage>();
            if (_image)
                _image.RegisterDirtyVerticesCallback(OnDirtyVertices);
        }

        private void OnDestroy()
        {
            if (_image)
                _image.UnregisterDirtyVerticesCallback(OnDirtyVertices);
        }

        private void OnDirtyVertices()
        {
            ClipImage(_image);
        }

        public static void ClipImage(RawImage image)
        {
            Texture texture = image.texture;
            if (!texture) return;

            Rect screenRect = ((RectTransform)image.transform).rect;
            float screenRatio = screenRect.width / screenRect.height;
            float textureRatio = texture.width / (float)texture.height;

            if (Mathf.Approximately(screenRatio, textureRatio))
            {
                image.uvRect = new Rect(0f, 0f, 1f, 1f);
            }
            else if (screenRatio < textureRatio)
            {
                // For example, a 100x100 rect with a 200x100 texture gives n = 0.5 and uvRect
                // (0.25, 0, 0.5, 1), the middle half horizontally.
                float n = screenRatio / textureRatio;
                image.uvRect = new Rect(0.5f - n * 0.5f, 0f, n, 1f);
            }
            else
            {
                // When the rect is wider than the texture, the crop is vertical instead; rect
                // ratio 2 with texture ratio 1 gives uvRect (0, 0.25, 1, 0.5).
                float n = textureRatio / screenRatio;
                image.uvRect = new Rect(0.0f, 0.5f - n * 0.5f, 1f, n);
            }
        }
    }
}
