/*
 * Writes a light position into the material's _LightPos vector at start and every frame, in edit
 * mode as well. When no light transform is set, it uses this object's position.
 */
using UnityEngine;

namespace Evritro.GameElements.Solrivex
{
    [ExecuteInEditMode]
    public class SolrivexEffect : MonoBehaviour
    {
        [SerializeField] private Material _solrivexMaterial;
        [SerializeField] private Transform _solrivexLightPos;

        private void Start() => UpdateLightPosition();

        private void Update() => UpdateLightPosition();

        private void UpdateLightPosition()
        {
            _solrivexMaterial.SetVector("_LightPos",
                _solrivexLightPos ? _solrivexLightPos.position : transform.position);
        }
    }
}
