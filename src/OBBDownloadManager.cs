/*
 * Tracks whether the Android expansion file is present. When it is missing, Initialize starts a
 * download through GooglePlayDownloader. Update then polls the disk, first after 10 seconds and
 * every 2 seconds after that, and the app also checks when it regains focus. On other platforms
 * the file is treated as available at once.
 */
using UnityEngine;

public class OBBDownloadManager : MonoBehaviour
{
    private const float CHECK_OBB_TIMEOUT_IN_SECONDS = 10.0f;
    private bool _obbAvailable;
    private bool _downloadingObb;
    /// <summary>
    /// Time of the next disk check; only read while a download is in progress.
    /// </summary>
    private float _checkObbTime = -1;

    public void Initialize()
    {
        if (GooglePlayDownloader.RunningOnAndroid())
        {
            if (IsObbOnDisk())
            {
                _obbAvailable = true;
            }
            else
            {
                Debug.Log($"[{nameof(OBBDownloadManager)}] FetchOBB");
                _downloadingObb = true;
                // Delays the first disk check by the timeout after the fetch starts.
                _checkObbTime = Time.time + CHECK_OBB_TIMEOUT_IN_SECONDS;
				GooglePlayDownloader.FetchOBB();
			}

        }
        else
        {
            // Non-Android builds need no expansion file, so they count as available immediately.
            _obbAvailable = true;
        }
    }

    public bool IsObbAvailable()
    {
        return _obbAvailable;
    }

    private void Update()
    {
        if (!_downloadingObb)
        {
            return;
        }
        if (Time.time > _checkObbTime)
        {
            // After the first check, polling repeats every 2 seconds until the file appears.
            _checkObbTime = Time.time + 2;
            CheckIfObbDownloaded();
        }
    }

	private void OnApplicationFocus(bool hasFocus)
	{
		if (!_downloadingObb)
		{
			return;
		}
		// Checks on regaining focus, for example after returning from a download screen.
		if (hasFocus)
		{
			CheckIfObbDownloaded();
		}
	}

    private void CheckIfObbDownloaded()
    {
        if (!IsObbOnDisk())
        {
            return;
        }
        // Polling stops as soon as the file is found; until then the flags stay unchanged.
        _downloadingObb = false;
        _obbAvailable = true;
    }

    private static bool IsObbOnDisk()
    {
        var path = GooglePlayDownloader.GetExpansionFilePath();
        var obbPath = GooglePlayDownloader.GetMainOBBPath(path);
        // A null path from GetMainOBBPath is taken to mean the file is not on disk.
        return obbPath != null;
    }
}
