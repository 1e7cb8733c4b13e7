/*
 * Keeps a persistent singleton that downloads and loads the audio bundle first and then the lyrics
 * bundle, as one chain of callbacks started by LoadBundlesAsync. Each bundle is fetched by
 * _bundleHandler using its name and version file, then handed to its AssetBundleAudio or
 * AssetBundleLyrics loader. Only when the lyrics loader calls back does Completed fill the shared
 * Status, raise the downloading event with false and invoke OnComplete. IsValid results are only
 * logged, and the chain reaches Completed(true) either way. The static helpers wrap an
 * asynchronous load from a bundle or from Resources and pass the asset, or null, to a callback.
 */
using System;
using DG.Tweening;
using Evritro.Audio;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.CMS
{
    public class AssetBundleManager : MonoSingleton<AssetBundleManager>
    {
        private const string TAG = nameof(AssetBundleManager);

        #region Serialized Fields
        
        [SerializeField] private AssetBundleDownloader _bundleHandler;
        [SerializeField] private GameEventBool _onDownloading;

        [SerializeField] private AssetBundleAudio _assetBundleAudio;

        [SerializeField] private AssetBundleLyrics _lyricsBundle;

        #endregion

        #region Private Fields

        /// <summary>
        /// A single instance that GetStatus hands out by reference, so callers see its fields
        /// change in place.
        /// </summary>
        private readonly Status _status = new Status();

        #endregion

        #region Properties

        /// <summary>
        /// Invoked once the lyrics stage of a chain finishes, receiving the same _status object.
        /// </summary>
        public Action<Status> OnComplete { get; set; }

        public AssetBundleAudio AudioBundle => _assetBundleAudio;

        public AssetBundleLyrics LyricsBundle => _lyricsBundle;

        #endregion

        #region Unity Delegates

        private void Start()
        {
            // Keeps the manager and its loaded bundle references alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        #endregion

        #region Public API

        public void LoadBundlesAsync()
        {
            LoadAudio();
        }

        public Status GetStatus()
        {
            return _status;
        }

        #endregion

        #region Private Methods

        private void LoadAudio()
        {
            _bundleHandler.DownloadAssetBundleAsync(_assetBundleAudio.BundleName, _assetBundleAudio.VersionFileName, delegate(AssetBundle assetBundle)
            {
                AudioBundle.LoadAssetsAsync(assetBundle, delegate(AudioAssets assets)
                {
                    Debug.Log($"AudioAssets valid: {assets.IsValid()}");
                    // The lyrics download begins only inside the audio loader's callback, so the
                    // two bundles load one after the other.
                    LoadLyrics();
                });
            });
        }

        private void LoadLyrics()
        {
            _bundleHandler.DownloadAssetBundleAsync(_lyricsBundle.BundleName, _lyricsBundle.VersionFileName, delegate(AssetBundle assetBundle)
            {
                LyricsBundle.LoadAssetsAsync(assetBundle, delegate(LyricsAssets assets)
                {
                    Debug.Log($"LyricsAssets valid: {assets.IsValid()}");
                    Completed(true);
                });
            });
        }

        /// <summary>
        /// Public so outside code can report that a download has begun; Completed later sets
        /// Downloading back to false and raises the event with false.
        /// </summary>
        public void BundleIsDownloading()
        {
            _status.Downloading = true;
            _onDownloading.Raise(this, true);
        }

        private void Completed(bool successful)
        {
            _status.Completed = true;
            _status.Successful = successful;
            _status.Downloading = false;

            _onDownloading.Raise(this, false);
            
            // Skipped when no listener is assigned; the status is still updated.
            OnComplete?.Invoke(_status);
        }

        #endregion

        #region Helper Methods

        public static void LoadFromAssetBundleAsync<T>(AssetBundle bundle, string assetName, Action<T> onFinished) where T : UnityEngine.Object
        {
            var resourceRequest= bundle.LoadAssetAsync<T>(assetName);
            resourceRequest.completed += operation =>
            {
                // The result becomes null when the asset is missing or is not of type T.
                T go = resourceRequest.asset ? resourceRequest.asset as T : null;
                if (!go)
                {
                    Debug.LogError($"[{TAG}] Error loading {assetName}");
                }
                // Called even on failure, so callbacks must handle a null result.
                onFinished(go);
            };
        }
        
        public static void LoadDefaultResourceAsync<T>(string assetFileName, Action<T> onFinished) where T : UnityEngine.Object
        {
            var resourceRequest = Resources.LoadAsync<T>(assetFileName);
            resourceRequest.completed += operation =>
            {
                var result = resourceRequest.asset as T;

                if (result == null)
                {
                    Debug.LogError($"[{TAG}] Could not load {nameof(T)}: {assetFileName}");
                }
                else
                {
                    Debug.Log($"[{TAG}] Loaded: {assetFileName}");
                }

                // As with the bundle helper, the callback runs on both success and failure.
                onFinished(result);
            };
        }

        #endregion


        [Serializable]
        public class Status
        {
            public bool Completed;
            public bool Successful;
            public bool Downloading;

            public override string ToString()
            {
                // Example: Completed true, Successful true and Downloading false print as "C=T S=T
                // D=F".
                return $"C={(Completed?"T":"F")} S={(Successful?"T":"F")} D={(Downloading?"T":"F")}";
            }
        }
    }
}
