/*
 * Provides the audio AssetBundle's name and version-file name, and loads its AudioAssets through a
 * chain of fallbacks. The first choice is the named asset in the given bundle. A missing bundle or
 * asset leads to a default resource, and a missing resource leads to a new empty instance. The
 * result is stored in AudioAssets before onFinished is called.
 */
using System;
using UnityEngine;

namespace Evritro.CMS
{
    [Serializable]
    public class AssetBundleAudio
    {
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

        public AudioAssets AudioAssets { get; private set; }

        [SerializeField]
        private string _bundleName = "audiobundle";
        [SerializeField]
        private string _versionFileName = "AudioVersion.txt";
        [SerializeField]
        private string _assetsName = "AudioAssets";
        [SerializeField]
        private string _defaultAssetResourceName = "DefaultAudioAssets";

        /// <summary>
        /// A null bundle, such as one from a disabled or failed download, goes straight to the
        /// resource fallback.
        /// </summary>
        public void LoadAssetsAsync(AssetBundle bundle, Action<AudioAssets> onFinished)
        {
            if (bundle == null)
            {
                LoadFromResources(onFinished);
            }
            else
            {
                LoadFromAssetBundle(bundle, onFinished);
            }
        }

        private void LoadFromAssetBundle(AssetBundle bundle, Action<AudioAssets> onFinished)
        {
            AssetBundleManager.LoadFromAssetBundleAsync<AudioAssets>(bundle, _assetsName, delegate (AudioAssets assets)
            {
                // A bundle that lacks the named asset falls back to resources rather than
                // reporting null.
                if (assets == null)
                {
                    LoadFromResources(onFinished);
                }
                else
                {
                    AudioAssets = assets;
                    onFinished(AudioAssets);
                }
            });
        }

        private void LoadFromResources(Action<AudioAssets> onFinished)
        {
            AssetBundleManager.LoadDefaultResourceAsync<AudioAssets>(_defaultAssetResourceName, delegate (AudioAssets asset)
            {
                if (asset == null)
                {
                    // The last fallback is an empty ScriptableObject, so the value this delegate
                    // passes on is never null.
                    asset = ScriptableObject.CreateInstance<AudioAssets>();
                }
                AudioAssets = asset;
                onFinished(AudioAssets);
            });
        }
    }
}
