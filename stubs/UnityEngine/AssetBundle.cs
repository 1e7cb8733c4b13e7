// Stand-in for the Unity engine's AssetBundle, AssetBundleRequest, Caching and WWW. A bundle is
// the stand-in's own JSON file: { "name": ..., "assets": { "AssetName": <asset as in Assets.cs> } };
// cached versions are kept on disk in a folder that is a setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, JsonElement> m_Files = new Dictionary<string, JsonElement>();
        private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        private AssetBundle() { }

        internal static AssetBundle Read(byte[] data)
        {
            using var doc = JsonDocument.Parse(data);
            var bundle = new AssetBundle { name = doc.RootElement.GetProperty("name").GetString() };
            foreach (var asset in doc.RootElement.GetProperty("assets").EnumerateObject())
                bundle.m_Files[asset.Name] = asset.Value.Clone();
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        private Object LoadAsset(string name, Type type)
        {
            if (!this) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            if (!m_Loaded.TryGetValue(name, out var asset) && m_Files.TryGetValue(name, out var file))
                asset = m_Loaded[name] = AssetFile.Read(file, name);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            EngineHost.NextFrame(() => { request.m_Asset = LoadAsset(name, typeof(T)); request.Complete(); });
            return request;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public static class Caching
    {
        /// <summary>Setting: the folder that holds cached bundles, one subfolder per bundle and version.</summary>
        public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "evritro-bundle-cache");

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            var dir = Path.Combine(Folder, assetBundleName);
            if (Directory.Exists(dir))
                outCachedVersions.AddRange(Directory.GetDirectories(dir).Select(d => Hash128.Parse(Path.GetFileName(d))));
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            var dir = Path.Combine(Folder, assetBundleName);
            if (!Directory.Exists(dir)) return false;
            foreach (var version in Directory.GetDirectories(dir).Where(d => Path.GetFileName(d) != hash.ToString()))
                Directory.Delete(version, true);
            return true;
        }

        internal static string CachedFile(string assetBundleName, Hash128 hash) => Path.Combine(Folder, assetBundleName, hash.ToString(), "__data");

        internal static void Store(string assetBundleName, Hash128 hash, byte[] data)
        {
            var file = CachedFile(assetBundleName, hash);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }
    }

    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        public string error => m_Request.error;
        public bool isDone => m_Request.isDone;
        public override bool keepWaiting => !isDone;
    }
}
