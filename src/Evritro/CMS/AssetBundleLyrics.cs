/*
 * Provides the lyrics AssetBundle's name and version-file name, and loads its LyricsAssets through
 * a chain of fallbacks. The first choice is the named asset in the given bundle. A missing bundle
 * or asset leads to a default resource, and a missing resource leads to a new empty instance. The
 * result is stored in LyricsAssets before onFinished is called.
 */
using System;
using UnityEngine;

namespace Evritro.CMS
{
    [Serializable]
    public class AssetBundleLyrics
    {
        /// <summary>
        /// None is 0 and the five entries after it take the values 1 through 5 in order.
        /// </summary>
        public enum LyricsId
        {
            None = 0,
            Lyrics1,
            Lyrics2,
            Lyrics3,
            Lyrics4,
            Lyrics5,
        }

        public string BundleName
        {
            get
            {
                return _bundleName;
            }
        }

        public string VersionFileName
        {
            get
            {
                return _versionFileName;
            }
        }

        public LyricsAssets LyricsAssets { get; private set; }

        [SerializeField]
        private string _bundleName = "lyricsbundle";
        [SerializeField]
        private string _versionFileName = "LyricsVersion.txt";
        [SerializeField]
        private string _assetsName = "LyricsAssets";
        [SerializeField]
        private string _defaultAssetResourceName = "DefaultLyricsAssets";

        public void LoadAssetsAsync(AssetBundle bundle, Action<LyricsAssets> onFinished)
        {
            // A null bundle, such as one from a disabled or failed download, goes straight to the
            // resource fallback.
            if (bundle == null)
            {
                LoadFromResources(onFinished);
            }
            else
            {
                LoadFromAssetBundle(bundle, onFinished);
            }
        }

        private void LoadFromAssetBundle(AssetBundle bundle, Action<LyricsAssets> onFinished)
        {
            AssetBundleManager.LoadFromAssetBundleAsync<LyricsAssets>(bundle, _assetsName, delegate (LyricsAssets assets)
                {
                    // A bundle that lacks the named asset falls back to resources rather than
                    // reporting null.
                    if (assets == null)
                    {
                        LoadFromResources(onFinished);
                    }
                    else
                    {
                        LyricsAssets = assets;
                        onFinished(LyricsAssets);
                    }
                });
        }

        private void LoadFromResources(Action<LyricsAssets> onFinished)
        {
            AssetBundleManager.LoadDefaultResourceAsync<LyricsAssets>(_defaultAssetResourceName, delegate (LyricsAssets asset)
                {
                    if (asset == null)
                    {
                        // The last fallback is an empty ScriptableObject, so the value this
                        // delegate passes on is never null.
                        asset = ScriptableObject.CreateInstance<LyricsAssets>();
                    }
                    LyricsAssets = asset;
                    onFinished(LyricsAssets);
                });
        }
    }
}
