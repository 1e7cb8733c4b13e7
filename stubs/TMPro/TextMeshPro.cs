// Stand-in for TextMesh Pro's UI text (TMPro): a Graphic that keeps its text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
