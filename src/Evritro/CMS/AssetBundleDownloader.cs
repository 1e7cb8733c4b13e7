/*
 * Downloads one AssetBundle at a time through Unity's versioned cache. It first fetches a text
 * file at BaseUrl/versionFileName and parses it as a uint. A version of zero, or any failure, ends
 * the download with a null bundle. Otherwise it requests BaseUrl/Android/name with that version,
 * tells AssetBundleManager when no matching cached copy exists, and on success clears other cached
 * versions. IsDownloading blocks overlapping requests, and LoadAssetBundleFinished resets it on
 * each path after a download starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace Evritro.CMS
{
    public class AssetBundleDownloader : MonoBehaviour
    {
        private enum EditorBehaviour
        {
            Disable,
            FromLocalFile,
            FromHosting
        }

        private static string Platform
        {
            get
            {
                return "Android";
            }
        }

        private bool IsDownloading { get; set; }

        private string BaseUrl
        {
            get
            {
                return _baseUrlProduction;
            }
        }

        [Header("Hosting URLs (PRODUCTION used)")]
        [SerializeField]
        private string _baseUrlProduction;

        [SerializeField]
        private bool _isEnabled = true;

        /// <summary>
        /// For example, a BaseUrl of B and a bundle named audiobundle give B/Android/audiobundle.
        /// </summary>
        private string FullUrl(string assetBundleName)
        {
            return string.Format("{0}/{1}/{2}", BaseUrl, Platform, assetBundleName);
        }

        private void Start()
        {
        }

        public void DownloadAssetBundleAsync(string assetBundleName, string versionFileName, Action<AssetBundle> onCompleted)
        {
            // A second call while busy is rejected without invoking its callback.
            if (IsDownloading)
            {
                Debug.LogError(string.Format("[{0}] Already downloading an AssetBundle", typeof(AssetBundleDownloader).Name));
                return;
            }

            if (!_isEnabled)
            {
                // When disabled, the caller gets a null bundle straight away and falls back to
                // local assets.
                onCompleted(null);
                return;
            }

            IsDownloading = true;
            StartCoroutine(LoadAssetBundlesRoutine(assetBundleName, versionFileName, onCompleted));
        }
        
        private IEnumerator LoadAssetBundlesRoutine(string assetBundleName, string versionFileName, Action<AssetBundle> onCompleted)
        {
            uint bundleVersion = 0;

            yield return UpdateVersionRoutine(versionFileName, delegate (uint version)
            {
                bundleVersion = version;
            });

            // Zero is both the failure value and a parsed 0, so a version file containing 0 also
            // skips the download.
            if (bundleVersion == 0)
            {
                LoadAssetBundleFinished(null, onCompleted);
                yield break;
            }

            yield return DownloadAssetBundleRoutine(assetBundleName, bundleVersion, onCompleted);
        }

        private IEnumerator UpdateVersionRoutine(string versionFileName, Action<uint> onCompleted)
        {
            var url = string.Format("{0}/{1}", BaseUrl, versionFileName);
            var www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();

            uint bundleVersion = 0;
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError(string.Format("[{0}] Failed to retrieve remote version number: {1}__{2}", typeof(AssetBundleDownloader).Name, www.error, url));
            }
            else
            {
                uint version;
                var text = www.downloadHandler.text;
                // Leading or trailing text that uint.TryParse rejects, or a negative number, is
                // treated as a failure.
                if (uint.TryParse(text, out version))
                {    
                    bundleVersion = version;
                    Debug.Log(string.Format("[{0}] {1} remote version: {2}", typeof(AssetBundleDownloader).Name, versionFileName, bundleVersion));
                }
                else
                {
                    Debug.LogError(string.Format("[{0}] Failed to update version number: Failed to parse {1} to uint", typeof(AssetBundleDownloader).Name, text));
                }
            }

            www.Dispose();
            // The callback always runs, with 0 on any failure, so LoadAssetBundlesRoutine can
            // continue.
            onCompleted(bundleVersion);
        }

        private void LoadAssetBundleFinished(AssetBundle assetBundle, Action<AssetBundle> onCompleted)
        {
            if (assetBundle)
            {
                Debug.Log(string.Format("[{0}] {1}: {2}", typeof(AssetBundleDownloader).Name, "LoadAssetBundleFinished", assetBundle.name));
            }

            // Cleared before the callback so that the callback can start another download.
            IsDownloading = false;
            onCompleted(assetBundle);
        }

        private IEnumerator DownloadAssetBundleRoutine(string assetBundleName, uint bundleVersion, Action<AssetBundle> onCompleted)
        {
            var listOfCachedVersions = new List<Hash128>();
            Caching.GetCachedVersions(assetBundleName, listOfCachedVersions);

            // The cache check only decides whether to signal a download; the request below is made
            // either way.
            if (!listOfCachedVersions.Contains(CreateCacheHash(bundleVersion)))
            {
                Debug.Log(string.Format("[{0}] {1} v{2} download new version.", typeof(AssetBundleDownloader).Name, assetBundleName, bundleVersion));
                AssetBundleManager.Instance.BundleIsDownloading();
            }
            else
            {
                Debug.Log(string.Format("[{0}] {1} v{2} already downloaded.", typeof(AssetBundleDownloader).Name, assetBundleName, bundleVersion));
            }

            UnityWebRequest request = null;
            try
            {
                request = UnityWebRequestAssetBundle.GetAssetBundle(FullUrl(assetBundleName), bundleVersion, 0);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            // Creating the request can throw, and in that case the caught exception leaves it
            // null.
            if (request == null)
            {
                LoadAssetBundleFinished(null, onCompleted);
                yield break;
            }

            AssetBundle assetBundle = null;
            yield return request.SendWebRequest();
            if (string.IsNullOrEmpty(request.error) == false || request.isHttpError || request.isNetworkError)
            {
                Debug.Log(string.Format("[{0}] Failed to download AssetBundle:\n", typeof(AssetBundleDownloader).Name) +
                    string.Format("request error: {0}\n", !string.IsNullOrEmpty(request.error)) +
                    string.Format("http error: {0}\n", request.isHttpError) +
                    string.Format("network error: {0}\n", request.isNetworkError) +
                    string.Format("wrong response: {0}", request.responseCode != 200));

                Debug.Log(string.Format("[{0}] Failed request_{1}", typeof(AssetBundleDownloader).Name, FullUrl(assetBundleName)));
            }
            else
            {
                try
                {
                    assetBundle = DownloadHandlerAssetBundle.GetContent(request);
                    // Keeps only the version just loaded in the cache, keyed by the loaded
                    // bundle's own name.
                    Caching.ClearOtherCachedVersions(assetBundle.name, CreateCacheHash(bundleVersion));
                }
                catch (Exception e)
                {
                    assetBundle = null;
                    Debug.LogError(string.Format("[{0}] Failed to load AssetBundle: {1}", typeof(AssetBundleDownloader).Name, e.ToString()));
                }
            }
            
            request.Dispose();
            LoadAssetBundleFinished(assetBundle, onCompleted);
        }

        /// <summary>
        /// Builds the same key for both the cache lookup and the cache cleanup, so the two agree on
        /// which version is current.
        /// </summary>
        private static Hash128 CreateCacheHash(uint bundleVersion)
        {
            return new Hash128(0, 0, 0, bundleVersion);
        }

    }
}
