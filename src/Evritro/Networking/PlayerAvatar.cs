/*
 * Tints a player avatar by player index. Initialize clamps the index to 0–3 and copies the
 * matching HDR color from _playerColors into both the material color and its emission color;
 * nothing happens when _changeColor is off.
 */
using UnityEngine;

namespace Evritro.Networking
{
    public class PlayerAvatar : MonoBehaviour
    {
        private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

        [SerializeField] private bool _changeColor;

        [SerializeField] private MeshRenderer _meshRenderer;

        [SerializeField, ColorUsage(false, true)]
        private Color[] _playerColors;

        [SerializeField, Header("Debug")] private int _id;

        public void Initialize(int id)
        {
            if (!_changeColor)
            {
                return;
            }

            // Any index above 3 maps to 3, for example 7 becomes 3, so _playerColors needs at
            // least four entries. Reading material gives this renderer its own material instance,
            // so other avatars keep their colors.
            id = Mathf.Clamp(id, 0, 3);

            switch (id)
            {
                case 0:
                {
                    _meshRenderer.material.color = _playerColors[id];
                    _meshRenderer.material.SetColor(EmissionColorId, _playerColors[id]);
                    break;
                }
                case 1:
                {
                    _meshRenderer.material.color = _playerColors[id];
                    _meshRenderer.material.SetColor(EmissionColorId, _playerColors[id]);
                    break;
                }
                case 2:
                {
                    _meshRenderer.material.color = _playerColors[id];
                    _meshRenderer.material.SetColor(EmissionColorId, _playerColors[id]);
                    break;
                }
                case 3:
                {
                    _meshRenderer.material.color = _playerColors[id];
                    _meshRenderer.material.SetColor(EmissionColorId, _playerColors[id]);
                    break;
                }
            }
        }
    }
}
