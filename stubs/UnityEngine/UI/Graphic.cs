// Stand-in for Unity UI's Graphic, Image and RawImage: plain, they keep what is set on them;
// marking the vertices dirty calls the registered callbacks, as the canvas rebuild would.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        private UnityAction m_OnDirtyVertsCallback;

        public RectTransform rectTransform => transform as RectTransform;

        public Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// This method is empty here, while Unity queues a material rebuild and calls the
        /// dirty-material callbacks.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        public virtual void SetVerticesDirty()
        {
            if (isActiveAndEnabled) m_OnDirtyVertsCallback?.Invoke();
        }

        public void RegisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVertsCallback += action;
        public void UnregisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVertsCallback -= action;
    }

    public class Image : Graphic
    {
        /// <summary>
        /// Unlike Unity's Image, setting the sprite here marks nothing dirty.
        /// </summary>
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                if (m_UVRect == value) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }
    }
}
