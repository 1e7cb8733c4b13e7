/*
 * When a glyph-unlock event names the GlyphSetup assigned here, turns on a hidden object after a
 * delay. It then fades the figure's skinned-mesh material in by driving its _TransitionPhase
 * shader value from 0 to 1 over five seconds. Unlock events for any other glyph are ignored.
 */
using DG.Tweening;
using Evritro.GameEvents;
using Evritro.GameElements.Glyphs;
using Temple.System;
using UnityEngine;

namespace Evritro.GameElements
{
    public class FigureActivateOnGlyphUnlock : MonoBehaviour
    {
        [Header("Event")] 
        [SerializeField] private GameEventGlyphSetup _onUnlock;
        
        [SerializeField] private GlyphSetup _glyph;

        [Header("Activate")] 
        [SerializeField] private GameObject _activateObject;

        [SerializeField] private float _activationDelay;

        private Material _figureMaterial;
        
        private void Awake()
        {
            // Reading .material gives this renderer its own material copy, so the fade changes
            // only this figure.
            _figureMaterial = GetComponentInChildren<SkinnedMeshRenderer>().material;

            // Stays hidden from startup until the matching unlock.
            _activateObject.SetActive(false);
            _onUnlock.AddAction(this, OnCavePaintingUnlocked, false);
        }

        private void OnDestroy()
        {
            _onUnlock.RemoveAction(this, OnCavePaintingUnlocked);
            // The material instance made in Awake goes with this component, after its fade.
            _figureMaterial.DOKill();
            Destroy(_figureMaterial);
        }

        private void OnCavePaintingUnlocked(Object sender, GlyphSetup cavePainting)
        {
            if(cavePainting != _glyph)
            {
                return;
            }

            AsyncRunner.Delay(ActivateObject, _activationDelay);
        }

        private void ActivateObject()
        {
            _activateObject.SetActive(true);
            // Resets to 0 first so the fade always starts from fully untransitioned.
            _figureMaterial.SetFloat("_TransitionPhase", 0);
            _figureMaterial.DOFloat(1, "_TransitionPhase", 5);
        }
    }
}
