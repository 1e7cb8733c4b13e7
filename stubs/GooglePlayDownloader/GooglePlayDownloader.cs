// Stand-in for the Google Play OBB downloader plugin: the main expansion file is there when a
// main.*.obb file is in the expansion folder, which is a setting.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>Setting: the folder the store puts expansion files in.</summary>
    public static string ExpansionFolder { get; set; } = Path.Combine(Path.GetTempPath(), "evritro-obb");

    public static bool RunningOnAndroid() => Application.platform == RuntimePlatform.Android;

    public static string GetExpansionFilePath() => ExpansionFolder;

    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (!Directory.Exists(expansionFilePath)) return null;
        return Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault();
    }

    /// <summary>Asks the store to fetch the expansion file; the file arrives (or not) on its own.</summary>
    public static void FetchOBB() => Debug.Log($"[GooglePlayDownloader] Fetch requested into {ExpansionFolder}");
}
