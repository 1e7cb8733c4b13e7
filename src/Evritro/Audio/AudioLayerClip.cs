/*
 * A serializable record pairing an audio layer with its clip, the glyph setups it unlocks and a
 * load flag.
 */
using System;
using System.Collections.Generic;
using Evritro.GameElements.Glyphs;
using UnityEngine;

namespace Evritro.Audio
{
    [Serializable]
    public class AudioLayerClip
    {
        public AudioLayer Layer;
        public AudioClip Clip;
        public List<GlyphSetup> UnlockGlyphLayers;
        public bool LoadFromAsset = true;
    }
}
