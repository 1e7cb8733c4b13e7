/*
 * Runs the start-up sequence as a coroutine: it waits a frame, makes sure the OBB data is present,
 * then runs the AR compatibility check. While it waits for OBB data it shows a downloading panel.
 * The check result either shows an error panel, requests an ARCore install, or starts bundle
 * loading and the next scene. A successful install runs the check again, so control loops back
 * through OnARCheckFinished until the answer is Supported or Unsupported.
 */
using System;
using System.Collections;
using Evritro.AR;
using Temple.SceneLoader;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Evritro.CMS;

namespace Evritro
{
    public class BootLogic : MonoBehaviour
    {
        [SerializeField]
        private AssetBundleManager _assetBundleManagerPrefab;
        [SerializeField]
        private SceneLoader _loadNext;

        [SerializeField]
        private GameObject _unsupportedPanel;
        [SerializeField]
        private GameObject _installationErrorPanel;
        [SerializeField]
        private GameObject _downloadingPanel;

        private void Start()
        {
            StartCoroutine(BootRoutine());
        }

        private IEnumerator BootRoutine()
        {
            // Waits one frame before the OBB work begins.
            yield return null;
            yield return LoadObbIfNeededRoutine();
            yield return null;
            ARCheck.CheckCompatibility(OnARCheckFinished);
        }

        private IEnumerator LoadObbIfNeededRoutine()
        {
            // Adds a fresh downloader component each time the routine runs.
            var obbDownloadManager = gameObject.AddComponent<OBBDownloadManager>();
            obbDownloadManager.Initialize();

            if (obbDownloadManager.IsObbAvailable())
            {
                yield break;
            }

            _downloadingPanel.SetActive(true);

            // Polls every frame with no timeout, so boot stays on the downloading panel until the
            // data appears.
            while (!obbDownloadManager.IsObbAvailable())
            {
                yield return null;
            }

            _downloadingPanel.SetActive(false);
        }
        
        private void OnARCheckFinished(ARCheck.ARCompatibility compatibility)
        {
            // Any compatibility value not listed leaves the screen unchanged with no panel shown.
            switch (compatibility)
            {
                case ARCheck.ARCompatibility.Unsupported:
                    _unsupportedPanel.SetActive(true);
                    break;

                case ARCheck.ARCompatibility.Install:
                    ARCheck.RequestARCoreInstallation(OnARCoreInstallationFinished);
                    break;
                    
                case ARCheck.ARCompatibility.Supported:
                    LoadNextScene();
                    break;
            }
        }

        private void LoadNextScene()
        {
            // The bundle manager is created and starts loading before the scene load begins, and
            // neither waits on the other.
            var manager = Instantiate(_assetBundleManagerPrefab);
            manager.LoadBundlesAsync();

            _loadNext.LoadScenes(false, string.Empty);
        }

        private void OnARCoreInstallationFinished(bool succeeded)
        {
            if (succeeded)
            {
                // Re-checks rather than loading straight away, so the scene loads only after the
                // check reports Supported.
                ARCheck.CheckCompatibility(OnARCheckFinished);
                return;
            }

            Debug.LogError("Error installing ARCore");
            _installationErrorPanel.SetActive(true);
        }
    }
}
