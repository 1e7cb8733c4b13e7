using UnityEngine;

namespace Evritro.VisualEffects
{
    /// <summary>
    /// Scrolls the main texture of the given renderer's material each frame; it waits while no
    /// renderer is given.
    /// </summary>
    public class ScrollTexture : MonoBehaviour
    {
        [SerializeField] [Tooltip("Texture offset per second")]
        private Vector2 _scrollSpeed = new Vector2(0.1f, 0f);

        public Renderer Renderer { get; set; }

        private void Update()
        {
            if (!Renderer)
            {
                return;
            }

            Renderer.material.mainTextureOffset += _scrollSpeed * Time.deltaTime;
        }
    }
}
