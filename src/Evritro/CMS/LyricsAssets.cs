/*
 * Holds five lyrics GameObjects assigned in the inspector. GetLyrics returns one of them for a
 * LyricsId, and IsValid checks that all five are set.
 */
using UnityEngine;

namespace Evritro.CMS
{
    [CreateAssetMenu(menuName = "Evritro AR/CMS LyricsAssets")]
    public class LyricsAssets : ScriptableObject
    {
        [SerializeField]
        [Header("Lyrics Assets")]
        private GameObject _lyrics1;
        [SerializeField]
        private GameObject _lyrics2;
        [SerializeField]
        private GameObject _lyrics3;
        [SerializeField]
        private GameObject _lyrics4;
        [SerializeField]
        private GameObject _lyrics5;

        public bool IsValid()
        {
            // False if any of the five slots is unassigned or destroyed.
            return _lyrics1 && _lyrics2 && _lyrics3 && _lyrics4 && _lyrics5;
        }
        
        public GameObject GetLyrics(AssetBundleLyrics.LyricsId id)
        {
            GameObject result = null;
            switch (id)
            {
                case AssetBundleLyrics.LyricsId.Lyrics1:
                    result = _lyrics1;
                    break;
                case AssetBundleLyrics.LyricsId.Lyrics2:
                    result = _lyrics2;
                    break;
                case AssetBundleLyrics.LyricsId.Lyrics3:
                    result = _lyrics3;
                    break;
                case AssetBundleLyrics.LyricsId.Lyrics4:
                    result = _lyrics4;
                    break;
                case AssetBundleLyrics.LyricsId.Lyrics5:
                    result = _lyrics5;
                    break;
                // None deliberately returns null without logging, while an id with no case here
                // logs an error before returning null.
                case AssetBundleLyrics.LyricsId.None:
                    return null;
                default:
                    Debug.LogError($"Layer {id} not defined in {nameof(LyricsAssets)}");
                    break;
            }

            return result;
        }
    }
}
