// Stand-in for the Colorful image effect Glitch (Colorful): plain, a camera component that keeps
// its mode, settings and material; no image is rendered.
using System;
using UnityEngine;

namespace Colorful
{
    public class Glitch : MonoBehaviour
    {
        public enum GlitchingMode { Interferences, Tearing, Complete }

        [Serializable]
        public class InterferenceSettings
        {
            public float Speed, Density, MaxDisplacement;
        }

        [Serializable]
        public class TearingSettings
        {
            public float Speed, Intensity, MaxDisplacement;
            public bool YuvColorBleeding;
        }

        public GlitchingMode Mode;
        public InterferenceSettings SettingsInterferences = new InterferenceSettings();
        public TearingSettings SettingsTearing = new TearingSettings();

        [NonSerialized] private Material m_Material;

        /// <summary>The effect's material, made from its shader on first use.</summary>
        public Material Material
        {
            get
            {
                if (m_Material == null) m_Material = new Material(Shader.Find("Hidden/Colorful/Glitch"));
                return m_Material;
            }
        }
    }
}
